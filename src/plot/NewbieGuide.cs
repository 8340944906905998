/*
 * Runs the tutorial using Lua modules. Init gets the LuaManager, the guide module and the player
 * registry, then reads the current step and the newbie flag. LoadConfig, which needs _luaMgr from
 * Init, turns the Lua step table into NewbieConfig entries keyed by id. Queries return positions,
 * score and block types for _curGuide. StartGuide, NextStep and PlayGuide apply the current step
 * to Logic's board or play highlight effects.
 */
using UnityEngine;
using LuaInterface;
using System.Collections.Generic;
using LuaFramework;

class NewbieGuide
{
    private LuaManager  _luaMgr;

    private int _curGuide;
    private bool _isNewbie;

    private LuaTable _guide; 
    private LuaTable _player;

    private Logic _logic = Logic.Instance;
    private Dictionary<int, NewbieConfig> _newbieConfig = new Dictionary<int, NewbieConfig>();

    /// <summary>
    /// One tutorial step: board layout, step type, start and stop cells, score and block list.
    /// </summary>
    private struct NewbieConfig
    {
        public List<int> board
        {
            set;
            get;
        }
        public NewbieType type
        {
            set;
            get;
        }
        public Vector2 startPos
        {
            set;
            get;
        }
        public Vector2 stopPos
        {
            set;
            get;
        }
        public int score
        {
            set;
            get;
        }

        public List<int> blocks
        {
            set;
            get;
        }
    }

    public int GetCurGuide
    {
        get {return _curGuide;}
    } 

    public void LoadConfig()
    {
        LuaTable lua = _luaMgr.CallFunction("require", "triple.init")[0] as LuaTable;
        LuaTable guide = ((LuaFunction)lua["GetNewbieConfig"]).Call()[0] as LuaTable;
        // Lua tables are 1-based, so every loop runs from 1 to Length.
        for (int i = 1; i <= guide.Length; ++i)
        {
            NewbieConfig config = new NewbieConfig();
            LuaTable row = guide[i] as LuaTable;
            LuaTable cur_board = row["board"] as LuaTable;
            List<int > board = new List<int>();
            for (int j = 1; j <= cur_board.Length; j++) 
            {
                board.Add(System.Convert.ToInt32(cur_board[j]));
            }

            LuaTable cur_blocks = row["blocks"] as LuaTable;
            List<int> blocks = new List<int>();
            for(int j = 1; j <= cur_blocks.Length; j++)
            {
                blocks.Add(System.Convert.ToInt32(cur_blocks[j]));
            }
            
            int start = System.Convert.ToInt32(row["start"]);
            int stop = System.Convert.ToInt32(row["stop"]);
            
            config.board = board;
            config.type = (NewbieType)System.Convert.ToInt32(row["type"]);
            // Cells are stored as row*10 + column with integer division, so 23 becomes (2, 3);
            // this allows columns 0 to 9 only.
            config.startPos = new Vector2(start / 10, start % 10);
            config.stopPos = new Vector2(stop / 10, stop % 10);
            config.score = System.Convert.ToInt32(row["score"]);
            config.blocks = blocks;
            // Dictionary.Add throws if two rows share an id.
            _newbieConfig.Add(System.Convert.ToInt32(row["id"]), config);
        }
    }

    private void LoadGuideStatus()
    {
        _curGuide = System.Convert.ToInt32(((LuaFunction)_guide["GetCurStep"]).Call()[0]);
        // The step comes from the guide's GetCurStep, and the newbie flag from the player table's
        // "newbee" field.
        _isNewbie = System.Convert.ToBoolean(_player["newbee"]);
    }
    public void Init()
    {
        _luaMgr = AppFacade.Instance.GetManager<LuaManager>("LuaManager");
        _guide = _luaMgr.CallFunction("require", "guide.guide")[0] as LuaTable;
        LuaTable registry = _luaMgr.CallFunction("require", "wrap.registry")[0] as LuaTable;
        _player = registry["player"] as LuaTable;
        LoadGuideStatus();
    }

    public bool GetStartPos(int guide, ref Vector2 pos)
    {
        // An unknown guide returns false and leaves pos unchanged.
        if (!_newbieConfig.ContainsKey(guide))
        {
            return false;
        }

        pos = _newbieConfig[guide].startPos;
        return true;
    }

    public bool GetStopPos(int guide, ref Vector2 pos)
    {
        if (!_newbieConfig.ContainsKey(guide))
        {
            return false;
        }

        pos = _newbieConfig[guide].stopPos;
        return true;
    }


    public int GetStartIndex(int guide)
    {
        if (!_newbieConfig.ContainsKey(guide))
        {
            return 0;
        }
        Vector2 pos =  _newbieConfig[guide].startPos;
        // Reverses the encoding: (2, 3) becomes 23. An unknown guide returns 0, and so does cell
        // (0, 0).
        return (int)(pos.x * 10 + pos.y);
    }

