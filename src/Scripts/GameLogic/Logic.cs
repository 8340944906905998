/*
 * Runs a 9-row by 8-column match-three board as a singleton MonoBehaviour. It builds a new board
 * or restores a saved one, turns mouse drags into swaps of neighbouring blocks, and finds runs of
 * three or more. From those runs it spawns cross, bomb and colour specials and chains their
 * blasts, then drops and refills columns until the board settles. Two structures hold board state
 * and SetData keeps them in step: _blocksSheet maps an id of x*10+y to its Block, and
 * _blockTypeMatrix holds the block type at [y-1, x-1]. Each stage hands off to the next through
 * DOTween delays, in the order Swap, DoSwap, Eliminate, Drop, then Eliminate again. Score
 * milestones spawn boxes, which are opened through Lua requests whose responses come back into
 * GetAward.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using LuaInterface;
using LuaFramework;
using DG.Tweening;
using ixteria;


public class Logic : MonoBehaviour {
    
    /// <summary>
    /// Assigned in Awake. EliminateList.Add reads this field directly, so building any elimination
    /// list before Awake throws a NullReferenceException.
    /// </summary>
    private     static          Logic _instance = null;
    public static Logic Instance {
        get { return _instance;}
    }
    private     const           bool _printLog = true;

    /// <summary>
    /// Board coordinates are 1-based: x runs 1..8 (columns) and y runs 1..9 (rows). y grows upward,
    /// because CalculatePositonWithPos multiplies y by the block width.
    /// </summary>
    private     const           int _rowMax = 9;
    private     const           int _columnMax = 8;
    
    /// <summary>
    /// Both axes use the same spacing. For example, cell (3,5) is placed at local position (0.66,
    /// 1.10, 0).
    /// </summary>
    private     const           float _blockWidth = 0.22f;
    /// <summary>
    /// Prefix that a block's GameObject name must contain for InputFrame to treat a hit as a block.
    /// The digits after it are parsed as a guide index.
    /// </summary>
    private     const           string _blockNameFMT = "Block_";
    /// <summary>
    /// Box objects are named with this prefix followed by their queue number. InputFrame strips the
    /// prefix from the hit's parent name to get the box id.
    /// </summary>
    private     const           string _boxNameFMT = "xiang-";
    private     const           string _flowerNameFMT = "Flower-";

    /// <summary>
    /// Drag distance in screen pixels that InputFrame requires along the dominant axis before it
    /// swaps. The limit is skipped when _clickOther is set.
    /// </summary>
    private     const           float _moveDistanceValue = 20.0f;
    private     const           float _swapTime = 0.20f;
    /// <summary>
    /// Used in StartDrop's fall-time estimate, sqrt(rows / 16). For example, a 4-row fall gives
    /// sqrt(0.25) = 0.5 s.
    /// </summary>
    private     const           float _dropAcceleration = 16.0f;
    /// <summary>
    /// Stagger between successive falling blocks in one column. It is also reused as the row
    /// stagger in ShowGameEffect and the per-block stagger in GetEliminateListByColor.
    /// </summary>
    private     const           float _dropInterval = 0.05f;
    private     const           float _upsetTime = 1.0f;
    private     const           float _eliminateTime = 0.30f;
    private     const           float _eliminateTimeBoom = 0.50f;
    private     const           float _eliminateTimeCross = 1.2f;
    /// <summary>
    /// Per-block step that GetEliminateListByAll uses to build the interval it returns.
    /// </summary>
    private     const           float _crossInterval = 0.04f;

    public      float BlockWidth                 { get {return _blockWidth;} }
    public      float SwapTime                   { get {return _swapTime;} }
    public      float DropAcceleration           { get {return _dropAcceleration;} }
    public      float UpsetTime                  { get {return _upsetTime;} }
    public      float EliminateTime              { get {return _eliminateTime;} }
    public      bool ForbiddenInput              { get {return _forbiddenInput;} }
    public      bool enableToTouch               { get {return _enableToTouchScreen;} }
    /// <summary>
    /// Upper bound for refill colours. StartDrop passes it as the exclusive maximum of the integer
    /// Random.Range, so new blocks take types from BT_BLOCK_BLUE up to one below this value.
    /// </summary>
    public      int TypeRange
    {
        get {return _typeRange;}
        set
        {
            // Values are clamped into [4, BT_BLOCK_INVALID] rather than rejected, so a bad setting
            // still leaves a usable range.
            if(value < 4)
            {
                Debug.Log("typeRange value is dangerous, should not be less than 4");
                value = 4;
            }
            else if(value > (int)BlockType.BT_BLOCK_INVALID)
            {
                Debug.Log("typeRange value is dangerous, should not be more than BlockType.BT_BLOCK_INVALID");
                value = (int)BlockType.BT_BLOCK_INVALID;
            }
            _typeRange = value;
        }
    }
    public      float RainbowBegin               { get {return _rainbowBegin;} }
    public      float RainbowTime                { get {return _rainbowTime;} }
    public      int RowMax                       { get {return _rowMax;} }
    public      int ColumnMax                    { get {return _columnMax;} }

    /// <summary>
    /// Block lookup keyed by CalculateBlockID. A cleared cell keeps its key with a null value (see
    /// SetData with id 0), and GetBlockWithPos returns null both for that and for a missing key.
    /// </summary>
    private     Dictionary<int, Block>      _blocksSheet = new Dictionary<int, Block>();
    private     const           int _colorBlockCreateRate = 0;
    private     int _maxIndexInQueue = 0;
    private     int _newbieIndex = 0;
    private     NewbieGuide _newbieGuide;
    /// <summary>
    /// Type grid read by matching, move search and drop counting. Cells cleared by SetData hold
    /// BT_EMPTY, which GetDropCountWithPos counts. CleanBlockMatrix resets every entry to the
    /// enum's zero value.
    /// </summary>
    private     BlockType[,] _blockTypeMatrix = new BlockType[_rowMax, _columnMax];
    private     int _specialBoxId;
    private     int _selectedBoxID = 0;
    /// <summary>
    /// Saved board with one int per cell, in row order from y=1 upward and x=1..8 within a row. The
    /// encoding is type*10000 + special*100 + health, matching RequestGameStep. For example, 30201
    /// decodes to type 3, special 2, health 1.
    /// </summary>
    private     List<int> _recoverBoard = new List<int>();
    /// <summary>
    /// Filled by ResponseGameProp with prop index mapped to prop id. Dictionary.Add throws if the
    /// same index arrives twice in one response.
    /// </summary>
    private     Dictionary<int, int> _propsInQueue = new Dictionary<int, int>();
    private     Dictionary<int, NewbieConfig> _newbieConfig = new Dictionary<int, NewbieConfig>();
    /// <summary>
    /// Box numbers 1..n appended by CheckBox, which stops adding at 10. It is emptied in
    /// PlayBoxAnimation once the last queued box has been opened.
    /// </summary>
    private     List<int> _boxQueue = new List<int>();
    /// <summary>
    /// Incremented once per generated cell in CreateBlockMatrix and reset to 0 when props arrive.
    /// </summary>
    private     int _curBlockIndex = 0;
    /// <summary>
    /// Maps box id to its score threshold and is loaded from Lua in LoadConfig. Start looks up the
    /// key equal to the entry count, so ids are expected to run 1..Count.
    /// </summary>
    private     Dictionary<int, int> _boxConfig = new Dictionary<int, int>();
    /// <summary>
    /// Keyed by _boxIndex. An entry is set to null after its box is destroyed, and the whole map is
    /// cleared when every queued box has been opened.
    /// </summary>
    private     Dictionary<int, GameObject> _boxes = new Dictionary<int, GameObject>();

    /// <summary>
    /// Set when a swap starts and released either by Eliminate's settled branch or by the revert
    /// timer in Swap. The box-open and award flows also hold it.
    /// </summary>
    private     bool _forbiddenInput = false;
    /// <summary>
    /// Set when the player presses a block that is an orthogonal neighbour of the selected one. It
    /// lets the hold branch in InputFrame swap at once, without reaching the drag threshold.
    /// </summary>
    private     bool _clickOther = false;
    private     Vector2 _clickDownPos;
    /// <summary>
    /// Set when a press misses the board or hits a non-block object. It stops the hold branch from
    /// treating a later drag as a swap.
    /// </summary>
    private     bool _clickInvalid;
    /// <summary>
    /// Base score and gold per eliminated block. Eliminate multiplies both by
    /// GetComboRatio(_combo).
    /// </summary>
    private     int _baseScore = 100;
    private     int _baseGold = 100;
    private     float _totemRatio = 1.0f;
    private     int _flowerScore = 50;
    private     float _rainbowRatio = 2.0f;
    private     float _rainbowTime = 20;
    private     float _rainbowBegin = 1;
    private     int _flowerHealth = 1;
    private     int _rainbowHealth = 1;
    private     Block _selectedBlock = null;
    private     float _colorTimeTotal = 0.0f;
    private     bool _rainbowShow = false;
    private     bool _hasRainbowInBoard = false;
    private     Transform _rainbowBg;
    private     Transform _rainbowEffect;

    /// <summary>
    /// Counts elimination waves in one player move: Eliminate increments it per wave and resets it
    /// when the board settles. It starts at 0, so the first wave uses ratio 1.0.
    /// </summary>
    private     int _combo = 0;
    /// <summary>
    /// Per-move totals sent by RequestGameStep and zeroed in Drop once the move is reported.
    /// </summary>
    private     int _scorePerStep = 0;
    private     int _goldPerStep = 0;
    public      int nextBoxScore = 1;
    /// <summary>
    /// Loaded from the Lua player's game_score. CheckBox subtracts each box threshold from it when
    /// a box is earned.
    /// </summary>
    public      int _totalScore = 0;
    private     int _scoreMax = 70000;
    private     int _curBoxIndex = 0;
    private     int _typeRange = 7;

    public      Transform _effectLayer;
    public      Transform _effectLayerTop;
    public      AudioSource _audioSource;
    private     Camera _myCamera;
    private     LuaTable _playerInfo;
    private     LuaManager _luaMgr;
    private     int _curPower = 0;
    /// <summary>
    /// Chooses how ResponseGameProp starts the game: 0 builds a fresh board and 1 restores
    /// _recoverBoard.
    /// </summary>
    private     int _resetPropsInQueueType = 0;
    private     TripleGameUI _ui;
    private     Transform _uiEffectLayer;
    private     Transform _scoreBar;
    private     GameObject _tripleGame;
    private     GameObject _tripleGameUI;
    private     TripleGameUI _tripleGameUIScript;
    private     Transform _tripleGameBg;
    /// <summary>
    /// Set by HideGame. Update consumes it once and calls ShowGame.
    /// </summary>
    private     bool _waitForGame = false;
    /// <summary>
    /// Set by DoSwap so that the following RequestGameStep deducts one stamina. It is cleared again
    /// at the end of RequestGameStep.
    /// </summary>
    private     bool _reducePower = false;
    private     Plot _plotIntance = null;
    /// <summary>
    /// Separate from _forbiddenInput. It stays false while boxes are being spawned or opened, and
    /// is turned back on by StartGame, by the move-to-centre animation and by the last box being
    /// opened.
    /// </summary>
    private     bool _enableToTouchScreen = false;
    private     GameObject currentBox;
    /// <summary>
    /// True while a box tweens to the centre. InputFrame ignores all input during that time.
    /// </summary>
    private     bool _boxIsMovingToCenter;
    public      GameObject blackBg;
    /// <summary>
    /// True for the 2 s open animation. While it is set, a mouse release does not reset the box to
    /// stand or normal.
    /// </summary>
    private     bool bIsOpeningBox;
    private     Text testScoreText;
    private     static Dictionary<string, int> bb;
    public      EliminateQueue _eliminateQueue = new EliminateQueue();
    /// <summary>
    /// _boxIndex is the next key for _boxes and _openBoxIndex is the next box to open. Both restart
    /// at 1 once the queue has been fully opened.
    /// </summary>
    private     int _boxIndex = 1;
    private     int _openBoxIndex = 1;




    /// <summary>
    /// A pending special block: the cell it will occupy, its colour and its special kind.
    /// CreateSpecialBlock turns these into real blocks after an elimination wave.
    /// </summary>
    public      class SpecialPos
    {
        public      SpecialPos()
        {

        }
        public      BlockType blockType     { get; set; }
        public      SpecialBlockType specialType    { get; set; }
        public      Vector2 pos         { get; set; }
    }

    /// <summary>
    /// A candidate special paired with the run cells that produced it. GetEliminateList uses the
    /// run cells to drop lower-priority candidates whose runs overlap a kept one.
    /// </summary>
    public      class SpecialBlockWithBlocks
    {
        public      List<EliminatePos> blocks = new List<EliminatePos>();
        public      SpecialPos specialPos = new SpecialPos();
        public      SpecialBlockWithBlocks(Vector2 pos, BlockType type, SpecialBlockType speType, List<Vector2> blockList)
        {
            specialPos.blockType = type;
            specialPos.pos = pos;
            specialPos.specialType = speType;
            foreach(Vector2 v in blockList)
            {
                EliminatePos tmp = new EliminatePos(v);
                blocks.Add(tmp);
            }
        }

        /// <summary>
        /// Linear in both lists. It returns true as soon as any run cell appears in blockList, and
        /// false when blocks is empty.
        /// </summary>
        public      bool CheckBlocksContains(List<Vector2> blockList)
        {
            foreach(EliminatePos v in blocks)
            {
                if(blockList.Contains(v.pos))
                    return true;
            }
            return false;
        }

        public      List<Vector2> GetAllPosBlocks()
        {
            List<Vector2> result = new List<Vector2>();
            foreach(EliminatePos v in blocks)
            {
                result.Add(v.pos);
            }
            return result;
        }
    }

    /// <summary>
    /// Position-keyed set of pending specials, where the first entry at a cell wins.
    /// GetEliminateListByBoom edits entries in place to turn a first-stage bomb into its second
    /// stage.
    /// </summary>
    public      class SpecialBlockList
    {
        public      List<SpecialPos> list = new List<SpecialPos>();

        public      SpecialBlockList()
        {

        }

        /// <summary>
        /// A second entry at an occupied position is dropped silently, so the earlier type and kind
        /// are kept.
        /// </summary>
        public      void Add(Vector2 pos, BlockType blockType, SpecialBlockType specialType)
        {
            foreach(SpecialPos v in list)
            {
                if(v.pos == pos)
                    return;
            }
            SpecialPos tmp = new SpecialPos();
            tmp.blockType = blockType;
            tmp.pos = pos;
            tmp.specialType = specialType;

            list.Add(tmp);
        }

        public      void Add(SpecialBlockList other)
        {
            foreach(SpecialPos v in other.list)
            {
                if(!CheckListContains(v.pos))
                {
                    Add(v.pos, v.blockType, v.specialType);
                }
            }
        }

        /// <summary>
        /// Removes the first match and returns at once. Returning also keeps the foreach from
        /// continuing over a modified list, which would throw InvalidOperationException.
        /// </summary>
        public      void DeletePos(Vector2 pos)
        {
            if(CheckListContains(pos))
            {
                foreach(SpecialPos v in list)
                {
                    if(v.pos == pos)
                    {
                        list.Remove(v);
                        return ;
                    }
                }
            }
        }

        public      bool CheckListContains(Vector2 pos)
        {
            foreach(SpecialPos v in list)
            {
                if(v.pos == pos)
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Cells that the next Eliminate call must detonate before it animates anything. Colour combos
    /// and second-stage bombs feed it; StartDrop updates its positions when queued blocks fall.
    /// </summary>
    public      class EliminateQueue
    {
        public      List<EliminatePos> list = new List<EliminatePos>();

        public      EliminateQueue()
        {

        }

        public      bool CheckListContains(Vector2 pos)
        {
            foreach(EliminatePos v in list)
            {
                if(v.pos == pos)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Keeps a queued entry attached to its block after a fall. Nothing changes if oldPos is
        /// not queued or newPos is already queued, so no position is ever listed twice.
        /// </summary>
        public      void SetChangedPos(Vector2 oldPos, Vector2 newPos)
        {            
            if(!CheckListContains(oldPos))
                return ;
            if(CheckListContains(newPos))
                return ;
            foreach(EliminatePos v in list)
            {
                if(v.pos == oldPos)
                {
                    v.ChangePos(newPos);
                }
            }
        }

        /// <summary>
        /// Repeated positions are ignored, so the first delay and type recorded for a cell are
        /// kept.
        /// </summary>
        public      void Add(Vector2 pos, float delay = 0, EliminateType type = EliminateType.ET_NORMAL)
        {
            if(CheckListContains(pos))
                return ;
            EliminatePos t = new EliminatePos(pos, delay, type);
            list.Add(t);
        }

        public      int Count()
        {
            return list.Count;
        }

        public      void Clear()
        {
            list.Clear();
        }
    }

    
    /// <summary>
    /// delay is how long a block waits before it starts eliminating. crossDelay is raised by the
    /// line sweeps to the longest delay in that sweep, so every block in a line can finish
    /// together.
    /// </summary>
    public      class EliminatePos
    {
        public      EliminatePos(Vector2 pos, float delay = 0.0f, EliminateType type = EliminateType.ET_NORMAL, float crossDelay = 0.0f)
        {
            this.pos = pos;
            this.delay = delay;
            this.type = type;
            this.crossDelay = crossDelay;
        }
        public      Vector2 pos         { get; set; }
        public      float delay         { get; set; }
        public      EliminateType type  { get; set; }
        public      float crossDelay    { get; set; }

        public      void ChangePos(Vector2 pos)
        {
            this.pos = pos;
        }
    }

    /// <summary>
    /// list holds every cell to clear. specialList holds the subset whose block carried a special
    /// type when it was added, which callers use to detonate specials in turn.
    /// </summary>
    public      class EliminateList
    {
        public      List<EliminatePos> list = new List<EliminatePos>();
        public      List<EliminatePos> specialList = new List<EliminatePos>();

        public      EliminateList()
        {

        }
        
        public      bool CheckListContains(Vector2 pos)
        {
            foreach(EliminatePos v in list)
            {
                if(v.pos == pos)
                    return true;
            }
            return false;
        }

        public      bool CheckListContains(EliminateList other)
        {
            foreach(EliminatePos v in other.list)
            {
                if(CheckListContains(v.pos))
                    return true;
            }
            return false;
        }

        public      bool CheckSpecialContains(Vector2 pos)
        {
            foreach(EliminatePos v in specialList)
            {
                if(v.pos == pos)
                    return true;
            }
            return false;
        }

        public      bool CheckSpecialContains(EliminateList other)
        {
            foreach(EliminatePos v in other.specialList)
            {
                if(CheckSpecialContains(v.pos))
                    return true;
            }
            return false;
        }

        public      int Count()
        {
            return list.Count;
        }

        /// <summary>
        /// Cells without a block, including off-board ones, are skipped. The special check reads
        /// the block's current specialType, so a block promoted later is not moved into
        /// specialList.
        /// </summary>
        public      void Add(Vector2 pos, float delay = 0.0f, EliminateType type = EliminateType.ET_NORMAL, float crossDelay = 0.0f)
        {
            Block block = Logic._instance.GetBlockWithPos(pos);
            if(block == null)
                return ;
            if(!this.CheckListContains(pos))
            {
                EliminatePos t = new EliminatePos(pos, delay, type, crossDelay);
                this.list.Add(t);
            }
            if(block.specialType > 0)
            {
                if(!this.CheckSpecialContains(pos))
                {
                    EliminatePos t = new EliminatePos(pos, delay, type, crossDelay);
                    this.specialList.Add(t);
                }
            }
            
        }

        /// <summary>
        /// Adds the same EliminatePos objects rather than copies. A crossDelay raised in one list
        /// therefore shows in every list that holds the entry.
        /// </summary>
        public      void Add(EliminateList other)
        {
            foreach(EliminatePos v in other.list)
            {
                if(!CheckListContains(v.pos))
                {
                    this.list.Add(v);
                }
            }
            foreach(EliminatePos v in other.specialList)
            {
                if(!CheckSpecialContains(v.pos))
                {
                    this.specialList.Add(v);
                }
            }
        }

        public      List<Vector2> GetAllPosByList()
        {
            List<Vector2> result = new List<Vector2>();
            foreach(EliminatePos v in list)
            {
                result.Add(v.pos);
            }
            return result;       
        }
    }

    public      class NewbieConfig
    {
        public      NewbieConfig()
        {
                
        }
        public      int id  { get; set; }
        public      List<int> board  { get; set; }
        public      Vector2 startBlock  { get; set; }
        public      Vector2 stopBlock  { get; set; }
        public      int startIndex  { get; set; }
        public      int stopIndex  { get; set; }
        public      int guide  { get; set; }
        public      int score  { get; set; }
        public      NewbieType type  { get; set; }
        public      int boxID  { get; set; }
    }


    /// <summary>
    /// Generates the whole type grid before destroying the old blocks, then creates one Block per
    /// cell from that grid and registers it. Flower and rainbow cells receive their configured
    /// health.
    /// </summary>
    private void CreateInitialBlocks()
    {
        CreateBlockMatrix();
        
        foreach(KeyValuePair<int, Block> kv in _blocksSheet)
        {
            Block block = kv.Value;
            Destroy(block.gameObject);
        }
        _blocksSheet.Clear();
        for(int i = 1; i <= _rowMax; i++)
        {
            for(int j = 1; j <= _columnMax; j++)
            {
                BlockType type = GetTypeInMatrixWithPos(j, i);
                Block block = CreateBlock(new Vector2(j, i), type);
                SetBlockSheet(block.blockID, block);
                if(type == BlockType.BT_BLOCK_FLOWER)
                {
                    block.Health = _flowerHealth;
                }
                else if(type == BlockType.BT_BLOCK_RAINBOW)
                {
                    block.Health = _rainbowHealth;
                }
            }
        }
        PrintBlockTypeMatrix("新棋盘");
    }

    /// <summary>
    /// Fills cells left to right and bottom to top with random colours. A cell that would complete
    /// three in a row with its two left or two lower cells is re-rolled, excluding the left and
    /// lower neighbour types. For example, with red at (1,1) and (2,1), a red roll at (3,1) fails
    /// CheckCreateRule and is re-rolled without red. If the finished grid has no legal move, the
    /// whole grid is regenerated.
    /// </summary>
    private void CreateBlockMatrix()
    {
        for(int i = 1; i <= _rowMax; i++)  // y
        {
            for(int j = 1; j <= _columnMax; j++)
            {
                _curBlockIndex++;
                BlockType type = BlockTypeRandom(BlockType.BT_BLOCK_INVALID, BlockType.BT_BLOCK_INVALID);
                SetBlockTypeMatrix(new Vector2(j, i), type);
                if(!CheckCreateRule(j, i))
                {
                    // Below row 1 and left of column 1 the lookup returns BT_BLOCK_INVALID, which
                    // never matches a colour, so only the in-board neighbour is excluded there.
                    type = BlockTypeRandom(GetTypeInMatrixWithPos(j - 1, i),GetTypeInMatrixWithPos(j, i - 1));
                    SetBlockTypeMatrix(new Vector2(j, i), type);
                }
            }
        }
        if(IsDeadMatrix())
            CreateBlockMatrix();
    }

    private void CleanBlockMatrix()
    {
        foreach(KeyValuePair<int, Block> kv in _blocksSheet)
        {
            Destroy(kv.Value.gameObject);
        }
        _blocksSheet.Clear();
        Array.Clear(_blockTypeMatrix, 0, _blockTypeMatrix.Length);
    }

    /// <summary>
    /// Rebuilds the board from _recoverBoard, which needs at least 72 entries (InitialData fills it
    /// only in that case). For example, 30201 gives type 30201/10000 = 3 and special
    /// 30201%10000/100 = 2. Health is always reset to 1 rather than decoded, and _hasRainbowInBoard
    /// is raised if any rainbow block is found.
    /// </summary>
    private void RecoverBoard()
    {
        int index = 0;
        for(int i = 1; i <= _rowMax; i++)
        {
            for(int j = 1; j <= _columnMax; j++)
            {
                BlockType type = (BlockType)(_recoverBoard[index] / 10000);
                SpecialBlockType stype = (SpecialBlockType)(_recoverBoard[index] % 10000 / 100);
                SetBlockTypeMatrix(new Vector2(j, i), type);
                Block block = CreateBlock(new Vector2(j, i), type, stype);
                SetBlockSheet(block.blockID, block);
                block.Health = 1;
                index++;
                if(type == BlockType.BT_BLOCK_RAINBOW)
                    _hasRainbowInBoard = true;
            }
        }
        PrintBlockTypeMatrix("恢复棋盘");
    }

    /// <summary>
    /// Same decoding as the private overload, but it first clears the board. A list shorter than
    /// 9*8 = 72 leaves the board untouched. Health and the rainbow flag are not set here.
    /// </summary>
    public void RecoverBoard(List<int> board)
    {
        if(board.Count < 72)
            return ;
        CleanBlockMatrix();
        int index = 0;
        for(int i = 1; i <= _rowMax; i++)
        {
            for(int j = 1; j <= _columnMax; j++)
            {
                BlockType type = (BlockType)(board[index] / 10000);
                SpecialBlockType stype = (SpecialBlockType)(board[index] % 10000 / 100);
                SetBlockTypeMatrix(new Vector2(j, i), type);
                Block block = CreateBlock(new Vector2(j, i), type, stype);
                SetBlockSheet(block.blockID, block);
                index++;
            }
        }
        PrintBlockTypeMatrix("设置新手引导棋盘");
    }


    /// <summary>
    /// Rejection sampling by recursion. It ends only if BT_BLOCK_BLUE..BT_BLOCK_YELLOW contains
    /// some type other than the two excluded ones.
    /// </summary>
    private BlockType BlockTypeRandom(BlockType leftType, BlockType belowType)
    {
        BlockType rd = (BlockType)UnityEngine.Random.Range((int)BlockType.BT_BLOCK_BLUE, (int)BlockType.BT_BLOCK_YELLOW + 1);
        if(leftType == rd || belowType == rd)
            rd = BlockTypeRandom(leftType, belowType);
        return rd;
    }
    
    /// <summary>
    /// Checks only the two cells to the left and the two below, because CreateBlockMatrix fills
    /// left to right and bottom to top, so cells to the right and above are not set yet.
    /// </summary>
    private bool CheckCreateRule(int x, int y)
    {
        if(GetTypeInMatrixWithPos(x, y) == GetTypeInMatrixWithPos(x-1, y) && GetTypeInMatrixWithPos(x, y) == GetTypeInMatrixWithPos(x-2, y))
            return false;
        if(GetTypeInMatrixWithPos(x, y) == GetTypeInMatrixWithPos(x, y-1) && GetTypeInMatrixWithPos(x, y) == GetTypeInMatrixWithPos(x, y-2))
            return false;        
        return true;
    }

    /// <summary>
    /// Creates and initialises a Block but does not register it; callers must follow with
    /// SetBlockSheet or SetData. With a positive delay the mesh is hidden and revealed by a
    /// sequence targeting the block's transform, so a DOKill on that transform also cancels the
    /// reveal.
    /// </summary>
    private Block CreateBlock(Vector2 pos, BlockType blockType, SpecialBlockType specialType = SpecialBlockType.SBT_NORMAL, float delayTimeToShow = 0)
    {
        GameObject go = CreateBlockPrefab(blockType, pos);
        Block block = go.AddComponent<Block>();
        int id = CalculateBlockID(pos);
        block.blockID = id;
        block.blockType = blockType;
        block.specialType = specialType;
        block.InitBlock();

        if(delayTimeToShow > 0)
        {
            block.MeshModel.SetActive(false);
            Sequence s = DOTween.Sequence();
            s.SetDelay(delayTimeToShow).SetTarget(block.transform).OnComplete(()=>{
                block.MeshModel.SetActive(true);
                PlayBlockAnimation(block, BlockAnimation.BA_NORMAL);
            });
        }
        else
        {
            PlayBlockAnimation(block, BlockAnimation.BA_NORMAL);
        }
        
        return block;
    }

    /// <summary>
    /// Maps a type to a Resources prefab path. Both cross types share one prefab, colour and
    /// rainbow share another, and any other type falls back to the black block. The instance is
    /// parented to this board, placed by CalculatePositonWithPos and turned to match the camera's
    /// rotation.
    /// </summary>
    private GameObject CreateBlockPrefab(BlockType blockType, Vector2 pos)
    {
        string prefabPath = string.Empty;
        switch (blockType)
        {
            case BlockType.BT_BLOCK_BLUE:
                prefabPath = string.Format("prefabs/triple_game/BlockBlue");
                break;

            case BlockType.BT_BLOCK_GREEN:
                prefabPath = string.Format("prefabs/triple_game/BlockGreen");
                break;

            case BlockType.BT_BLOCK_LIGHTBLUE:
                prefabPath = string.Format("prefabs/triple_game/BlockLightBlue");
                break;

            case BlockType.BT_BLOCK_PURPLE:
                prefabPath = string.Format("prefabs/triple_game/BlockPurple");
                break;

            case BlockType.BT_BLOCK_RED:
                prefabPath = string.Format("prefabs/triple_game/BlockRed");
                break;

            case BlockType.BT_BLOCK_YELLOW:
                prefabPath = string.Format("prefabs/triple_game/BlockYellow");
                break;

            case BlockType.BT_BLOCK_CROSS_H:
                prefabPath = string.Format("prefabs/triple_game/BlockCross");
                break;
            
            case BlockType.BT_BLOCK_CROSS_V:
                prefabPath = string.Format("prefabs/triple_game/BlockCross");
                break;

            case BlockType.BT_BLOCK_COLOR:
                prefabPath = string.Format("prefabs/triple_game/rainbow");
                break;

            case BlockType.BT_BLOCK_BOOM:
                prefabPath = string.Format("prefabs/triple_game/BlockBoom");
                break;

            case BlockType.BT_BLOCK_FLOWER:
                prefabPath = string.Format("prefabs/triple_game/flower");
                break;

            case BlockType.BT_BLOCK_RAINBOW:
                prefabPath = string.Format("prefabs/triple_game/rainbow");
                break;
            
            default:
                prefabPath = string.Format("prefabs/triple_game/BlockBlack");
                break;
        }

        GameObject blockGameObject = Instantiate(Resources.Load(prefabPath)) as GameObject; 
        blockGameObject.transform.SetParent(this.transform);
        blockGameObject.transform.localPosition = CalculatePositonWithPos(pos);
        blockGameObject.transform.rotation = this._myCamera.transform.rotation;
        
        return blockGameObject;
    }

    /// <summary>
    /// Kills every tween on this transform first, so only one hint loop runs at a time. The loop
    /// then repeats forever: every 8 s it pulses the hint block and, if present, its neighbour in
    /// dir three times. It stops once the block compares equal to null, or when HideGame or the
    /// next MoveTips kills this transform's tweens.
    /// </summary>
    private void MoveTips(Block block, string dir)
    {
        this.transform.DOKill();
        Sequence tipsSequence = DOTween.Sequence();
        tipsSequence.SetLoops(-1).SetTarget(this.transform);
        tipsSequence.AppendInterval(8.0f).AppendCallback(()=>{
            if(block == null)
            {
                this.transform.DOKill();
                return ;
            }
            Sequence selectedBlockScaleSequence = DOTween.Sequence();
            selectedBlockScaleSequence.SetTarget(block.transform);
            selectedBlockScaleSequence.Append(block.transform.DOScale(new Vector3(1.2f, 1.2f, 1.0f), Logic._swapTime));
            selectedBlockScaleSequence.Append(block.transform.DOScale(Vector3.one, 0.1f));
            selectedBlockScaleSequence.SetLoops(3);
            Block swapBlock = GetBlockWithPos(GetNeighborPos(block.pos, dir));
            if(swapBlock != null)
            {
                Sequence swapBlockScaleSequence = DOTween.Sequence();
                swapBlockScaleSequence.SetTarget(swapBlock.transform);
                swapBlockScaleSequence.Append(swapBlock.transform.DOScale(new Vector3(1.2f, 1.2f, 1.0f), Logic._swapTime));
                swapBlockScaleSequence.Append(swapBlock.transform.DOScale(Vector3.one, 0.1f));
                swapBlockScaleSequence.SetLoops(3);
            }
        });
    }

    /// <summary>
    /// Does nothing until every cell holds an idle block. If no move exists the board is shuffled,
    /// and the shuffle calls this again after UpsetTime until a move appears. Otherwise it starts
    /// the hint loop and rescans every cell, because a shuffle can leave ready-made runs that must
    /// be cleared.
    /// </summary>
    private void CheckDeadMatrix()
    {
        if(!IsAllBlocksStopAction())
        {
            return ;
        }

        Vector2 pos;
        string dir = string.Empty;
        if(IsDeadMatrix(out pos, out dir))
        {
            UpsetBlocksPos();
        }
        else
        {
            Block block = GetBlockWithPos(pos);
            MoveTips(block, dir);
            EliminateList eliminateList = new EliminateList();
            SpecialBlockList specialList = new SpecialBlockList();
            EliminateList checkList = new EliminateList();
            List<Vector2> allPos = GetAllBlocksPos();
            foreach(Vector2 v in allPos)
            {
                checkList.Add(v);
            }
            float delay = GetEliminateList(checkList, ref eliminateList, ref specialList);
            if(eliminateList.Count() != 0)
            {
                Sequence s = DOTween.Sequence();
                s.SetDelay(delay).OnComplete(()=>{
                    Eliminate(eliminateList, specialList);
                });
            }
        }
    }

    private bool IsDeadMatrix()
    {
        Vector2 pos;
        string dir = string.Empty;
        if(IsDeadMatrix(out pos, out dir))
            return true;
        return false;
    }

    /// <summary>
    /// Scans rows bottom to top and returns the first cell with a legal move together with its
    /// direction. When no cell can move it logs the grid and returns true, leaving canMovePos at
    /// (0,0) and dir empty.
    /// </summary>
    private bool IsDeadMatrix(out Vector2 canMovePos, out string dir)
    {
        dir = string.Empty;
        canMovePos = Vector2.zero;
        for(int i = 1; i <= _rowMax; i++)
        {
            for(int j = 1; j <= _columnMax; j++)
            {
                Vector2 pos = new Vector2(j, i);
                if(IsPosCanMove(pos, out dir))
                {
                    canMovePos = pos;
                    return false;
                }
                
            }
        }
        PrintBlockTypeMatrix("死图");
        return true;
    }

    /// <summary>
    /// Types above BT_BLOCK_PROP never move. For each direction it tests four ways that a one-step
    /// move of this cell could finish a run at the destination. For example, red at (2,4) with red
    /// at (3,3) and (3,5) returns "right". Off-board cells read as BT_BLOCK_INVALID and never
    /// match. Directions are tried in the order right, left, below, above.
    /// </summary>
    private bool IsPosCanMove(Vector2 pos, out string dir)
    {
        dir = string.Empty;
        int x = (int)pos.x;
        int y = (int)pos.y;
        BlockType type = GetTypeInMatrixWithPos(pos);
        if(type > BlockType.BT_BLOCK_PROP)
        {
            return false;
        }
        if(GetTypeInMatrixWithPos(x + 1, y - 1) == type && GetTypeInMatrixWithPos(x + 1, y + 1) == type || 
            GetTypeInMatrixWithPos(x + 2, y) == type && GetTypeInMatrixWithPos(x + 3, y) == type ||
            GetTypeInMatrixWithPos(x + 1, y - 1) == type && GetTypeInMatrixWithPos(x + 1, y - 2) == type ||
            GetTypeInMatrixWithPos(x + 1, y + 1) == type && GetTypeInMatrixWithPos(x + 1, y + 2) == type)
        {
            dir = "right";
        }
        else if(GetTypeInMatrixWithPos(x - 1, y - 1) == type && GetTypeInMatrixWithPos(x - 1, y + 1) == type ||
            GetTypeInMatrixWithPos(x - 2, y) == type && GetTypeInMatrixWithPos(x - 3, y) == type ||
            GetTypeInMatrixWithPos(x - 1, y - 1) == type && GetTypeInMatrixWithPos(x - 1, y - 2) == type ||
            GetTypeInMatrixWithPos(x - 1, y + 1) == type && GetTypeInMatrixWithPos(x - 1, y + 2) == type)
        {
            dir = "left";
        }
        else if(GetTypeInMatrixWithPos(x + 1, y - 1) == type && GetTypeInMatrixWithPos(x - 1, y - 1) == type ||
            GetTypeInMatrixWithPos(x, y - 2) == type && GetTypeInMatrixWithPos(x, y - 3) == type ||
            GetTypeInMatrixWithPos(x - 1, y - 1) == type && GetTypeInMatrixWithPos(x - 2, y - 1) == type ||
            GetTypeInMatrixWithPos(x + 1, y - 1) == type && GetTypeInMatrixWithPos(x + 2, y - 1) == type)
        {
            dir = "below";
        }
        else if(GetTypeInMatrixWithPos(x + 1, y + 1) == type && GetTypeInMatrixWithPos(x - 1, y + 1) == type ||
            GetTypeInMatrixWithPos(x, y + 2) == type && GetTypeInMatrixWithPos(x, y + 3) == type ||
            GetTypeInMatrixWithPos(x - 1, y + 1) == type && GetTypeInMatrixWithPos(x - 2, y + 1) == type ||
            GetTypeInMatrixWithPos(x + 1, y + 1) == type && GetTypeInMatrixWithPos(x + 2, y + 1) == type)
        {
            dir = "above";
        }

        if(dir == string.Empty)
            return false;
        return true;
    }

    /// <summary>
    /// Random permutation: each cell takes a random block out of the pool. Every cell is rewritten,
    /// so no stale matrix or sheet entry survives. The pool must hold one block per cell, since a
    /// pool of 0 gives index 0 and bs[0] throws. UpsetPos is called after SetData, so the block
    /// already has its new id.
    /// </summary>
    private void UpsetBlocksPos()
    {
        List<Block> bs = new List<Block>();
        foreach(KeyValuePair<int, Block> kv in _blocksSheet)
        {
            bs.Add(kv.Value);
        }
        for(int i = 1; i <= _rowMax; i++ )
        {
            for(int j = 1; j <= _columnMax; j++)
            {
                int index = UnityEngine.Random.Range(0, bs.Count);
                Block tmp = bs[index];
                bs.RemoveAt(index);
                int id = CalculateBlockID(j, i);
                SetData(tmp, id);
                tmp.UpsetPos(tmp.pos);
            }
        }
        PrintBlockTypeMatrix("重置");
        Sequence s = DOTween.Sequence();
        s.SetDelay(UpsetTime).OnComplete(()=>{
            CheckDeadMatrix();
        });
    }
    
    /// <summary>
    /// Polled every frame from Update. Stamina is re-read from Lua whenever the cached value is 0
    /// or less, and that happens before the input gates so the power display refreshes even while
    /// input is blocked.
    /// </summary>
    private void InputFrame()
    {
        if(_curPower <= 0)
        {
            _curPower = Convert.ToInt32(_playerInfo["stamina"]);
            _ui.RefreshPower();
        }

        if(_forbiddenInput)
            return ;

        if(!_enableToTouchScreen)
            return ;

        if(_boxIsMovingToCenter)
        {
            return ;
        }

        if(Input.GetMouseButtonDown(0))
        {
            Ray ray = _myCamera.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if(Physics.Raycast(ray, out hit))
            {
                // While a box is selected, or when the press lands on a box, the board ignores the
                // press. Pressing the selected box only plays its click animation.
                if(_selectedBoxID != 0 || hit.transform.parent.gameObject.name.Contains(_boxNameFMT))
                {
                    if(_selectedBoxID != 0 && hit.transform.parent.gameObject.name.Contains(_boxNameFMT))
                    {
                        // Box id parsed from the parent name; for example, the prefix followed by
                        // 3 gives 3.
                        int boxID = Convert.ToInt32(hit.transform.parent.gameObject.name.Replace(_boxNameFMT, string.Empty));
                        if(_selectedBoxID == boxID)
                        {
                            PlayBoxAnimation(_selectedBoxID, BoxAnimation.BA_CLICK, false);
                        }
                    }
                    return ;
                }
                else
                {
                    Block tmp = hit.transform.gameObject.GetComponent<Block>();
                    // A hit that carries a Block but lacks the block name prefix marks the click
                    // invalid, so no drag can follow it.
                    if(!tmp.name.Contains(_blockNameFMT))
                    {
                        _clickInvalid = true;
                        return ;
                    }
    
                    _clickInvalid = false;
 
                    if(tmp != _selectedBlock)
                    {
                        Block block = hit.transform.gameObject.GetComponent<Block>();

                        if(_selectedBlock != null)
                        {
                            _selectedBlock.StopSelectedEffect();
                            PlayBlockAnimation(_selectedBlock, BlockAnimation.BA_CLOSE);
                        }

                        // A press re-selects when nothing is selected or when the pressed block is
                        // not an orthogonal neighbour (a diagonal or a cell two away). A press on
                        // a neighbour keeps the selection and sets _clickOther instead.
                        if(_selectedBlock == null || (_selectedBlock != null && Mathf.Abs(block.pos.x - _selectedBlock.pos.x) > 1) || Mathf.Abs(block.pos.y - _selectedBlock.pos.y) > 1
                            || Mathf.Abs(block.pos.x - _selectedBlock.pos.x) == 1 && Mathf.Abs(block.pos.y - _selectedBlock.pos.y) == 1 )
                        {
                            // During the guide a block can be selected only when the guide
                            // approves it. In step-by-step modes the index comes from the digits
                            // in the block's name.
                            if(_newbieGuide.CheckGuideStatus())
                            {
                                int index = Convert.ToInt32(tmp.name.Replace(_blockNameFMT, string.Empty));
                                if(_newbieGuide.CheckGuideType(NewbieType.NT_ONESTEP) || _newbieGuide.CheckGuideType(NewbieType.NT_MOVEBLOCK))
                                {
                                    if(_newbieGuide.CheckBlockIndex(index))
                                    {
                                        _selectedBlock = block;
                                        _clickDownPos = Input.mousePosition;
                                        _selectedBlock.PlaySelectedEffect();
                                    }
                                }
                                else if(_newbieGuide.CheckGuideType(NewbieType.NT_OPENBOX))
                                {
                                    if(_newbieGuide.CheckGuideIndex())
                                    {
                                        _selectedBlock = block;
                                        _clickDownPos = Input.mousePosition;
                                        _selectedBlock.PlaySelectedEffect();
                                    }
                                }
                            }
                            else
                            {
                                _selectedBlock = block;
                                _clickDownPos = Input.mousePosition;
                                _selectedBlock.PlaySelectedEffect();
                            }   
                        }
                        else
                        {
                            _clickOther = true;
                        }

                    }

                    // The click animation replays on the current selection on every press, even
                    // when the selection did not change.
                    if(_selectedBlock != null)
                    {
                        PlayBlockAnimation(_selectedBlock, BlockAnimation.BA_CLICK);
                    }
                }
                
            }
            else
            {
                _clickInvalid = true;
            }

        }
        // Held button: the larger screen axis decides the direction. For example, a move of (+25,
        // -8) pixels is horizontal and beyond 20, so it calls OperateBlock("right"). OperateBlock
        // clears the selection, so later frames of the same hold do nothing.
        if(Input.GetMouseButton(0))
        {
            if(!_clickInvalid && _selectedBoxID == 0)
            {
                float mouseMoveX = Input.mousePosition.x - _clickDownPos.x;
                float mouseMoveY = Input.mousePosition.y - _clickDownPos.y; 
                if(Mathf.Abs(mouseMoveX) > Mathf.Abs(mouseMoveY))
                {
                    if(Mathf.Abs(mouseMoveX) > _moveDistanceValue || _clickOther)
                    {
                        if(mouseMoveX > 0)
                        {
                            OperateBlock("right");
                        }
                        else
                        {
                            OperateBlock("left");
                        }
                    }
                }
                else
                {
                    if(Mathf.Abs(mouseMoveY) > _moveDistanceValue || _clickOther)
                    {
                        if(mouseMoveY > 0)
                        {
                            OperateBlock("above");
                        }
                        else
                        {
                            OperateBlock("below");
                        }
                    }
                }
            }
        }
        
        // A release opens a box only when a queued box is selected and the release lands on that
        // same box. It then locks input, plays the open animation and calls OpenBox after 1 s. Any
        // other release resets the selected box to stand (queued) or normal, unless a box is
        // opening; PlayBoxAnimation ignores an id of 0.
        if(Input.GetMouseButtonUp(0))
        {
            Ray ray = _myCamera.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            if(_selectedBoxID != 0 && _boxQueue.Contains(_selectedBoxID) && Physics.Raycast(ray, out hit) && hit.transform.parent.gameObject.name.Contains(_boxNameFMT))
            {
                int boxID = Convert.ToInt32(hit.transform.parent.gameObject.name.Replace(_boxNameFMT, string.Empty));
                if(boxID == _selectedBoxID)
                {   
                    _forbiddenInput = true;
                    PlayBoxAnimation(_selectedBoxID, BoxAnimation.BA_OPEN, true);
                    Sequence s = DOTween.Sequence();
                    s.SetDelay(1.0f).OnComplete(()=>{
                        OpenBox(_selectedBoxID);
                    });
                }
            }
            else
            {
                if(!bIsOpeningBox)
                {
                    if(_boxQueue.Contains(_selectedBoxID))
                    {
                        PlayBoxAnimation(_selectedBoxID, BoxAnimation.BA_STAND);
                    }
                    else
                    {
                        PlayBoxAnimation(_selectedBoxID, BoxAnimation.BA_NORMAL);
                    }
                }
            }
            _clickOther = false;
        }
    }

    private void OperateBlock(string dir)
    {
        // With no stamina and no guide running, the swap is refused and a popup is shown. The
        // guide runs without stamina.
        if(_curPower <= 0 && !_newbieGuide.CheckGuideStatus() && _enableToTouchScreen)
        {
            _ui.PopTipsPowerOver();
            return ;
        }

        if(_selectedBlock == null)
            return ;
        
        Block swapBlock = GetBlockWithPos(GetNeighborPos(_selectedBlock.pos, dir));
        if(swapBlock == null)
            return ;
        // Step-by-step guide modes accept only the target cell the guide names, and they stop the
        // guide highlight on both blocks.
        if(_newbieGuide.CheckGuideStatus())
        {
            if(_newbieGuide.CheckGuideType(NewbieType.NT_ONESTEP) || _newbieGuide.CheckGuideType(NewbieType.NT_MOVEBLOCK))
            {
                if(!_newbieGuide.CheckBlockIndex(swapBlock.blockID))
                    return ;
                swapBlock.StopNewbieEffect();
                _selectedBlock.StopNewbieEffect();
            }
        }
        Swap(_selectedBlock.pos, swapBlock.pos);
        // Only plain colour types, strictly between BT_EMPTY and BT_BLOCK_INVALID, get the
        // close-then-normal animation.
        if(_selectedBlock.blockType > BlockType.BT_EMPTY && _selectedBlock.blockType < BlockType.BT_BLOCK_INVALID)
        {
            PlayBlockAnimation(_selectedBlock, BlockAnimation.BA_CLOSE, true);
            PlayBlockAnimation(_selectedBlock, BlockAnimation.BA_NORMAL, true);
        }

        _selectedBlock = null;
        _clickOther = false;
        // Input stays locked until Swap's revert timer or Eliminate's settled branch releases it.
        _forbiddenInput = true;
    }

    /// <summary>
    /// Swaps the two ids in the model first, then looks for eliminations on the swapped board. Two
    /// specials use the combo rules. A colour block paired with a normal block clears that block's
    /// colour. Anything else runs the normal run search on both cells.
    /// </summary>
    private void Swap(Vector2 pos1, Vector2 pos2)
    {
        Block block1 = GetBlockWithPos(pos1);
        Block block2 = GetBlockWithPos(pos2);
        int block1ID = block1.blockID;
        int block2ID = block2.blockID;

        SetData(block1, block2ID);
        SetData(block2, block1ID);
        PrintBlockTypeMatrix("移动");

        List<Vector2> switchList = new List<Vector2>();
        switchList.Add(block1.pos);
        switchList.Add(block2.pos);

        SpecialBlockList specialList = new SpecialBlockList();
        EliminateList eliminateList = new EliminateList();
        float delayTimeClear = 0.0f;
        if(block1.specialType > SpecialBlockType.SBT_NORMAL && block2.specialType > SpecialBlockType.SBT_NORMAL)
        {
            GetSpecialComboList(block1.pos, block2.pos, ref eliminateList, ref specialList);
        }
        else if(block1.specialType == SpecialBlockType.SBT_COLOR)
        {
            EliminatePos colorPos = new EliminatePos(block1.pos);
            GetSpecialEliminateList(colorPos, ref eliminateList, ref specialList, block2);
        }
        else if(block2.specialType == SpecialBlockType.SBT_COLOR)
        {
            EliminatePos colorPos = new EliminatePos(block2.pos);
            GetSpecialEliminateList(colorPos, ref eliminateList, ref specialList, block1);
        }
        else
        {
            EliminateList checkList = new EliminateList();
            foreach(Vector2 v in switchList)
            {
                checkList.Add(v);
            }
            delayTimeClear = GetEliminateList(checkList, ref eliminateList, ref specialList);
        }

        // A non-empty queue also counts as success, because colour combos put their targets in
        // _eliminateQueue rather than eliminateList. Stamina must be above 0 even in the guide, or
        // the swap reverts.
        if((eliminateList.Count() != 0 || _eliminateQueue.Count() != 0) && _curPower > 0)
        {
            block1.Move(pos1);
            block2.Move(pos2);
            DoSwap(eliminateList, specialList, delayTimeClear);
        }
        else
        {
            // Failed swap: the original ids are restored before the move-and-back animation. Input
            // is released after 0.4 s, which is longer than the 0.2 s swap.
            SetData(block1, block1ID);
            SetData(block2, block2ID);
            PrintBlockTypeMatrix("还原");
            block1.MoveAndBack(pos2);
            block2.MoveAndBack(pos1);
            Sequence s = DOTween.Sequence();
            s.SetDelay(SwapTime).OnComplete(()=>{
                PlayBlockAnimation(block1, BlockAnimation.BA_JUMP);
                PlayBlockAnimation(block1, BlockAnimation.BA_CLOSE, true);
                PlayBlockAnimation(block1, BlockAnimation.BA_NORMAL, true);
            });
            Sequence s3 = DOTween.Sequence();
            s3.SetDelay(0.4f).OnComplete(()=>{
                _forbiddenInput = false;
            });
        }
        
    }

    /// <summary>
    /// Waits for the swap animation plus any extra delay, then starts elimination. Setting
    /// _reducePower here makes the move cost one stamina when the step is reported.
    /// </summary>
    private void DoSwap(EliminateList eliminateList, SpecialBlockList specialList, float delayTime = 0.0f)
    {
        delayTime += SwapTime;
        Sequence s = DOTween.Sequence();
        s.SetDelay(delayTime).OnComplete(()=>{
            _reducePower = true;
            Eliminate(eliminateList, specialList);
        }); 
    }

    /// <summary>
    /// Fills only cells that elimination left empty; a cell that still holds a block is skipped. It
    /// runs before Drop, so the new block holds its cell and is not refilled over. Second-stage
    /// bombs are queued at once so they go off on the next Eliminate pass.
    /// </summary>
    private void CreateSpecialBlock(SpecialBlockList specialList)
    {
        foreach(SpecialPos special in specialList.list)
        {
            Block oldBlock = GetBlockWithPos(special.pos);
            if(oldBlock == null)
            {
                Block block = CreateBlock(special.pos, special.blockType, special.specialType);
                if(block.specialType == SpecialBlockType.SBT_BOOM_SECOND_3 || block.specialType == SpecialBlockType.SBT_BOOM_SECOND_5)
                {
                    this._eliminateQueue.Add(block.pos);
                }
                SetData(block, block.blockID);
                PlayCreateSpecialBlockMusic(block.specialType);
            }
        }
    }

    /// <summary>
    /// Only cross, colour and first-stage bomb creation play the formation sound; second-stage
    /// bombs are recreated silently.
    /// </summary>
    private void PlayCreateSpecialBlockMusic(SpecialBlockType specialType)
    {
        switch(specialType)
        {
            case SpecialBlockType.SBT_CROSS_H:
            case SpecialBlockType.SBT_CROSS_V:
            case SpecialBlockType.SBT_COLOR:
            case SpecialBlockType.SBT_BOOM_FIRST_3:
                TTSoundManager.PlaySoundEffect("audios/Formation");
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Recursive driver of one move. If there is nothing to clear and the board is full and idle,
    /// the chain ends: combo tips, dead-board check and input unlock. If there is nothing to clear
    /// but something still moves, it returns. Otherwise it resolves the queue first or animates the
    /// current wave.
    /// </summary>
    private void Eliminate(EliminateList eliminateList, SpecialBlockList specialList = null)
    {
        if(eliminateList.Count() == 0 && _eliminateQueue.Count() == 0)
        {
            if(IsAllBlocksStopAction())
            {
                // _combo counts waves including the first, so one is subtracted. For example, a
                // swap followed by one cascade leaves _combo at 2 and reports 1.
                Debug.Log("Combo+" + (_combo - 1));
                _ui.CheckComboTips(_combo - 1);
                _combo = 0;
                CheckDeadMatrix();
                _forbiddenInput = false;
            }
            else
            {
                return ;
            }
        }
        else
        {
            if(_eliminateQueue.Count() != 0)
            {
                // Queued entries are handled as detonations (isCheck false) rather than as run
                // checks. The current wave is then merged in, and the call recurses with the queue
                // empty.
                EliminateList newEliminateList = new EliminateList();
                SpecialBlockList newSpecialblockList = new SpecialBlockList();
                EliminateList checkList = new EliminateList();
                foreach(EliminatePos eliminatePos in _eliminateQueue.list)
                {
                    checkList.Add(eliminatePos.pos, eliminatePos.delay, eliminatePos.type);
                }
                GetEliminateList(checkList, ref newEliminateList, ref newSpecialblockList, false);
                _eliminateQueue.Clear();
                newEliminateList.Add(eliminateList);
                newSpecialblockList.Add(specialList);
                Eliminate(newEliminateList, newSpecialblockList);
            }
            else
            {
                Vector3 pos = new Vector3(0, 0, 0);
                float maxInterval = 0f;
                foreach(EliminatePos eliminatePos in eliminateList.list)
                {
                    Block block = GetBlockWithPos(eliminatePos.pos);
                    if(block == null)
                    {
                        continue;
                    }
                    pos = block.transform.localPosition;
                    
                    float eliminateInterval = block.StartEliminate(eliminatePos.delay, eliminatePos.type, eliminatePos.crossDelay);

                    // Score and gold scale per block with the wave number. For example, in the
                    // third wave (_combo 2) the ratio is 1.5, so each block gives 150. During the
                    // guide, score is not added here; Drop adds the guide's fixed step score
                    // instead.
                    int score = (int)(_baseScore * GetComboRatio(_combo));
                    _scorePerStep += score;       
                    _goldPerStep += (int)(_baseGold * GetComboRatio(_combo));
                    
                    if(!_newbieGuide.CheckGuideStatus())
                    {
                        AddScore(score);
                    }

                    // Called once per eliminated block, so a box can be awarded in the middle of a
                    // wave.
                    CheckBox();
                    if(maxInterval < eliminateInterval)
                        maxInterval = eliminateInterval;
                }
                PrintBlockTypeMatrix("消除");


                _combo ++;

                // Specials are created and columns dropped only after the slowest block has
                // finished eliminating.
                Sequence s = DOTween.Sequence();
                s.SetDelay(maxInterval).OnComplete(()=>{
                    if(specialList != null)
                        CreateSpecialBlock(specialList);
                    Drop(eliminateList);
                });
            }  
        }
    }

    /// <summary>
    /// Drops only the columns that had a cleared cell, and waits for the slowest column. It then
    /// rechecks every moved or new cell for runs. A wave with no new runs, on a full and idle board
    /// with an empty queue, ends the move.
    /// </summary>
    private void Drop(EliminateList eliminateList) 
    {
        List<int> dropList = new List<int>();
        foreach(EliminatePos v in eliminateList.list)
        {
            int dropX = (int)v.pos.x;
            if(!dropList.Contains(dropX))
                dropList.Add(dropX);
        }

        EliminateList dropCheckList = new EliminateList();
        float delayTime = 0.0f;
        int blockNum = 1;
        foreach(int x in dropList)
        {
            float dropDealy = StartDrop(x, ref dropCheckList, ref blockNum);
            if(delayTime < dropDealy)
            {
                delayTime = dropDealy;
            }
        }
        PrintBlockTypeMatrix("下落和填充");

        Sequence s = DOTween.Sequence();
        s.SetDelay(delayTime).OnComplete(()=>{
            SpecialBlockList specialBlockList = new SpecialBlockList();
            EliminateList newEliminateList = new EliminateList();
            float waittime = GetEliminateList(dropCheckList, ref newEliminateList, ref specialBlockList);
            Eliminate(newEliminateList, specialBlockList);
            // When the move ends, after the wait it reports the step to Lua, adds the guide score
            // if a guide is running, zeroes the per-step totals and checks for boxes. Opening
            // unopened boxes is scheduled 1.4 s later.
            if(newEliminateList.Count() == 0 && IsAllBlocksStopAction() && _eliminateQueue.Count() == 0)
            {
                Sequence stepSequence = DOTween.Sequence();
                stepSequence.SetDelay(waittime).OnComplete(()=>{
                    Debug.Log("get step score: " + _scorePerStep);
                    Debug.Log("get step gold: " + _goldPerStep);
                    Debug.Log("get total score: " + _totalScore);
                    RequestGameStep();
                    if(_newbieGuide.CheckGuideStatus())
                    {
                        _scorePerStep = _newbieGuide.GetGuideScoreByStep();
                        if(_newbieGuide.CheckGuideType(NewbieType.NT_ONESTEP) || _newbieGuide.CheckGuideType(NewbieType.NT_MOVEBLOCK))
                        {
                            _newbieGuide.NextStep();
                        }
                        AddScore(_scorePerStep);
                    }
                    _scorePerStep = 0;
                    _goldPerStep = 0;

                    CheckBox();
                    if(_boxQueue.Count > 0 && _openBoxIndex <= _boxQueue.Count)
                    {
                        Sequence boxSequence = DOTween.Sequence();
                        boxSequence.SetDelay(1.4f).OnComplete(()=>{
                            checkExistBoxToOpen();
                        });
                    }

                });
            }
            
            
        });
    }

    /// <summary>
    /// Scans the column bottom to top. Each surviving block falls by the number of empty cells
    /// below it. Moving a lower block first swaps one empty cell below a higher block for another
    /// one also below it, so the higher block's count is unchanged. dropCount starts at 9 and loses
    /// one per surviving block, leaving the number of holes.
    /// </summary>
    private float StartDrop(int x, ref EliminateList dropCheckList, ref int blockNum)
    {
        int dropCount = _rowMax;
        int view = 0;
        for(int i = 1; i <= _rowMax; i++)
        {   
            Block block = GetBlockWithPos(x, i);
            if(block == null)
            {
                continue;
            }

            int deltaY = GetDropCountWithPos(block.pos);  // 计算间隔
            if(deltaY > 0)
            {
                bool contains = this._eliminateQueue.CheckListContains(block.pos);
                Vector2 oldPos = block.pos;
                // The old cell is cleared before the new id is written, so the matrix never keeps
                // a copy of the block at its old cell.
                SetData(block, 0);
                int id = CalculateBlockID(block.pos.x, block.pos.y - deltaY);
                SetData(block, id);
                if(contains)
                {
                    this._eliminateQueue.SetChangedPos(oldPos, block.pos);
                }
                block.Drop(deltaY, (float)view * _dropInterval);
                view++;

                dropCheckList.Add(block.pos);
            }
            dropCount--;
        }
        // New blocks start above the board at y = 10, 11 and so on, and fall dropCount rows. For
        // example, two holes give new blocks at y=10 and 11 that land at y=8 and 9.
        for(int i = 1; i <= dropCount; i ++)
        {
            Vector2 createPos = new Vector2(x, _rowMax + i);
            BlockType newType = (BlockType)UnityEngine.Random.Range((int)BlockType.BT_BLOCK_BLUE, _typeRange);
            // In the one-step guide, blockNum is shared across columns and advances only when the
            // guide supplies a valid type. When it does not, the random type is kept.
            if(_newbieGuide.CheckGuideStatus())
            {
                if(_newbieGuide.CheckGuideType(NewbieType.NT_ONESTEP))
                {
                    BlockType type = _newbieGuide.GetNewBlockType(blockNum);
                    if(type > BlockType.BT_EMPTY && type < BlockType.BT_BLOCK_INVALID)
                    {
                        newType = type;
                        blockNum ++;
                    }
                }
            }
            Block block = CreateBlock(createPos, newType);
            int id = CalculateBlockID(block.pos.x, block.pos.y - dropCount);
            SetData(block, id);
            block.Drop(dropCount, (float)view * _dropInterval);
            view++;

            dropCheckList.Add(block.pos);
        }
        // The fall time of the column's longest drop plus the stagger of its last block. For
        // example, 2 holes and 5 moved blocks give sqrt(2/16) + 4*0.05 ≈ 0.55 s. A column where
        // nothing moved gives -0.05, which never beats Drop's starting maximum of 0.
        float delay = Mathf.Sqrt(dropCount / DropAcceleration) + (view - 1) * _dropInterval;
        return delay;
    }

    /// <summary>
    /// Resolves a swap of two specials. newEliminateList works as an ignore list for the sweeps,
    /// and swept cells gather in specialPosList. At the end the swept cells are merged into
    /// eliminateList, and every swept special detonates through GetSpecialEliminateList.
    /// </summary>
    private void GetSpecialComboList(Vector2 first, Vector2 second, ref EliminateList eliminateList, ref SpecialBlockList specialList)
    {
        Block firstBlock = GetBlockWithPos(first);
        Block secondBlock = GetBlockWithPos(second);
        if(firstBlock == null || secondBlock == null || firstBlock.specialType == 0 || secondBlock.specialType == 0)
            return ;
        
        EliminatePos firstPos = new EliminatePos(first);
        EliminatePos secondPos = new EliminatePos(second);
        List<Vector2> newEliminateList = new List<Vector2>();
        EliminateList specialPosList = new EliminateList();
        // Two crosses: one full row and one full column are swept, one per block. The second
        // block's special type is changed to the opposite orientation and saved.
        if(firstBlock.specialType >= SpecialBlockType.SBT_CROSS_H && firstBlock.specialType <= SpecialBlockType.SBT_CROSS_V &&
            secondBlock.specialType >= SpecialBlockType.SBT_CROSS_H && secondBlock.specialType <= SpecialBlockType.SBT_CROSS_V)  // 十字特效和十字特效
        {
            newEliminateList.Add(firstPos.pos);
            newEliminateList.Add(secondPos.pos);
            if(firstBlock.specialType == SpecialBlockType.SBT_CROSS_H)
            {
                GetEliminateListByHori(firstPos, eliminateList, ref specialPosList, newEliminateList);
                GetEliminateListByVer(secondPos, eliminateList, ref specialPosList, newEliminateList);
                secondBlock.specialType = SpecialBlockType.SBT_CROSS_V;
                SetData(secondBlock, secondBlock.blockID);
            }
            else   // firstBlock.specialType == SpecialBlockType.SBT_CROSS_V
            {
                GetEliminateListByHori(secondPos, eliminateList, ref specialPosList, newEliminateList);
                GetEliminateListByVer(firstPos, eliminateList, ref specialPosList, newEliminateList);
                secondBlock.specialType = SpecialBlockType.SBT_CROSS_H;
                SetData(secondBlock, secondBlock.blockID);
            }
            eliminateList.Add(firstPos.pos);
            eliminateList.Add(secondPos.pos);
        }
        else if(firstBlock.specialType == SpecialBlockType.SBT_BOOM_FIRST_3 && (secondBlock.specialType == SpecialBlockType.SBT_CROSS_V || 
            secondBlock.specialType == SpecialBlockType.SBT_CROSS_H) || (firstBlock.specialType == SpecialBlockType.SBT_CROSS_V  || 
            firstBlock.specialType == SpecialBlockType.SBT_CROSS_H) && secondBlock.specialType == SpecialBlockType.SBT_BOOM_FIRST_3)
        {
            // Bomb with cross: sweeps the rows through the cells above and below the first block
            // and the columns through the cells left and right of it, then the row and column
            // through the first block itself. That clears three rows and three columns centred
            // there.
            EliminateList horiBoomListExceptCenter = new EliminateList();
            for(int i = 0; i < 3; i++)
            {
                Vector2 tmpPos = new Vector2((int)first.x, (int)first.y + i - 1);
                if(IsPosInMatrix(tmpPos) && !newEliminateList.Contains(tmpPos) && tmpPos != first)
                {
                    horiBoomListExceptCenter.Add(tmpPos, 0.0f);
                }
            }

            EliminateList verBoomListExceptCenter = new EliminateList();
            for(int i = 0; i < 3; i++)
            {
                Vector2 tmpPos = new Vector2((int)first.x + i - 1, (int)first.y);
                if(IsPosInMatrix(tmpPos) && !newEliminateList.Contains(tmpPos) && tmpPos != first)
                {
                    verBoomListExceptCenter.Add(tmpPos, 0.0f);
                }
            }

            for(int i = 0; i < horiBoomListExceptCenter.Count(); i ++)
            {
                GetEliminateListByHori(horiBoomListExceptCenter.list[i], eliminateList, ref specialPosList, newEliminateList);
            }

            for(int i = 0; i < verBoomListExceptCenter.Count(); i ++)
            {
                GetEliminateListByVer(verBoomListExceptCenter.list[i], eliminateList, ref specialPosList, newEliminateList);
            }
            GetEliminateListByHori(firstPos, eliminateList, ref specialPosList, newEliminateList);
            GetEliminateListByVer(firstPos, eliminateList, ref specialPosList, newEliminateList);
            firstBlock.specialType = SpecialBlockType.SBT_CROSS;
            SetData(firstBlock, firstBlock.blockID);
            secondBlock.specialType = SpecialBlockType.SBT_NORMAL;
            SetData(secondBlock, secondBlock.blockID);
            eliminateList.Add(first);
            eliminateList.Add(second);
        }
        else if(firstBlock.specialType == SpecialBlockType.SBT_BOOM_FIRST_3 && secondBlock.specialType == SpecialBlockType.SBT_BOOM_FIRST_3) // 炸弹和炸弹
        {
            // Two bombs: each gets a 5x5 blast and registers itself as a second-stage 5 bomb, so
            // both go off again after the wave.
            newEliminateList.Add(first);
            newEliminateList.Add(second);
            GetEliminateListByBoom(firstPos, eliminateList, ref specialPosList, ref specialList, SpecialBlockType.SBT_BOOM_FIRST_5, newEliminateList);
            GetEliminateListByBoom(secondPos, eliminateList, ref specialPosList, ref specialList, SpecialBlockType.SBT_BOOM_FIRST_5, newEliminateList);
            eliminateList.Add(first);
            eliminateList.Add(second);
        }
        else if(firstBlock.specialType == SpecialBlockType.SBT_BOOM_FIRST_3 && secondBlock.specialType == SpecialBlockType.SBT_COLOR ||
            secondBlock.specialType == SpecialBlockType.SBT_BOOM_FIRST_3 && firstBlock.specialType == SpecialBlockType.SBT_COLOR)  // 炸弹和彩虹
        {
            // Bomb with colour: the block that is not the colour block is queued with a 1.5 s
            // delay. Every normal block of its colour becomes a first-stage bomb and is queued at
            // 1.5 s, and the colour block loses its special and is cleared now.
            if(firstBlock.blockType != BlockType.BT_BLOCK_COLOR)
            {
                _eliminateQueue.Add(first, 1.5f);
                GetColorEliminateWithBoom(second, firstBlock);
                secondBlock.specialType = SpecialBlockType.SBT_NORMAL;
                SetData(secondBlock, secondBlock.blockID);
                eliminateList.Add(second);
            }
            else
            {
                _eliminateQueue.Add(second, 1.5f);
                GetColorEliminateWithBoom(first, secondBlock);
                firstBlock.specialType = SpecialBlockType.SBT_NORMAL;
                SetData(firstBlock, firstBlock.blockID);
                eliminateList.Add(first);
            }
        }
        else if(firstBlock.specialType >= SpecialBlockType.SBT_CROSS_H && firstBlock.specialType <= SpecialBlockType.SBT_CROSS_V &&
            secondBlock.specialType == SpecialBlockType.SBT_COLOR || secondBlock.specialType >= SpecialBlockType.SBT_CROSS_H && 
            secondBlock.specialType <= SpecialBlockType.SBT_CROSS_V && firstBlock.specialType == SpecialBlockType.SBT_COLOR)  // 彩虹和十字
        {
            // Cross with colour: every normal block of the cross's colour becomes a random
            // horizontal or vertical cross and is queued. The delays step 0.1 s from 1.5 s, so the
            // third target fires at 1.7 s.
            if(firstBlock.blockType != BlockType.BT_BLOCK_COLOR)
            {
                _eliminateQueue.Add(first, 0.0f);
                GetColorEliminateWithCross(second, firstBlock);
                secondBlock.specialType = SpecialBlockType.SBT_NORMAL;
                SetData(secondBlock, secondBlock.blockID);
                eliminateList.Add(second);
            }
            else
            {
                _eliminateQueue.Add(second, 0.0f);
                GetColorEliminateWithCross(first, secondBlock);
                firstBlock.specialType = SpecialBlockType.SBT_NORMAL;
                SetData(firstBlock, firstBlock.blockID);
                eliminateList.Add(first);
            }
        }
        else if(firstBlock.specialType == SpecialBlockType.SBT_COLOR && secondBlock.specialType == SpecialBlockType.SBT_COLOR)  // 彩虹和彩虹
        {
            // Two colour blocks: every other block on the board is cleared, and both lose their
            // special type.
            eliminateList.Add(first);
            eliminateList.Add(second);
            GetEliminateListByAll(first, ref eliminateList, newEliminateList);
            firstBlock.specialType = SpecialBlockType.SBT_NORMAL;
            SetData(firstBlock, firstBlock.blockID);
            secondBlock.specialType = SpecialBlockType.SBT_NORMAL;
            SetData(secondBlock, secondBlock.blockID);
        }
        eliminateList.Add(specialPosList);
        foreach(EliminatePos v in specialPosList.specialList)
        {
            Block tmpBlock = GetBlockWithPos(v.pos);
            if(tmpBlock == null)
                continue;
            if(tmpBlock.specialType > SpecialBlockType.SBT_NORMAL)
            {
                GetSpecialEliminateList(v, ref eliminateList, ref specialList);
            }
        }
    }

    /// <summary>
    /// Detonates one special according to its kind and adds the special's own cell with its own
    /// delay. Specials found in the swept area detonate in turn. Each nested call sweeps only cells
    /// not yet in eliminateList, so the chain ends once new cells run out. Nested colour blocks get
    /// no colour argument and so pick a random colour.
    /// </summary>
    private void GetSpecialEliminateList(EliminatePos specialPos, ref EliminateList eliminateList, ref SpecialBlockList specialList, Block color = null)
    {
        Block tmpBlock = GetBlockWithPos(specialPos.pos);
        if(tmpBlock == null)
        {
            return ;
        }
        EliminateList specialPosList = new EliminateList(); 
        if(tmpBlock.specialType == SpecialBlockType.SBT_BOOM_FIRST_3 ||	tmpBlock.specialType == SpecialBlockType.SBT_BOOM_SECOND_3)
        {
            GetEliminateListByBoom(specialPos, eliminateList, ref specialPosList, ref specialList);
            eliminateList.Add(specialPos.pos, specialPos.delay);
        }
        else if(tmpBlock.specialType == SpecialBlockType.SBT_BOOM_FIRST_5 ||	tmpBlock.specialType == SpecialBlockType.SBT_BOOM_SECOND_5)
        {
            GetEliminateListByBoom(specialPos, eliminateList, ref specialPosList, ref specialList, SpecialBlockType.SBT_BOOM_FIRST_5);
            eliminateList.Add(specialPos.pos, specialPos.delay);
        }
        else if(tmpBlock.specialType == SpecialBlockType.SBT_CROSS_H)
        {
            GetEliminateListByHori(specialPos, eliminateList, ref specialPosList);
            eliminateList.Add(specialPos.pos, specialPos.delay);
        }
        else if(tmpBlock.specialType == SpecialBlockType.SBT_CROSS_V)
        {
            GetEliminateListByVer(specialPos, eliminateList, ref specialPosList);
            eliminateList.Add(specialPos.pos, specialPos.delay);
        }
        else if(tmpBlock.specialType == SpecialBlockType.SBT_COLOR)
        {
            GetEliminateListByColor(specialPos, eliminateList, ref specialPosList, color);
            eliminateList.Add(specialPos.pos, specialPos.delay);
        }
        eliminateList.Add(specialPosList);
        foreach(EliminatePos v in specialPosList.specialList)
        {
            Block tmp = GetBlockWithPos(v.pos);
            if(tmp == null)
                continue;
            if(tmp.specialType > SpecialBlockType.SBT_NORMAL)
            {
                GetSpecialEliminateList(v, ref eliminateList, ref specialList);
            }
        }
    }

    /// <summary>
    /// Sweeps right and then left along the row. Cells already in oldList, in the queue or in the
    /// ignore list are skipped, and index grows only for cells that are added. Each added cell
    /// waits 0.08 s per step outward plus the cross's delay. For example, a cross at x=3 gives
    /// x=4..8 delays of 0 to 0.32. Every entry in the output list then gets crossDelay raised to
    /// that maximum.
    /// </summary>
    private void GetEliminateListByHori(EliminatePos horiPos, EliminateList oldList, ref EliminateList eliminateList, List<Vector2> ignorePosList = null)
    {
        Block block = GetBlockWithPos(horiPos.pos);
        if(block == null)
        {
            return ;
        }
        float time = 0.0f;
        int index = 0;
        for(int i = (int)horiPos.pos.x + 1; i <= _columnMax; i ++)
        {
            Vector2 tmpPos = new Vector2(i, horiPos.pos.y);
            Block tmpBlock = GetBlockWithPos(tmpPos);
            if(tmpBlock != null && tmpBlock != block && !oldList.CheckListContains(tmpPos) && !_eliminateQueue.CheckListContains(tmpPos))
            {
                if(time < 0.08f * index + horiPos.delay)
                    time = 0.08f * index + horiPos.delay;
                if(ignorePosList == null)
                {
                    eliminateList.Add(tmpPos, 0.08f * index + horiPos.delay, EliminateType.ET_CROSS);
                    index ++;
                }
                else
                {
                    if(!ignorePosList.Contains(tmpPos))
                    {
                        eliminateList.Add(tmpPos, 0.08f * index + horiPos.delay, EliminateType.ET_CROSS);
                        index ++;
                    }
                }
            }
        }
        index = 0;
        for(int i = (int)horiPos.pos.x - 1; i >= 1; i --)
        {
            Vector2 tmpPos = new Vector2(i, horiPos.pos.y);
            Block tmpBlock = GetBlockWithPos(tmpPos);
            if(tmpBlock != null && tmpBlock != block && !oldList.CheckListContains(tmpPos) && !_eliminateQueue.CheckListContains(tmpPos))
            {
                if(time < 0.08f * index + horiPos.delay)
                    time = 0.08f * index + horiPos.delay;
                if(ignorePosList == null)
                {
                    eliminateList.Add(tmpPos, 0.08f * index + horiPos.delay, EliminateType.ET_CROSS);
                    index ++;
                }
                else
                {
                    if(!ignorePosList.Contains(tmpPos))
                    {
                        eliminateList.Add(tmpPos, 0.08f * index + horiPos.delay, EliminateType.ET_CROSS);
                        index ++;
                    }
                }
            }
        }
        foreach(EliminatePos v in eliminateList.list)
        {
            if(v.crossDelay < time)
            {
                v.crossDelay = time;
            }
        }
    }

    /// <summary>
    /// Column version of the horizontal sweep: up and then down, with the same 0.08 s step, the
    /// same skip rules and the same crossDelay levelling.
    /// </summary>
    private void GetEliminateListByVer(EliminatePos verPos, EliminateList oldList, ref EliminateList eliminateList, List<Vector2> ignorePosList = null)
    {
        Block block = GetBlockWithPos(verPos.pos);
        if(block == null)
        {
            return ;
        }
        float time = 0.0f;
        int index = 0;
        for(int i = (int)verPos.pos.y + 1; i <= _rowMax; i ++)
        {
            Vector2 tmpPos = new Vector2(verPos.pos.x, i);
            Block tmpBlock = GetBlockWithPos(tmpPos);
            if(tmpBlock != null && tmpBlock != block && !oldList.CheckListContains(tmpPos) && !_eliminateQueue.CheckListContains(tmpPos))
            {
                if(time < 0.08f * index + verPos.delay)
                    time = 0.08f * index + verPos.delay;
                if(ignorePosList == null)
                {
                    eliminateList.Add(tmpPos, 0.08f * index + verPos.delay, EliminateType.ET_CROSS);
                    index ++;
                }
                else
                {
                    if(!ignorePosList.Contains(tmpPos))
                    {
                        eliminateList.Add(tmpPos, 0.08f * index + verPos.delay, EliminateType.ET_CROSS);
                        index ++;
                    }
                }
            }
        }
        index = 0;
        for(int i = (int)verPos.pos.y - 1; i >= 1; i --)
        {
            Vector2 tmpPos = new Vector2(verPos.pos.x, i);
            Block tmpBlock = GetBlockWithPos(tmpPos);
            if(tmpBlock != null && tmpBlock != block && !oldList.CheckListContains(tmpPos) && !_eliminateQueue.CheckListContains(tmpPos))
            {
                if(time < 0.08f * index + verPos.delay)
                    time = 0.08f * index + verPos.delay;
                if(ignorePosList == null)
                {
                    eliminateList.Add(tmpPos, 0.08f * index + verPos.delay, EliminateType.ET_CROSS);
                    index ++;
                }
                else
                {
                    if(!ignorePosList.Contains(tmpPos))
                    {
                        eliminateList.Add(tmpPos, 0.08f * index + verPos.delay, EliminateType.ET_CROSS);
                        index ++;
                    }
                }
            }
        }
        foreach(EliminatePos v in eliminateList.list)
        {
            if(v.crossDelay < time)
            {
                v.crossDelay = time;
            }
        }
    }

    /// <summary>
    /// Clears a square around the bomb: a radius of 3 gives a 3x3 square and 5 gives 5x5. Every
    /// cell is delayed 0.25 s plus the bomb's delay. A first-stage bomb then records itself as its
    /// second stage, so CreateSpecialBlock rebuilds it after the wave and it goes off once more. A
    /// second-stage bomb returns before that step, so each bomb fires twice.
    /// </summary>
    private void GetEliminateListByBoom(EliminatePos boomPos, EliminateList oldList, ref EliminateList eliminateList, ref SpecialBlockList specialList, SpecialBlockType boomType = SpecialBlockType.SBT_BOOM_FIRST_3, List<Vector2> ignorePosList = null)
    {
        Block block = GetBlockWithPos(boomPos.pos);
        if(block == null)
        {
            return ;
        }
        int boomRadius = 3;
        if(boomType == SpecialBlockType.SBT_BOOM_FIRST_3 || boomType == SpecialBlockType.SBT_BOOM_SECOND_3)
        {
            boomRadius = 3;
        }
        else if(boomType == SpecialBlockType.SBT_BOOM_FIRST_5 || boomType == SpecialBlockType.SBT_BOOM_SECOND_5)
        {
            boomRadius = 5;
        }
        boomRadius -= 1;
        for(int i = -(boomRadius/2); i <= boomRadius/2; i ++)
        {
            for(int j = -(boomRadius/2); j <= boomRadius/2; j ++)
            {
                Vector2 tmpPos = new Vector2(boomPos.pos.x + i, boomPos.pos.y + j);
                if(!IsPosInMatrix(tmpPos))
                    continue;
                Block tmpBlock = GetBlockWithPos(tmpPos);
                if(tmpBlock != null && tmpBlock != block && !oldList.CheckListContains(tmpPos) && !_eliminateQueue.CheckListContains(tmpPos))
                {
                    if(ignorePosList == null)
                    {
                        eliminateList.Add(tmpPos, 0.25f + boomPos.delay);
                    }
                    else
                    {
                        if(!ignorePosList.Contains(tmpPos))
                        {
                            eliminateList.Add(tmpPos, 0.25f + boomPos.delay);
                        }
                    }
                }
            }
        }

        if(block.specialType == SpecialBlockType.SBT_BOOM_SECOND_3 || block.specialType == SpecialBlockType.SBT_BOOM_SECOND_5)
        {
            return ;
        }

        bool contains = false;
        foreach(SpecialPos v in specialList.list)
        {
            if(v.pos == boomPos.pos)
            {
                v.blockType = block.blockType;
                if(boomType == SpecialBlockType.SBT_BOOM_FIRST_3)
                    v.specialType = SpecialBlockType.SBT_BOOM_SECOND_3;
                else if(boomType == SpecialBlockType.SBT_BOOM_FIRST_5)
                    v.specialType = SpecialBlockType.SBT_BOOM_SECOND_5;
                contains = true;
            }
        }
        if(!contains)
        {
            if(boomType == SpecialBlockType.SBT_BOOM_FIRST_3)
                specialList.Add(boomPos.pos, block.blockType, SpecialBlockType.SBT_BOOM_SECOND_3);
            else if(boomType == SpecialBlockType.SBT_BOOM_FIRST_5)
                specialList.Add(boomPos.pos, block.blockType, SpecialBlockType.SBT_BOOM_SECOND_5);
        }
        
    }

    /// <summary>
    /// Takes the target colour from the other swapped block, or a random colour if none is given.
    /// Only normal blocks of that colour are converted and queued, and each target is handed to the
    /// colour block's SetColorEliminatePosList.
    /// </summary>
    private void GetColorEliminateWithCross(Vector2 pos, Block color)
    {
        Block block = GetBlockWithPos(pos);
        if(block == null)
        {
            return ;
        }

        BlockType type;
        if(color == null)
            type = (BlockType)UnityEngine.Random.Range((int)BlockType.BT_BLOCK_BLUE, (int)BlockType.BT_BLOCK_YELLOW + 1);
        else
            type = color.blockType;

        int index = 0;
        for(int i = 1; i <= _rowMax; i++)
        {
            for(int j = 1; j <= _columnMax; j++)
            {
                Vector2 tmpPos = new Vector2(j, i);
                Block tmpBlock = GetBlockWithPos(tmpPos);
                if(tmpBlock != null && tmpBlock.blockType == type)
                {
                    if(tmpBlock.specialType == SpecialBlockType.SBT_NORMAL)
                    {
                        SpecialBlockType spType = (SpecialBlockType)UnityEngine.Random.Range((int)SpecialBlockType.SBT_CROSS_H, (int)SpecialBlockType.SBT_CROSS_V + 1);
                        tmpBlock.specialType = spType;
                        tmpBlock.SetSpecialBlockEffect(spType);
                        SetData(tmpBlock, tmpBlock.blockID);
                        this._eliminateQueue.Add(tmpBlock.pos, 0.1f * index + 1.5f);
                        block.SetColorEliminatePosList(tmpBlock.pos);
                        index ++;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same scan as the cross version. Each target becomes a first-stage bomb and every one is
    /// queued at a flat 1.5 s.
    /// </summary>
    private void GetColorEliminateWithBoom(Vector2 pos, Block color)
    {
        Block block = GetBlockWithPos(pos);
        if(block == null)
        {
            return ;
        }

        BlockType type;
        if(color == null)
            type = (BlockType)UnityEngine.Random.Range((int)BlockType.BT_BLOCK_BLUE, (int)BlockType.BT_BLOCK_YELLOW + 1);
        else
            type = color.blockType;

        for(int i = 1; i <= _rowMax; i++)
        {
            for(int j = 1; j <= _columnMax; j++)
            {
                Vector2 tmpPos = new Vector2(j, i);
                Block tmpBlock = GetBlockWithPos(tmpPos);
                if(tmpBlock != null && tmpBlock.blockType == type)
                {
                    if(tmpBlock.specialType == SpecialBlockType.SBT_NORMAL)
                    {
                        tmpBlock.specialType = SpecialBlockType.SBT_BOOM_FIRST_3;
                        tmpBlock.SetSpecialBlockEffect(SpecialBlockType.SBT_BOOM_FIRST_3);
                        SetData(tmpBlock, tmpBlock.blockID);
                        this._eliminateQueue.Add(tmpBlock.pos, 1.50f);
                        block.SetColorEliminatePosList(tmpBlock.pos);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Scans column by column and adds every block except the source and ignored cells. The delays
    /// are 0.1 s apart starting at 0.42 s. The returned interval is 0.04 s per block added; for
    /// example, 70 blocks give 2.8.
    /// </summary>
    private float GetEliminateListByAll(Vector2 pos, ref EliminateList eliminateList, List<Vector2> ignoreList)
    {
        float eliminateInterval = 0.0f;
        Block block = GetBlockWithPos(pos);
        if(block == null)
        {
            return eliminateInterval;
        }

        int index = 0;
        for(int i = 1; i <= _columnMax; i++)
        {
            for(int j = 1; j <= _rowMax; j++)
            {
                Vector2 tmpPos = new Vector2(i, j);
                Block tmpBlock = GetBlockWithPos(tmpPos);
                if(tmpBlock != null && !ignoreList.Contains(tmpPos) && tmpPos != pos)
                {
                    eliminateList.Add(tmpPos, 0.1f * index + 0.42f, EliminateType.ET_COLOR);
                    block.SetColorEliminatePosList(tmpPos, 0.1f * index);
                    index ++;
                    if(eliminateInterval < _crossInterval * index)
                        eliminateInterval = _crossInterval * index;
                }

            }
        }
        return eliminateInterval;
    }

    /// <summary>
    /// Adds every block of the chosen colour that is not already listed, queued or ignored. Each
    /// waits 0.4 s plus 0.05 s per earlier target plus the colour block's delay; for example, the
    /// fifth target with no delay waits 0.6 s.
    /// </summary>
    private void GetEliminateListByColor(EliminatePos colorPos, EliminateList oldList, ref EliminateList eliminateList, Block color, List<Vector2> ignorePosList = null)
    {
        Block block = GetBlockWithPos(colorPos.pos);
        if(block == null)
        {
            return ;
        }

        BlockType type;
        if(color == null)
            type = (BlockType)UnityEngine.Random.Range((int)BlockType.BT_BLOCK_BLUE, (int)BlockType.BT_BLOCK_YELLOW + 1);
        else
            type = color.blockType;

        int index = 0;
        
        for(int i = 1; i <= _rowMax; i++)
        {
            for(int j = 1; j <= _columnMax; j++)
            {
                Vector2 tmpPos = new Vector2(j, i);
                Block tmpBlock = GetBlockWithPos(tmpPos);
                if(tmpBlock != null && tmpBlock.blockType == type && !oldList.CheckListContains(tmpPos) && !_eliminateQueue.CheckListContains(tmpPos))
                {
                    if(ignorePosList == null)
                    {
                        eliminateList.Add(tmpPos, 0.4f + _dropInterval * index +colorPos.delay, EliminateType.ET_COLOR);
                        block.SetColorEliminatePosList(tmpPos, colorPos.delay + _dropInterval * index);
                        index ++;
                    }
                    else
                    {
                        if(!ignorePosList.Contains(tmpPos))
                        {
                            eliminateList.Add(tmpPos, 0.4f + _dropInterval * index + colorPos.delay, EliminateType.ET_COLOR);
                            block.SetColorEliminatePosList(tmpPos, colorPos.delay + _dropInterval * index);
                            index ++;
                        }
                    }
                }

            }
        }
    }

    /// <summary>
    /// With isCheck true, each check cell is searched for runs; specials inside a run are detonated
    /// unless already listed, and the run is merged. With isCheck false, each cell is detonated
    /// directly, which is how queued entries are resolved. Special candidates are then resolved in
    /// priority order: colour, then bomb, then cross.
    /// </summary>
    private float GetEliminateList(EliminateList checkPosList, ref EliminateList eliminateList, ref SpecialBlockList specialBlockList, bool isCheck = true)
    {
        SpecialBlockList specialBlockCreatePosList = new SpecialBlockList();
        List<SpecialBlockWithBlocks> boomOrColorOrCrossList = new List<SpecialBlockWithBlocks>();
        float eliminateInterval = 0.0f;
        foreach(EliminatePos v in checkPosList.list)
        {
            Vector2 pos = v.pos;
            EliminateList tmpList = new EliminateList();
            Block block = GetBlockWithPos(pos);
            if(block == null)
            {
                continue;
            }
            if(isCheck && FindEliminateList(pos, ref tmpList, ref specialBlockList, ref boomOrColorOrCrossList))
            {
                foreach(EliminatePos e in tmpList.specialList)
                {
                    Block specialBlock = GetBlockWithPos(e.pos);
                    if(specialBlock == null)
                        continue;
                    if(!eliminateList.CheckListContains(e.pos))
                    {
                        GetSpecialEliminateList(e, ref eliminateList, ref specialBlockList);                            
                    }
                }
                eliminateList.Add(tmpList);
            }
            else if(!isCheck)
            {
                GetSpecialEliminateList(v, ref eliminateList, ref specialBlockList);     
            }
        }

        List<Vector2> ignoreList  = new List<Vector2>();
        List<SpecialBlockWithBlocks> tempColorList = new List<SpecialBlockWithBlocks>();
        List<SpecialBlockWithBlocks> tempBoomList = new List<SpecialBlockWithBlocks>();
        List<SpecialBlockWithBlocks> tempCrossList = new List<SpecialBlockWithBlocks>();
        foreach(SpecialBlockWithBlocks special in boomOrColorOrCrossList)
        {
            if(special.specialPos.specialType == SpecialBlockType.SBT_COLOR)
            {
                tempColorList.Add(special);
            }
            else if(special.specialPos.specialType == SpecialBlockType.SBT_BOOM_FIRST_3)
            {
                tempBoomList.Add(special);
            }
            else if(special.specialPos.specialType == SpecialBlockType.SBT_CROSS_H || special.specialPos.specialType == SpecialBlockType.SBT_CROSS_V)
            {
                tempCrossList.Add(special);
            }
        }

        // A lower-priority candidate whose run shares a cell with an earlier kept candidate is
        // removed, provided it is still pending. Otherwise its cells are claimed. For example, an
        // L-shape found from both swapped cells keeps the bomb and drops an overlapping cross.
        foreach(SpecialBlockWithBlocks special in tempColorList)
        {
            if(special.CheckBlocksContains(ignoreList) && specialBlockList.CheckListContains(special.specialPos.pos))
            {
                specialBlockList.DeletePos(special.specialPos.pos);
            }
            else
            {
                ignoreList.AddRange(special.GetAllPosBlocks());
            }
        }

        foreach(SpecialBlockWithBlocks special in tempBoomList)
        {
            if(special.CheckBlocksContains(ignoreList) && specialBlockList.CheckListContains(special.specialPos.pos))
            {
                specialBlockList.DeletePos(special.specialPos.pos);
            }
            else
            {
                ignoreList.AddRange(special.GetAllPosBlocks());
            }
        }

        foreach(SpecialBlockWithBlocks special in tempCrossList)
        {
            if(special.CheckBlocksContains(ignoreList) && specialBlockList.CheckListContains(special.specialPos.pos))
            {
                specialBlockList.DeletePos(special.specialPos.pos);
            }
            else
            {
                ignoreList.AddRange(special.GetAllPosBlocks());
            }
        }

        return eliminateInterval;
        
    }
    
    /// <summary>
    /// All 72 coordinates, whether or not a block is present.
    /// </summary>
    private List<Vector2> GetAllBlocksPos()
    {
        List<Vector2> result = new List<Vector2>();
        for(int i = 1; i <= _rowMax; i++)
        {
            for(int j = 1; j <= _columnMax; j++)
            {
                result.Add(new Vector2(j, i));
            }
        }
        return result;
    }

    /// <summary>
    /// True only when every cell holds a block and none is animating, so an empty cell also counts
    /// as not settled.
    /// </summary>
    private bool IsAllBlocksStopAction()
    {
        List<Vector2> allBlocksPos = GetAllBlocksPos();
        foreach(Vector2 v in allBlocksPos)
        {
            Block block = GetBlockWithPos(v);
            if(block == null || block.IsDoingAction())
                return false;
        }
        return true;
    }

    /// <summary>
    /// Counts every empty cell below pos in its column, whether or not the holes touch. For
    /// example, holes at y=2 and y=4 give 2 for a block at y=6.
    /// </summary>
    private int GetDropCountWithPos(Vector2 pos)
    {
        int result = 0;
        for(int j = (int)pos.y - 1; j > 0; j--)
        {
            BlockType tmpType = GetTypeInMatrixWithPos(pos.x, j);
            if(tmpType == BlockType.BT_EMPTY)
                result ++;
        }
        return result;
    }

    /// <summary>
    /// Collects runs of the same type on each side of pos, excluding pos itself, and creates at
    /// most one special candidate per cell. 5 or more in a row make a colour block and an L or T of
    /// at least 3+3 makes a bomb. 4 in a row horizontally makes a vertical cross and 4 vertically
    /// makes a horizontal cross.
    /// </summary>
    private bool FindEliminateList(Vector2 pos, ref EliminateList eliminate, ref SpecialBlockList specialList, ref List<SpecialBlockWithBlocks> speList)
    {
        Block block = GetBlockWithPos(pos);
        if(block == null)
        {   
            return false;
        }

        EliminateList eliminateLeft = new EliminateList();
        FindSameTypeByDir(EliminateDirection.ED_LEFT, block.blockType, GetNeighborPos(pos, EliminateDirection.ED_LEFT), ref eliminateLeft);
        EliminateList eliminateRight = new EliminateList();
        FindSameTypeByDir(EliminateDirection.ED_RIGHT, block.blockType, GetNeighborPos(pos, EliminateDirection.ED_RIGHT), ref eliminateRight);
        EliminateList eliminateUp = new EliminateList();
        FindSameTypeByDir(EliminateDirection.ED_UP, block.blockType, GetNeighborPos(pos, EliminateDirection.ED_UP), ref eliminateUp);
        EliminateList eliminateDown = new EliminateList();
        FindSameTypeByDir(EliminateDirection.ED_DOWN, block.blockType, GetNeighborPos(pos, EliminateDirection.ED_DOWN), ref eliminateDown);
        
        if(!specialList.CheckListContains(pos) && eliminateLeft.Count() + eliminateRight.Count() > 3)  // 彩虹方块生成
        {
            specialList.Add(pos, BlockType.BT_BLOCK_COLOR, SpecialBlockType.SBT_COLOR);
            List<Vector2> tmpList = new List<Vector2>();
            tmpList.AddRange(eliminateLeft.GetAllPosByList());
            tmpList.AddRange(eliminateRight.GetAllPosByList());
            SpecialBlockWithBlocks tmp = new SpecialBlockWithBlocks(pos, BlockType.BT_BLOCK_COLOR, SpecialBlockType.SBT_COLOR, tmpList);
            speList.Add(tmp);
        }
        else if(!specialList.CheckListContains(pos) && eliminateUp.Count() + eliminateDown.Count() > 3)  // 彩虹方块生成
        {
            specialList.Add(pos, BlockType.BT_BLOCK_COLOR, SpecialBlockType.SBT_COLOR);
            List<Vector2> tmpList = new List<Vector2>();
            tmpList.AddRange(eliminateUp.GetAllPosByList());
            tmpList.AddRange(eliminateDown.GetAllPosByList());
            SpecialBlockWithBlocks tmp = new SpecialBlockWithBlocks(pos, BlockType.BT_BLOCK_COLOR, SpecialBlockType.SBT_COLOR, tmpList);
            speList.Add(tmp);
        }
        else if(!specialList.CheckListContains(pos) && (eliminateLeft.Count() + eliminateRight.Count() > 1) && (eliminateUp.Count() + eliminateDown.Count() > 1))  // 炸弹生成
        {
            specialList.Add(pos, block.blockType, SpecialBlockType.SBT_BOOM_FIRST_3);
            List<Vector2> tmpList = new List<Vector2>();
            tmpList.AddRange(eliminateLeft.GetAllPosByList());
            tmpList.AddRange(eliminateRight.GetAllPosByList());
            tmpList.AddRange(eliminateUp.GetAllPosByList());
            tmpList.AddRange(eliminateDown.GetAllPosByList());
            SpecialBlockWithBlocks tmp = new SpecialBlockWithBlocks(pos, block.blockType, SpecialBlockType.SBT_BOOM_FIRST_3, tmpList);
            speList.Add(tmp);
        }
        else if(!specialList.CheckListContains(pos) && (eliminateLeft.Count() + eliminateRight.Count() > 2))  // 纵向生成
        {
            specialList.Add(pos, block.blockType, SpecialBlockType.SBT_CROSS_V);
            List<Vector2> tmpList = new List<Vector2>();
            tmpList.AddRange(eliminateLeft.GetAllPosByList());
            tmpList.AddRange(eliminateRight.GetAllPosByList());
            SpecialBlockWithBlocks tmp = new SpecialBlockWithBlocks(pos, block.blockType, SpecialBlockType.SBT_CROSS_V, tmpList);
            speList.Add(tmp);
        }
        else if(!specialList.CheckListContains(pos) && (eliminateUp.Count() + eliminateDown.Count() > 2))  // 横向生成
        {
            specialList.Add(pos, block.blockType, SpecialBlockType.SBT_CROSS_H);
            List<Vector2> tmpList = new List<Vector2>();
            tmpList.AddRange(eliminateUp.GetAllPosByList());
            tmpList.AddRange(eliminateDown.GetAllPosByList());
            SpecialBlockWithBlocks tmp = new SpecialBlockWithBlocks(pos, block.blockType, SpecialBlockType.SBT_CROSS_H, tmpList);
            speList.Add(tmp);
        }


        // Only axes with at least two matching neighbours, that is runs of 3 or more, are merged.
        // For example, red at (3,5) with red at (1,5), (2,5) and (4,5) gives 3 neighbours, a
        // vertical cross and 4 cells cleared.
        if(eliminateLeft.Count() + eliminateRight.Count() > 1)
        {
            eliminate.Add(eliminateLeft);
            eliminate.Add(eliminateRight);
        }
        if(eliminateUp.Count() + eliminateDown.Count() > 1)
        {
            eliminate.Add(eliminateUp);
            eliminate.Add(eliminateDown);
        }

        if(eliminate.Count() > 1)
        {
            eliminate.Add(pos);
            return true;
        }
        else
            return false;
    }

    /// <summary>
    /// Walks one direction while the type matches. It stops at a missing block, an off-board cell
    /// (which reads as invalid), a colour block or a second-stage bomb. A second-stage bomb is kept
    /// out of runs so it can sit in its cell until it goes off.
    /// </summary>
    private void FindSameTypeByDir(EliminateDirection dir, BlockType type, Vector2 pos, ref EliminateList list)
    {
        // 方块重复
        if(list.CheckListContains(pos))
        {
            return ;
        }

        Block block = GetBlockWithPos(pos);
        if(block == null)
        {   
            return;
        }
        if(type == GetTypeInMatrixWithPos(pos) && type != BlockType.BT_BLOCK_COLOR  && block.specialType != SpecialBlockType.SBT_BOOM_SECOND_3 && block.specialType != SpecialBlockType.SBT_BOOM_SECOND_5)
        {
            list.Add(pos);
            FindSameTypeByDir(dir, type, GetNeighborPos(pos, dir), ref list);
        }
    }

    /// <summary>
    /// id 0 marks the block's current cell empty and nulls its sheet entry, but leaves blockID
    /// unchanged. Any other id is assigned first, and only then are the type and sheet entry
    /// written at block.pos. The old cell is not cleared, so callers that move blocks clear it
    /// first or overwrite it.
    /// </summary>
    public void SetData(Block block, int id)
    {
        if(block == null)
        {
            Debug.LogError("SetData block is null");
            return ;
        }
        if(id == 0)
        {
            SetBlockTypeMatrix(block.pos, BlockType.BT_EMPTY);
            SetBlockSheet(block.blockID, null);
        }
        else
        {
            block.blockID = id;
            SetBlockTypeMatrix(block.pos, block.blockType);
            SetBlockSheet(block.blockID, block);
        }
    }

    /// <summary>
    /// An unknown direction gives (0,0), which is off the board, so any lookup on it returns null
    /// or invalid.
    /// </summary>
    public Vector2 GetNeighborPos(Vector2 pos, string dir)
    {
        Vector2 neighborPos = Vector2.zero;
        switch (dir)
        {
            case "left":
                neighborPos = new Vector2(pos.x - 1, pos.y);
                break;
            case "right":
                neighborPos = new Vector2(pos.x + 1, pos.y);
                break;
            case "above":
                neighborPos = new Vector2(pos.x, pos.y + 1);
                break;
            case "below":
                neighborPos = new Vector2(pos.x, pos.y - 1);
                break;
            default:
                break;
        }
        return neighborPos;
    }

    public Vector2 GetNeighborPos(Vector2 pos, EliminateDirection dir)
    {
        Vector2 neighborPos = Vector2.zero;
        switch (dir)
        {
            case EliminateDirection.ED_LEFT:
                neighborPos = new Vector2(pos.x - 1, pos.y);
                break;
            case EliminateDirection.ED_RIGHT:
                neighborPos = new Vector2(pos.x + 1, pos.y);
                break;
            case EliminateDirection.ED_UP:
                neighborPos = new Vector2(pos.x, pos.y + 1);
                break;
            case EliminateDirection.ED_DOWN:
                neighborPos = new Vector2(pos.x, pos.y - 1);
                break;
            default:
                break;
        }
        return neighborPos;
    }

    public Block GetBlockWithPos(float x, float y)
    {
        return GetBlockWithPos((int)x, (int)y);
    }

    public Block GetBlockWithPos(Vector2 pos)
    {
        return GetBlockWithPos((int)pos.x, (int)pos.y);
    }

    public Block GetBlockWithPos(int x, int y)
    {
        int id = CalculateBlockID(x, y);
        if(!_blocksSheet.ContainsKey(id))
        {
            return null;
        }
        return _blocksSheet[id];
    }

    private BlockType GetTypeInMatrixWithPos(float x, float y) 
    {
        return GetTypeInMatrixWithPos((int)x, (int)y);
    }

    private BlockType GetTypeInMatrixWithPos(Vector2 pos) 
    {
        return GetTypeInMatrixWithPos((int)pos.x, (int)pos.y);
    }

    /// <summary>
    /// Off-board reads return BT_BLOCK_INVALID instead of throwing, which is what lets the
    /// neighbour tests run near the edges without bounds checks.
    /// </summary>
    private BlockType GetTypeInMatrixWithPos(int x, int y) 
    {
        if(!IsPosInMatrix(x, y))
            return BlockType.BT_BLOCK_INVALID;
        return this._blockTypeMatrix[y - 1, x - 1 ];
    }

    public bool IsPosInMatrix(Vector2 pos) 
    {
        return IsPosInMatrix((int)pos.x, (int)pos.y);
    }

    public bool IsPosInMatrix(int x, int y) 
    {
        if(y < 1 || y > _rowMax || x < 1 || x > _columnMax)
            return false;
        return true;
    }
    
    public int CalculateBlockID(Vector2 pos)
    {
        return CalculateBlockID((int)pos.x, (int)pos.y);
    }

    public int CalculateBlockID(float x, float y)
    {
        return CalculateBlockID((int)x, (int)y);
    }

    /// <summary>
    /// For example, (3,7) gives 37. Valid ids run from 11 to 89, because y never exceeds 9 on the
    /// board.
    /// </summary>
    public int CalculateBlockID(int x, int y)
    {
        return x * 10 + y;
    }

    public Vector3 CalculatePositonWithPos(Vector2 pos)
    {
        return new Vector3((int)pos.x * _blockWidth, (int)pos.y * _blockWidth, 0); 
    }

    /// <summary>
    /// Stores the entry even when it logs an error; the error fires for ids below 11, which lie
    /// outside the board.
    /// </summary>
    public void SetBlockSheet(int id, Block block)
    {
        _blocksSheet[id] = block;
        if(id < 11) {
            Debug.LogError("blocks sheet set error: ID is" + id);
        }
    }
    
    /// <summary>
    /// No bounds check: an off-board position throws IndexOutOfRangeException.
    /// </summary>
    public void SetBlockTypeMatrix(Vector2 pos, BlockType blockType)
    {
        int x = (int)pos.x - 1;
        int y = (int)pos.y - 1;
        _blockTypeMatrix[y, x] = blockType;
    }

    /// <summary>
    /// Logs the top row first so the text reads like the board, with each cell shown as type plus
    /// special value. Two-digit values get less padding so the columns line up.
    /// </summary>
    public void PrintBlockTypeMatrix(string matrixInfo = "")
    {
        matrixInfo += "\n";
        for(int i = _rowMax - 1; i >= 0; i--)
        {
            for(int j = 0; j < _columnMax; j++) {
                BlockType type = _blockTypeMatrix[i, j];
                SpecialBlockType spType = SpecialBlockType.SBT_NORMAL;
                Block block = GetBlockWithPos(j + 1, i + 1);
                if(block != null)
                {
                    spType = block.specialType;
                }
                if((int)type > 10)
                {
                    matrixInfo += ((int)type + (int)spType) + "   ";
                }
                else
                {
                    matrixInfo += ((int)type + (int)spType) + "     ";
                }
            }
            matrixInfo += "\n";
        }
        Debug.Log(matrixInfo);
    }

    /// <summary>
    /// Waves 0–1 give 1.0, 2–3 give 1.5, 4–5 give 2.0, and 6 or more give 3.0. Any value not
    /// listed, including a negative one, also falls to 3.0.
    /// </summary>
    private float GetComboRatio(int combo)
    {
        float combo_value = 1.0f;
        switch(combo) {
            case 0:
               combo_value = 1.0f;
               break;
            case 1:
                combo_value = 1.0f;
                break;
            case 2:
                combo_value = 1.5f;
                break;
            case 3:
                combo_value = 1.5f;
                break;
            case 4:
                combo_value = 2.0f;
                break;
            case 5:
                combo_value = 2.0f;
                break;
            case 6:
                combo_value = 3.0f;
                break;
            default:
                combo_value = 3.0f;
                break;
        }
        return combo_value;
    }

    private void Awake()
    {
        _instance = this;
        // The parent object must carry the Camera used for raycasts, block facing and coordinate
        // conversion.
        this._myCamera = this.transform.parent.GetComponent<Camera>();
    }

    /// <summary>
    /// InitialData must run before the box lookups below, because it fills _boxConfig. The lookup
    /// by key Count throws KeyNotFoundException if the config is empty or its ids do not run
    /// 1..Count.
    /// </summary>
    private void Start()
    {
        this._ui = GameObject.FindGameObjectWithTag("tripGameObj").GetComponent<TripleGameUI>();
        this._uiEffectLayer = _ui.transform.FindChild("Effect");
        this._effectLayerTop = GameObject.FindGameObjectWithTag("UICamera").transform;
        _tripleGame = GameObject.FindGameObjectWithTag("tripGame");
        _tripleGameUI = GameObject.FindGameObjectWithTag("tripGameObj");
        _tripleGameUIScript = _tripleGameUI.GetComponent<TripleGameUI>();

        _ui.AdjustUI();
        InitialData();
        _specialBoxId = _boxConfig.Count;
        _scoreMax = _boxConfig[_boxConfig.Count];
        refreshNextBoxScore();
        _plotIntance = Plot.Instance;
        _plotIntance.Init();
    }

    /// <summary>
    /// Takes the value of the first entry in the dictionary's enumeration order and stops.
    /// </summary>
    public void refreshNextBoxScore()
    {
        foreach(KeyValuePair<int, int> kv in _boxConfig) {
            nextBoxScore = kv.Value;
            break;
        }
    }

    private void Update()
    {
        // ShowGame is deferred to Update, so HideGame can be called from a tween callback and the
        // board comes back on a later frame.
        if(_waitForGame) {
            _waitForGame = false;
            ShowGame();
        }
        InputFrame();

    }

    private void InitialData()
    {
        if(this._newbieGuide == null)
        {
            _newbieGuide = new NewbieGuide();
        }

        // The Lua callbacks are registered before either request is sent, so the responses are
        // routed here. A saved board shorter than 72 entries starts a new board; otherwise it is
        // restored. Both paths wait for ResponseGameProp to call StartGame.
        _luaMgr = AppFacade.Instance.GetManager<LuaManager>("LuaManager");
        _newbieGuide.Init();
        LoadConfig();
        CallLuaUtil.GetInstance().ResponseGameProp = (LuaTable arg) => { ResponseGameProp(arg);  };
        CallLuaUtil.GetInstance().ResponseOpenBox = (LuaTable arg) => { ResponseOpenBox(arg);  };
        CallLuaUtil.GetInstance().ForbidTripleGame = (LuaTable arg) => { SetForbidTripleGame(arg);  };
        CallLuaUtil.GetInstance().TripleGameShake = (LuaTable arg) => { this.Shake();  };

        object[] obj = _luaMgr.CallFunction("require", new object[]{"wrap.registry"}) ;
        LuaTable registry = obj[0] as LuaTable;
        _playerInfo = registry["player"] as LuaTable;
        this._totalScore = Convert.ToInt32(this._playerInfo["game_score"]);
        LuaTable gameBoard = _playerInfo["game_board"] as LuaTable;
        if(gameBoard.Length < 72)
        {
            _resetPropsInQueueType = 0;
            CallLuaUtil.GetInstance().RequestGameProp();
        }
        else
        {
            _recoverBoard.Clear();
            for(int i = 1; i <= gameBoard.Length; i++)
            {
                int blockInfo = Convert.ToInt32(gameBoard[i]);
                _recoverBoard.Add(blockInfo);
            }
            _resetPropsInQueueType = 1;
            CallLuaUtil.GetInstance().RequestGameProp();
        }
    }

    private void LoadConfig()
    {
        // Copies every box's id and score into _boxConfig. A repeated id throws ArgumentException
        // from Dictionary.Add.
        object[] obj = _luaMgr.CallFunction("require", new object[]{"triple.init"}) ;
        LuaTable triple = obj[0] as LuaTable;
        LuaFunction getBoxConfig = triple["GetBoxConfig"] as LuaFunction;
        LuaTable boxConfig = getBoxConfig.Call()[0] as LuaTable;
        for(int i = 1; i <= boxConfig.Length; i++)
        {
            LuaTable box = boxConfig[i] as LuaTable;
            _boxConfig.Add(Convert.ToInt32(box["id"]), Convert.ToInt32(box["score"]));
        }

        _newbieGuide.LoadConfig();
    }

    /// <summary>
    /// Sends the whole board, encoded as type*10000 + special*100 + health, with the step's score
    /// and gold. Every cell must hold a block. When the move consumed power, one stamina is
    /// deducted in Lua and _curPower is re-read. The gold credit runs on every call.
    /// </summary>
    private void RequestGameStep()
    {
        List<int> blockList = new List<int>();
        for(int r = 1; r <= _rowMax; r ++)
        {
            for(int c = 1; c <= _columnMax; c ++)
            {
                int blockInfo = (int)GetTypeInMatrixWithPos(c, r) *10000 + GetBlockWithPos(c, r).Health + (int)GetBlockWithPos(c, r).specialType * 100;
                blockList.Add(blockInfo);
            }
        }
        CallLuaUtil.GetInstance().RequestGameStep(blockList, _scorePerStep, _goldPerStep, _reducePower);
        object[] stambarObj = _luaMgr.CallFunction("require", new object[]{"ui.playerInfoUi"}) ;
        LuaTable stambar = stambarObj[0] as LuaTable;
        LuaFunction stambarFunc = stambar["addStamina"] as LuaFunction;
        if(_reducePower)
        {
            stambarFunc.Call(-1);
            _curPower = Convert.ToInt32(_playerInfo["stamina"]);
        }

        LuaFunction moneyFunc = stambar["addGold"] as LuaFunction;
        moneyFunc.Call(_goldPerStep);
        _ui.RefreshPower();
        _ui.RefreshGold();

        int stamina = Convert.ToInt32(_playerInfo["stamina"]);
        object[] debugObj = _luaMgr.CallFunction("require", new object[]{"core.log"});
        LuaTable debug = debugObj[0] as LuaTable;
        LuaFunction debugFunc = debug["debug"] as LuaFunction;
        debugFunc.Call("request gamestep over  current stamina: " + stamina);
        _reducePower = false;
    }

    /// <summary>
    /// Checks only the first threshold in enumeration order that the total reaches, deducts it and
    /// breaks. If fewer than 10 boxes are queued, it spawns a box that flies to its slot after a
    /// count/2 s wait; for example, the third box waits 1.5 s and lands at x 1.535. A recheck 2 s
    /// later lets a large total earn boxes one at a time.
    /// </summary>
    private void CheckBox() 
    {
        foreach(KeyValuePair<int, int> box in _boxConfig)
        {
            Debug.Log("_totalScore = " + _totalScore);
            Debug.Log("box.Value = " + box.Value);
            if(_totalScore >= box.Value)
            {
                _totalScore -= box.Value;
                refreshNextBoxScore();
                if(_boxQueue.Count < 10) {
                    AddBoxQueue(_boxQueue.Count + 1);
                    _plotIntance.destroyPrey();
                    // Touch is turned off only when no box is currently centred; the box flow
                    // turns it back on.
                    if(null == currentBox) {
                        _enableToTouchScreen = false;
                    }
                    Sequence hideTheOldPrey = DOTween.Sequence();
                    hideTheOldPrey.SetDelay(2.0f).OnComplete(()=>{
                        _plotIntance.createPrey();
                        CheckBox();
                    });
    
                    GameObject blockBoard = GameObject.Find("HomeSpace/TripleGame(Clone)/BlockBoard");
                    GameObject boxGameObject = Instantiate(Resources.Load("prefabs/triple_game/xiang-b")) as GameObject; 
                    boxGameObject.transform.GetComponent<Animation>().Play("stand");
                    boxGameObject.transform.SetParent(blockBoard.transform);
                    boxGameObject.transform.localPosition = new Vector3(0.996f, 2.327f, -0.342f);
                    boxGameObject.transform.localScale = new Vector3(0f, 1.0f, 1.0f);
                    boxGameObject.transform.rotation = new Quaternion(0.3f, 0.0f, 0.0f, 0.90f);
                    boxGameObject.transform.name = _boxNameFMT + _boxQueue.Count.ToString();

                    _boxes.Add(_boxIndex, boxGameObject);

                    float[] toPos = new float[]{  1.324f, 0.691f, 1.535f, 0.501f, 1.756f, 0.311f, 0.311f, 0.311f, 0.311f, 0.311f};
                    Sequence moveSequence = DOTween.Sequence();
                    moveSequence.AppendInterval(_boxQueue.Count / 2.0f);
                    moveSequence.Append(boxGameObject.transform.DOScaleX(1, 0));
                    moveSequence.Append(boxGameObject.transform.DOLocalJump(new Vector3(toPos[_boxQueue.Count - 1], 2.327f, -0.342f), 0.3f, 1, 0.5f));
                    moveSequence.Append(boxGameObject.transform.DOLocalJump(new Vector3(toPos[_boxQueue.Count - 1], 2.327f, -0.342f), 0.01f, 1, _swapTime));
                    _boxIndex ++;
                }
                break;
            }
        }
    }

    /// <summary>
    /// Opens queued boxes strictly in order. Each call advances _openBoxIndex by one, and nothing
    /// happens once it has passed the queue length.
    /// </summary>
    private void checkExistBoxToOpen()
    {
        if(_boxQueue.Count > 0 && _openBoxIndex <= _boxQueue.Count)
        {
            TTSoundManager.PlaySoundEffect("audios/bigChest");
            OpenBoxAnimation(_openBoxIndex ++);
        }
    }

    /// <summary>
    /// Asks Lua to open a box. The reward arrives later through ResponseOpenBox and then GetAward.
    /// The selection is cleared here, and an open-box guide step advances.
    /// </summary>
    public void OpenBox(int boxID)
    {
        if(_boxQueue.Count == 0 || !_boxQueue.Contains(boxID))
            return ;
        CallLuaUtil.GetInstance().RequestOpenBox(1);
        _selectedBoxID = 0;
        if(_newbieGuide.CheckGuideStatus() && _newbieGuide.CheckGuideType(NewbieType.NT_OPENBOX))
        {
            _newbieGuide.NextStep();
        }
    }

    private void AddScore(int score) {
        this._totalScore += score;
    }

    private void AddBoxQueue(int boxIndex)
    {
        _boxQueue.Add(boxIndex);
    }

    /// <summary>
    /// Plays the reward for an event id. Branches 1001 and 1002 leave for another Lua scene and
    /// then hide the board, which queues ShowGame. Branches 1003, 1004 and 1005 stay on the board;
    /// each unlocks input and calls CheckBox and checkExistBoxToOpen so remaining boxes keep
    /// opening.
    /// </summary>
    public void GetAward(int eventID, int value) 
    {
        if(eventID == 1001)
        {
            TTSoundManager.PlaySoundEffect("audios/GainAttack");
            GameObject effectGo = Instantiate(Resources.Load("prefabs/effects/attack")) as GameObject;
            effectGo.transform.parent = _effectLayer;
            effectGo.transform.localEulerAngles = new Vector3(0, 0, 0);
            effectGo.transform.localPosition = new Vector3(0, 0, 0.5f);
            effectGo.transform.localScale = new Vector3(1, 1, 1);
            effectGo.transform.GetComponent<Animation>().Play("born");
            effectGo.transform.GetComponent<Animation>().PlayQueued("dead");
            this._tripleGameUIScript.playEventTipsAnimation(0, 0);
            Sequence effectSequence = DOTween.Sequence();
            effectSequence.AppendInterval(1.0f);
            // After 1 s, Lua switches scene. After 1.5 s more, the backdrop fades, the game is
            // hidden and the effect is destroyed.
            effectSequence.AppendCallback(()=>{

                object[] cldObj = _luaMgr.CallFunction("require", new object[]{"ui.cloud"}) ;
                LuaTable cld = cldObj[0] as LuaTable;
                LuaFunction cldFunc= cld["SwitchTo"] as LuaFunction;
                cldFunc.Call("attackscene");
                Sequence cloudSequence = DOTween.Sequence();
                cloudSequence.AppendInterval(1.5f);
                cloudSequence.AppendCallback(()=>{
                    blackBg.GetComponent<MeshRenderer>().material.DOFade(0, 0.4f);
                    this.HideGame();
                    TTSoundManager.PlaySoundEffect("audios/ToAttack_2");
                    Destroy(effectGo);
                });
            });
        }
        else if(eventID == 1002)
        {
            TTSoundManager.PlaySoundEffect("audios/GainSteal");
            this._tripleGameUIScript.playEventTipsAnimation(2, 0);
            Sequence sequenceToSteal = DOTween.Sequence();
            // Calls Lua's GoSteal after 1 s and hides the board 3 s after that.
            sequenceToSteal.SetDelay(1).OnComplete(()=>{
                object[] sceneObj = _luaMgr.CallFunction("require", new object[]{"ui.sceneManager"}) ;
                LuaTable scene = sceneObj[0] as LuaTable;
                LuaFunction goStealFunc = scene["GoSteal"] as LuaFunction;
                goStealFunc.Call();
                Sequence hideSequence = DOTween.Sequence();
                hideSequence.SetDelay(3).OnComplete(()=>{
                    blackBg.GetComponent<MeshRenderer>().material.DOFade(0, 0.4f);
                    this.HideGame();
                });
            });
        }
        else if(eventID == 1005)
        {
            TTSoundManager.PlaySoundEffect("audios/PlentyCoins");
            GameObject effectGo = Instantiate(Resources.Load("prefabs/effects/gold")) as GameObject;
            effectGo.transform.parent = _effectLayer;
            effectGo.transform.localEulerAngles = new Vector3(0, 0, 0);
            effectGo.transform.localPosition = new Vector3(0, 0, 0.5f);
            effectGo.transform.localScale = new Vector3(1, 1, 1);
            this._tripleGameUIScript.playEventTipsAnimation(4, value);

            // After 2.3 s, value is credited through Lua's addGold and the gold display refreshes
            // before input is unlocked.
            Sequence effectSequence = DOTween.Sequence();
            effectSequence.AppendInterval(2.3f);
            effectSequence.AppendCallback(()=>{
                Destroy(effectGo);
                blackBg.GetComponent<MeshRenderer>().material.DOFade(0, 0.4f);
                object[] playerInfoUiObj = _luaMgr.CallFunction("require", new object[]{"ui.playerInfoUi"}) ;
                LuaTable playerInfoUi = playerInfoUiObj[0] as LuaTable;
                LuaFunction addGoldFunc = playerInfoUi["addGold"] as LuaFunction;
                addGoldFunc.Call(value, false);
                _ui.RefreshGold();
                _forbiddenInput = false;
                CheckBox();
                checkExistBoxToOpen();
            });
        }
        else if(eventID == 1003)
        {
            TTSoundManager.PlaySoundEffect("audios/GainShield");
            GameObject effectGo = Instantiate(Resources.Load("prefabs/defence/dun1")) as GameObject;
            effectGo.transform.parent = _effectLayer;
            effectGo.transform.localEulerAngles = new Vector3(0, 0, 0);
            effectGo.transform.localPosition = new Vector3(0, 0, 0.5f);
            effectGo.transform.localScale = new Vector3(1, 1, 1);
            effectGo.transform.GetComponent<Animation>().Play("born");
            this._tripleGameUIScript.playEventTipsAnimation(1, 0);
            int shieldAdd = Convert.ToInt32(value);
            int shieldCurrent = Convert.ToInt32(_playerInfo["shield"]);
            // With 3 or more shields, the effect flies to the third slot and breaks without adding
            // anything. Otherwise it flies to the next free slot and addShields adds value.
            if(shieldCurrent >= 3)
            {
                effectGo.transform.GetComponent<Animation>().PlayQueued("dead");
                string toName = "Canvas/TripleUI/TripleUI(Clone)/TopLeft/Shield/Shield_3";
                Vector3 enterSecondPos = GameObject.Find(toName).transform.position;
                enterSecondPos = UIPointToTripleGamePointTop(enterSecondPos);
                enterSecondPos = new Vector3(enterSecondPos.x, enterSecondPos.y - 0.15f, enterSecondPos.z);
                Sequence addShield = DOTween.Sequence();
                addShield.AppendInterval(1.5f);
                addShield.Append(effectGo.transform.DOMove(enterSecondPos, 0.6f));
                addShield.AppendCallback(()=>{
                    effectGo.transform.GetComponent<Animation>().PlayQueued("broken");
                    Sequence brokenSequence = DOTween.Sequence();
                    brokenSequence.AppendInterval(2.0f);
                    brokenSequence.AppendCallback(()=>{
                        blackBg.GetComponent<MeshRenderer>().material.DOFade(0, 0.4f);
                        CheckBox();
                        checkExistBoxToOpen();
                        Destroy(effectGo);
                        _forbiddenInput = false;
                    });
                });
            }
            else
            {
                effectGo.transform.GetComponent<Animation>().PlayQueued("dead");
                if(shieldCurrent > 2)
                    shieldCurrent = 2;
                string toName = "Canvas/TripleUI/TripleUI(Clone)/TopLeft/Shield/Shield_" + (shieldCurrent + 1);
                Vector3 enterDarkPos = GameObject.Find(toName).transform.position;
                enterDarkPos = UIPointToTripleGamePointTop(enterDarkPos);
                Sequence addShield = DOTween.Sequence();
                addShield.AppendInterval(1.5f);
                addShield.Append(effectGo.transform.DOMove(enterDarkPos, 0.6f));
                addShield.AppendCallback(()=>{
                    object[] playerInfoUiObj = _luaMgr.CallFunction("require", new object[]{"ui.playerInfoUi"}) ;
                    LuaTable playerInfoUi = playerInfoUiObj[0] as LuaTable;
                    LuaFunction addShieldsFunc = playerInfoUi["addShields"] as LuaFunction;
                    addShieldsFunc.Call(shieldAdd);
                    _ui.RefreshShield();
                    Destroy(effectGo);
                    _forbiddenInput = false;
                    blackBg.GetComponent<MeshRenderer>().material.DOFade(0, 0.4f);
                    CheckBox();
                    checkExistBoxToOpen();
                });
            }
        }
        else if(eventID == 1004)
        {
            TTSoundManager.PlaySoundEffect("audios/GainStamina");
            GameObject effectGo = Instantiate(Resources.Load("prefabs/effects/tili")) as GameObject;
            effectGo.transform.parent = _effectLayer;
            effectGo.transform.localEulerAngles = new Vector3(0, 0, 0);
            effectGo.transform.localPosition = new Vector3(0, 0, 0.5f);
            effectGo.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);

            effectGo.transform.GetComponent<Animation>().Play("born");
            this._tripleGameUIScript.playEventTipsAnimation(3, 0);
            // Three independent timers follow the 0.6 s flight: at 1.3 s stamina is added in Lua
            // and to _curPower, at 3.8 s the effect is destroyed, and at 4.0 s input is unlocked
            // and boxes continue.
            Sequence delayIntevalSecuence = DOTween.Sequence();
            delayIntevalSecuence.AppendInterval(1.5f);
            Vector3 staminaBarPos = new Vector3(-0.560f, -0.511f, 0.766f);
            delayIntevalSecuence.Append(effectGo.transform.DOLocalMove(staminaBarPos, 0.6f));

            delayIntevalSecuence.AppendCallback(()=>{
                effectGo.transform.GetComponent<Animation>().PlayQueued("dump");
                effectGo.transform.GetComponent<Animation>().PlayQueued("dead");
                Sequence lastSequence1 = DOTween.Sequence();
                lastSequence1.AppendInterval(3.8f);
                lastSequence1.AppendCallback(()=>{
                    Destroy(effectGo);
                });
                Sequence lastSequence2 = DOTween.Sequence();
                lastSequence2.AppendInterval(1.3f);
                lastSequence2.AppendCallback(()=>{
                    int staminAdd = Convert.ToInt32(value);
                    object[] playerInfoUiObj = _luaMgr.CallFunction("require", new object[]{"ui.playerInfoUi"}) ;
                    LuaTable playerInfoUi = playerInfoUiObj[0] as LuaTable;
                    LuaFunction addStaminaFunc = playerInfoUi["addStamina"] as LuaFunction;
                    addStaminaFunc.Call(staminAdd);
                    _curPower += staminAdd;
                    _ui.RefreshPower();
                    blackBg.GetComponent<MeshRenderer>().material.DOFade(0, 0.4f);
                });
                Sequence lastSequence3 = DOTween.Sequence();
                lastSequence3.AppendInterval(4.0f);
                lastSequence3.AppendCallback(()=>{
                    _forbiddenInput = false;
                    CheckBox();
                    checkExistBoxToOpen();
                });
            });
        }
    }

    /// <summary>
    /// Requests props with mode 0, so the response builds a fresh board.
    /// </summary>
    private void ResetBoard()
    {
        _resetPropsInQueueType = 0;
        CallLuaUtil.GetInstance().RequestGameProp();
    }

    public void ResetScore()
    {
        _boxQueue.Clear();
        _totalScore = 0;
    }

    /// <summary>
    /// Sets the input lock from the message's isForbid field. The Lua manager is fetched if it has
    /// not been set yet, because it is needed for the log call.
    /// </summary>
    private void SetForbidTripleGame(LuaTable msg)
    {
        if(this._luaMgr == null)
        {
            _luaMgr = AppFacade.Instance.GetManager<LuaManager>("LuaManager");
        }
        object[] debugObj = _luaMgr.CallFunction("require", new object[]{"core.log"});
        LuaTable debug = debugObj[0] as LuaTable;
        LuaFunction debugFunc = debug["debug"] as LuaFunction;
        debugFunc.Call("ReturnButton is have red point = " + Convert.ToBoolean(msg["value"]));
        this._forbiddenInput = Convert.ToBoolean(msg["isForbid"]);
    }

    private void ResponseOpenBox(LuaTable msg)
    {
        int eventId = Convert.ToInt32(msg["event"]);
        int value = Convert.ToInt32(msg["value"]);
        GetAward(eventId, value);
    }

    /// <summary>
    /// A null props table starts the game with an empty prop map. An empty table logs an error and
    /// does not start. Otherwise the props are stored, the highest index is tracked, and the game
    /// starts in the mode chosen earlier.
    /// </summary>
    private void ResponseGameProp(LuaTable msg)
    {
        LuaTable props = msg["props"] as LuaTable;
        if(props == null)
        {
            if(this._resetPropsInQueueType == 0)
                StartGame(true);
            else if(this._resetPropsInQueueType == 1)
                StartGame(false);
            this._propsInQueue.Clear();
            return ;            
        }
        if(props.Length == 0)
        {
            Debug.LogError("ResponseGameProp Error: msg null");
            return ;
        }
        this._propsInQueue.Clear();
        for(int i = 1; i <= props.Length; i++)
        {
            LuaTable prop = props[i] as LuaTable;
            int propIndex = Convert.ToInt32(prop["index"]);
            int propid = Convert.ToInt32(prop["prop"]);
            this._propsInQueue.Add(propIndex, propid);
            if(propIndex > _maxIndexInQueue)
                _maxIndexInQueue = propIndex;
        }
        _curBlockIndex = 0;
        if(this._resetPropsInQueueType == 0)
            StartGame(true);
        else if(this._resetPropsInQueueType == 1)
            StartGame(false);
    }

    /// <summary>
    /// Killing this transform's tweens also stops the hint loop started by MoveTips.
    /// </summary>
    public void HideGame()
    {
        _tripleGame.SetActive(false);
        _tripleGameUI.SetActive(false);
        _waitForGame = true;
        this.transform.DOKill();
    }

    /// <summary>
    /// Locks input for the reveal, shows the UI, checks boxes and opens the next one if no box is
    /// centred. Input is unlocked once the blocks have finished appearing.
    /// </summary>
    private void ShowGame()
    {
        _forbiddenInput = true;
        if(_newbieGuide.CheckGuide())
        {
            _newbieGuide.StartGuide();
        }
        InitialDataRestart();
        float delayTimeShow = ShowGameEffect();
        _tripleGameUI.SetActive(true);
        CheckBox();
        if(null == currentBox) {
            checkExistBoxToOpen();
        }
        Sequence s = DOTween.Sequence();
        s.SetDelay(delayTimeShow).OnComplete(()=>{
            _forbiddenInput = false;
            _ui.RefreshCashKing();
            if(_newbieGuide.CheckGuideStatus())
            {
                _newbieGuide.PlayGuide();
            }
        });
    }

    /// <summary>
    /// Hides every block, then reveals it after 0.10 s per column plus 0.05 s per row from the top.
    /// The last cell processed, (8,1), waits 0.7 + 0.4 = 1.1 s, so the method returns 1.6. Every
    /// cell must hold a block. block is declared inside the loop, so each callback reveals its own
    /// block.
    /// </summary>
    private float ShowGameEffect()
    {
        float delayTime = 0;
        for(int j = _rowMax; j >= 1; j--)
        {
            for(int i = 1; i <= _columnMax; i++)
            {
                Block block = GetBlockWithPos(i, j);
                block.gameObject.SetActive(false);
                delayTime = (i - 1) * 0.10f + (_rowMax - j) * _dropInterval;
                Sequence s = DOTween.Sequence();
                s.SetDelay(delayTime).OnComplete(()=>{
                    block.gameObject.SetActive(true);
                    PlayBlockAnimation(block, BlockAnimation.BA_DOWN);
                    PlayBlockAnimation(block, BlockAnimation.BA_NORMAL, true);
                });
            }   
        }
        return delayTime + 0.5f;
    }

    /// <summary>
    /// Drives the Animation on the block's first child and does nothing if that is missing. Effects
    /// are cleared through AnimationContrller before each clip. With isQueue the clip waits for the
    /// current one to finish.
    /// </summary>
    private void PlayBlockAnimation(Block block, BlockAnimation animation, bool isQueue = false)
    {
        if(block == null || block.transform.GetChild(0).GetComponent<Animation>() == null)
            return ;
        string ani = string.Empty;
        switch(animation)
        {
            case BlockAnimation.BA_NORMAL:
                ani = "normal";
                break;

            case BlockAnimation.BA_JUMP:
                ani = "jump";
                break;

            case BlockAnimation.BA_DOWN:
                ani = "down";
                break;

            case BlockAnimation.BA_DEAD:
                ani = "dead";
                break;

            case BlockAnimation.BA_CLOSE:
                ani = "close";
                break;

            case BlockAnimation.BA_CLICK:
                ani = "click";
                break;

            case BlockAnimation.BA_WAKEN:
                ani = "waken";
                break;

            case BlockAnimation.BA_NORMAL_RAND_1:
                ani = "normal1";
                break;

            case BlockAnimation.BA_NORMAL_RAND_2:
                ani = "normal2";
                break;

            default:
                ani = "normal";
                break;
        }
        if(block.transform.GetChild(0).GetComponent<AnimationContrller>() != null)
        {
            block.transform.GetChild(0).GetComponent<AnimationContrller>().removeAllEffect();
        }
        if(isQueue)
        {
            block.transform.GetChild(0).GetComponent<Animation>().PlayQueued(ani);
        }
        else
        {
            block.transform.GetChild(0).GetComponent<Animation>().Play(ani);
        }
    }

    /// <summary>
    /// While a guide is running, no board is built here. The board is revealed, and afterwards the
    /// guide plays, the dead-board check runs and boxes are checked. Touch is enabled here only
    /// when no boxes are pending; otherwise the move-to-centre animation enables it.
    /// </summary>
    private void StartGame(bool isNew)
    {
        if(_newbieGuide.CheckGuide())
        {
            _newbieGuide.StartGuide();
        }
        else
        {
            if(isNew)
            {
                CreateInitialBlocks();
            }
            else
            {
                RecoverBoard();
            }
        }
        float delayTimeShow = ShowGameEffect();
        InitialDataRestart();
        Sequence s = DOTween.Sequence();
        s.SetDelay(delayTimeShow).OnComplete(()=>{
            if(_newbieGuide.CheckGuideStatus())
            {
                _newbieGuide.PlayGuide();
            }
            CheckDeadMatrix();
            CheckBox();
            if(_boxQueue.Count > 0)
            {
                Sequence boxSequence = DOTween.Sequence();
                boxSequence.SetDelay(1.4f).OnComplete(()=>{
                    checkExistBoxToOpen();
                });
            }
            else
            {
                _enableToTouchScreen = true;
            }
        });
    }

    private void InitialDataRestart()
    {
        _ui.RefreshGold();
        _ui.RefreshPower();
        _ui.RefreshShield();
    }

    /// <summary>
    /// Marks the box as selected, so InputFrame sends presses to it, then moves it to the centre.
    /// </summary>
    private void OpenBoxAnimation(int id) 
    {
        _selectedBoxID = id;
        Debug.Log("id = "+ id);
        Debug.Log("count = " + _boxes.Count);
        Debug.Log("_boxes[id] = "+ _boxes[id]);
        _boxes[id].SetActive(true);
        
        PlayBoxAnimation(id, BoxAnimation.BA_MOVETOCENTER);
    }
    
    /// <summary>
    /// Resets the camera's local position before shaking, so repeated shakes always start from the
    /// same point.
    /// </summary>
    public void Shake()
    {
        this._myCamera.transform.localPosition = new Vector3(12f,-2.43f,2.9f);
        this._myCamera.transform.DOKill();
        this._myCamera.transform.DOShakePosition(1, new Vector3(0.2f, 0.2f, 0), 10, 90);
    }

    /// <summary>
    /// Unknown ids are ignored. Move-to-centre blocks input for 0.8 s and then enables touch. Open
    /// turns touch off; 2 s later it destroys the box, and after the last queued box it resets the
    /// queue, the box map and both indices and enables touch again.
    /// </summary>
    private void PlayBoxAnimation(int id, BoxAnimation animation, bool isQueue = false)
    {
        if(!_boxes.ContainsKey(id))
            return ;
        string ani = string.Empty;
        switch(animation)
        {
            case BoxAnimation.BA_NORMAL:
                ani = "normal";
                break;

            case BoxAnimation.BA_MOVETOCENTER:
                ani = "normal";
                _boxIsMovingToCenter = true;
                blackBg.GetComponent<MeshRenderer>().material.DOKill();
                blackBg.GetComponent<MeshRenderer>().material.DOFade(0, 0);
                blackBg.GetComponent<MeshRenderer>().material.DOFade(1, 0.4f);
                Sequence moveSequence = DOTween.Sequence();
                moveSequence.Insert(0, _boxes[id].transform.DOLocalMove(new Vector3(1.01f, 0.91f, -0.75f), 0.8f));
                moveSequence.Insert(0, _boxes[id].transform.DOLocalRotate(new Vector3(-10.845f, 22.139f, -3.507f), 0.8f));
                moveSequence.Insert(0, _boxes[id].transform.DOScale(new Vector3(3.0f, 3.0f, 3.0f), 0.8f));
                moveSequence.AppendCallback(()=>{
                    PlayBoxAnimation(id, BoxAnimation.BA_STAND);
                    this._enableToTouchScreen = true;
                    _boxIsMovingToCenter = false;
                });
                currentBox = _boxes[id];
                break;

            case BoxAnimation.BA_OPEN:
                bIsOpeningBox = true;
                ani = "open";
                _enableToTouchScreen = false;
                Sequence endSequence = DOTween.Sequence();
                endSequence.AppendInterval(2.0f);
                endSequence.AppendCallback(()=>{
                    bIsOpeningBox = false;
                    Destroy(_boxes[id]);
                    _boxes[id] = null;
                    if(_openBoxIndex > _boxQueue.Count) {
                        _boxQueue.Clear();
                        _boxes.Clear();
                        _boxIndex = 1;
                        _openBoxIndex = 1;
                        currentBox = null;
                        _enableToTouchScreen = true;
                    }
                });
                break;

            case BoxAnimation.BA_OPENED:
                ani = "opened";
                break;

            case BoxAnimation.BA_CLICK:
                ani = "click";
                break;

            case BoxAnimation.BA_STAND:
                ani = "stand";
                break;

            case BoxAnimation.BA_REMOVE:
                ani = "remove";
                break;

            default:
                break;
        }

        // Both branches start the clip at once. With isQueue, an open clip is followed by a queued
        // opened clip.
        if(isQueue)
        {
            _boxes[id].transform.GetComponent<Animation>().Play(ani);
            if(ani == "open")
                _boxes[id].transform.GetComponent<Animation>().PlayQueued("opened");
        }
        else
        {
            _boxes[id].transform.GetComponent<Animation>().Play(ani);
        }
    }

    /// <summary>
    /// Converts a board world point to the screen through the board camera, then back to world
    /// space through the canvas camera. The canvas's anchored z is used as the depth.
    /// </summary>
    public Vector3 TripleGamePointToUIPoint(Vector3 position)
    {
        Canvas mainUI = GameObject.FindGameObjectWithTag("UIRoot").GetComponent<Canvas>();
        Camera uiCamera = GameObject.FindGameObjectWithTag("UIRoot").GetComponent<Canvas>().worldCamera;
        Vector3 screenPos = this._myCamera.WorldToScreenPoint(position);
        screenPos.z = mainUI.gameObject.GetComponent<RectTransform>().anchoredPosition3D.z;
        Vector3 newPos = uiCamera.ScreenToWorldPoint(screenPos);
        return newPos;
    }

    /// <summary>
    /// Inverse conversion: the screen point keeps the depth it had from the UI camera.
    /// </summary>
    public Vector3 UIPointToTripleGamePoint(Vector3 position)
    {
        Camera uiCamera = GameObject.FindGameObjectWithTag("UIRoot").GetComponent<Canvas>().worldCamera;
        Vector3 screenPos = uiCamera.WorldToScreenPoint(position);
        Vector3 newPos = this._myCamera.ScreenToWorldPoint(screenPos);
        return newPos;
    }

    /// <summary>
    /// Converts through viewport coordinates, using the board camera found by its scene path.
    /// GetAward uses it to aim shield effects at UI slots.
    /// </summary>
    private Vector3 UIPointToTripleGamePointTop(Vector3 position)
    {
        Camera tripleCamera = GameObject.Find("HomeSpace/TripleGame(Clone)").GetComponent<Camera>();
        Camera uiCamera = GameObject.FindGameObjectWithTag("UICamera").GetComponent<Camera>();
        Vector3 newPos = tripleCamera .ViewportToWorldPoint(uiCamera.WorldToViewportPoint(position));
        return newPos;
    }
}