    public int GetStopIndex(int guide)
    {
        if (!_newbieConfig.ContainsKey(guide))
        {
            return 0;
        }

        Vector2 pos =  _newbieConfig[guide].stopPos;
        return (int)(pos.x * 10 + pos.y);

    }

    public int GetGuideScoreByStep()
    {
        if (!CheckGuideIndex())
        {
            return -1;
        }

        return _newbieConfig[_curGuide].score;
    }

    public BlockType GetNewBlockType(int num)
    {
        // num is 1-based; a num above the block count, or a step with no config, returns BT_EMPTY.
        if (!CheckGuideIndex() || _newbieConfig[_curGuide].blocks.Count < num)
        {
            return BlockType.BT_EMPTY;
        }

        return (BlockType)_newbieConfig[_curGuide].blocks[num -1];
    }

    public bool CheckGuideType(NewbieType type)
    {
        bool ret = false;
        if (CheckGuideIndex())
        {
            if (_newbieConfig[_curGuide].type == type)
            {
                ret = true;
            }
        }

        return ret;
    }


    public bool CheckGuideStatus() {
        return _isNewbie;
    }

    public bool CheckGuide()
    {
        // Status is reloaded from Lua first, so the result reflects the live step and flag.
        LoadGuideStatus();
        if (!CheckGuideIndex())
        {
            return false;
        }

        return _isNewbie;
    }

    public bool CheckGuideIndex()
    {
        bool ret = _newbieConfig.ContainsKey(_curGuide);
        return ret;
    }

    public bool CheckBlockIndex(int blockIndex)
    {
        int start = GetStartIndex(_curGuide);
        int stop = GetStopIndex(_curGuide);
        // Index 0 is taken as missing, so a step using cell (0, 0) never matches.
        if (start == 0 || stop == 0)
        {
            return false;
        }
        if (start == blockIndex || stop == blockIndex)
        {
            return true;
        }

        return false;
    }

    private void PlayGuideEffect(Vector2 startPos, Vector2 stopPos)
    {
        // Each block plays the effect pointing at the other; nothing plays unless both cells hold
        // a block.
        Block start = _logic.GetBlockWithPos(startPos);
        Block stop = _logic.GetBlockWithPos(stopPos);
        if (start != null && stop != null)
        {
            start.PlayGuideEffect(stop.pos);
        }
        if (stop != null && start != null)
        {
            stop.PlayGuideEffect(start.pos);
        }
    }

    private void DoGuide(NewbieConfig curConfig)
    {
        // NT_ONESTEP restores the step's board, NT_MOVEBLOCK shows the move highlight, and
        // NT_OPENBOX does nothing here.
        switch (curConfig.type)
        {
            case NewbieType.NT_ONESTEP:
            _logic.RecoverBoard(curConfig.board);
            break;
            case NewbieType.NT_MOVEBLOCK:
            PlayGuideEffect(curConfig.startPos,  curConfig.stopPos);
            break;
            case NewbieType.NT_OPENBOX:
            break;
        }

        // Step 14 also asks the Lua side to set stamina.
        if (_curGuide == 14) {
            LuaFramework.CallLuaUtil.GetInstance().RequestSetStamina();
        }
    }

    public void StartGuide()
    {
        if (!CheckGuideIndex())
        {
            return;
        }

        // Only NT_ONESTEP steps act when the guide starts; other types wait for NextStep.
        if (_newbieConfig[_curGuide].type == NewbieType.NT_ONESTEP)
        {
            DoGuide(_newbieConfig[_curGuide]);
        }
    }


    public void PlayGuide()
    {
        if (!CheckGuideIndex())
        {
            return;
        }

        NewbieConfig curConfig = _newbieConfig[_curGuide];
        // NT_ONESTEP steps get the highlight here too, though DoGuide only restores their board.
        if (curConfig.type == NewbieType.NT_MOVEBLOCK || 
            curConfig.type == NewbieType.NT_ONESTEP)
        {
            PlayGuideEffect(curConfig.startPos, curConfig.stopPos);
        }
    }

    public void NextStep()
    {
        // The step advances in Lua first; CheckGuide then reloads _curGuide before the new step is
        // applied.
        LuaTable guide = _luaMgr.CallFunction("require", "guide.guide")[0] as LuaTable;
        ((LuaFunction)guide["nextStep"]).Call();
        if (!CheckGuide())
        {
            return;
        }

        DoGuide(_newbieConfig[_curGuide]);
    }

    public void ShowFacebookGuide()
    {
        LuaTable guide = _luaMgr.CallFunction("require", "guide.guide")[0] as LuaTable;
        ((LuaFunction)guide["ShowFacebookDialog"]).Call();
        // The step and flag are reloaded after the Lua call, so local state matches any change it
        // made.
        LoadGuideStatus();  
    }
}
