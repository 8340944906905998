/*
 * Drives one cell of a grid-based match board: its type, special type, grid position derived from
 * its id, egg health, and every visual, animation and sound tied to that cell. Most effects are
 * scheduled with empty DOTween sequences whose delayed OnComplete acts as a timer, and effect
 * objects are spawned from Resources paths. Elimination methods take a start delay, add the length
 * of the death animation and return the total, so a caller can chain work after a block is gone.
 * Each movement method increments a shared busy counter that its tween's completion decrements.
 * Awake must run before any animation is played, because it caches the first child and its
 * Animation component.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class Block : MonoBehaviour {
	/// <summary>
	/// Backing field for blockID; it is only written through that property, which also renames the
	/// object and recomputes pos.
	/// </summary>
	private int _blockID;

	public BlockType blockType;

	public SpecialBlockType specialType;

	public bool isSelected;

	/// <summary>
	/// Count of movement tweens in flight. Each movement method increments it before starting its
	/// tween and decrements it in OnComplete, so overlapping moves keep the block busy until all
	/// have finished.
	/// </summary>
	private int doAction;

	/// <summary>
	/// Grid coordinates derived from blockID. They are the origin for the offsets and neighbour
	/// checks in the guide, cross, colour and drop code.
	/// </summary>
	public Vector2 pos;

	/// <summary>
	/// Read once when the component object is constructed, so this block keeps that Logic instance
	/// even if Logic.Instance changes later.
	/// </summary>
	private Logic _logicIntance = Logic.Instance;

	/// <summary>
	/// Egg health. Break lowers it by one but never below zero, and the Health setter clamps
	/// negative values to zero.
	/// </summary>
	private int _health;

	/// <summary>
	/// Guide and marker effect instances are created lazily. Null means the effect is not present,
	/// and StopNewbieEffect resets them to null so that the next PlayGuideEffect builds them again.
	/// </summary>
	private GameObject _newbieEffectPrefab;

	private GameObject _newbieSelectPrefab;

	private GameObject _selectEffectPrefab;

	private GameObject _meshModel;

	/// <summary>
	/// Maps the grid positions this block's colour elimination must reach to the delay in seconds
	/// for each beam. Entries are added only through SetColorEliminatePosList for SBT_COLOR blocks,
	/// and PlayColorEliminateEffect reads them.
	/// </summary>
	public Dictionary<Vector2, float> colorEliminatePosList = new Dictionary<Vector2, float>();

	private Animation _animation;

	/// <summary>
	/// Static, so it is shared by all blocks. It cycles 0, 1, 2 across successive eliminations to
	/// step the pitch passed to Plot.
	/// </summary>
	private static int eliminateTimes = 0;

	/// <summary>
	/// Only the lower bound is enforced: setting -2 stores 0, while any positive value is kept as
	/// given.
	/// </summary>
	public int Health {
		get {
			return _health;
		}
		set {
			_health = value;
			if (value < 0) {
				_health = 0;
			}
		}
	}

	/// <summary>
	/// Splits the id into tens and units, for example 37 gives the name "Block_37" and pos (3, 7).
	/// The second coordinate therefore only spans 0 to 9.
	/// </summary>
	public int blockID {
		get {
			return _blockID;
		}
		set {
			_blockID = value;
			name = "Block_" + _blockID;
			pos = new Vector2((float)(_blockID / 10), (float)(_blockID % 10));
		}
	}

	/// <summary>
	/// Returns the first child cached in Awake. It is null until Awake has run.
	/// </summary>
	public GameObject MeshModel{
		get{ return _meshModel; }
	}

	/// <summary>
	/// After the delay, builds the effect children for the given special type. These are parented
	/// to this transform, so they move and die with the block. The parameter shadows the field, so
	/// the argument decides which case runs. The isChangeEffect burst is added only for
	/// SBT_BOOM_FIRST_3, SBT_CROSS_H and SBT_CROSS_V. Types with no case, such as SBT_COLOR,
	/// SBT_CROSS and SBT_NORMAL, get nothing.
	/// </summary>
	public void SetSpecialBlockEffect(SpecialBlockType specialType, float delay = 0f, bool isChangeEffect = false){
		DOTween.Sequence ().SetDelay (delay).OnComplete (() => {
			switch (specialType) {
			case SpecialBlockType.SBT_BOOM_FIRST_3:
				if (isChangeEffect) {
					GameObject changeEffect = Instantiate (Resources.Load ("effects/baozha/xiao1_change")) as GameObject;
					changeEffect.transform.parent = transform;
					changeEffect.transform.localPosition = new Vector3 (-0.019f, 0.068f, -0.187f);
					changeEffect.transform.localRotation = Quaternion.Euler (0f, 0f, 0f);
					changeEffect.transform.localScale = new Vector3 (0.35f, 0.35f, 0.35f);
				}
				GameObject boomFirst3Effect = Instantiate (Resources.Load ("effects/huo/huo")) as GameObject;
				boomFirst3Effect.transform.parent = transform;
				boomFirst3Effect.transform.localPosition = new Vector3 (-0.02542924f, 0.185f, -0.01185194f);
				boomFirst3Effect.transform.localRotation = Quaternion.Euler (-31.2f, 0f, 0f);
				boomFirst3Effect.transform.localScale = new Vector3 (0.95f, 0.95f, 0.95f);
				break;
			case SpecialBlockType.SBT_BOOM_SECOND_3:
				GameObject boomSecond3Effect = Instantiate (Resources.Load ("effects/huo/huo1")) as GameObject;
				boomSecond3Effect.transform.parent = transform;
				boomSecond3Effect.transform.localPosition = new Vector3 (-0.012f, 0.064f, -0.152f);
				boomSecond3Effect.transform.localRotation = Quaternion.Euler (45f, 0f, 0f);
				boomSecond3Effect.transform.localScale = new Vector3 (0.95f, 0.95f, 0.95f);
				break;
			// The _5 boom cases reuse the _3 prefabs and transforms. The only difference is that
			// they have no change burst.
			case SpecialBlockType.SBT_BOOM_FIRST_5:
				GameObject boomFirst5Effect = Instantiate (Resources.Load ("effects/huo/huo")) as GameObject;
				boomFirst5Effect.transform.parent = transform;
				boomFirst5Effect.transform.localPosition = new Vector3 (-0.02542924f, 0.185f, -0.01185194f);
				boomFirst5Effect.transform.localRotation = Quaternion.Euler (-31.2f, 0f, 0f);
				boomFirst5Effect.transform.localScale = new Vector3 (0.95f, 0.95f, 0.95f);
				break;
			case SpecialBlockType.SBT_BOOM_SECOND_5:
				GameObject boomSecond5Effect = Instantiate (Resources.Load ("effects/huo/huo1")) as GameObject;
				boomSecond5Effect.transform.parent = transform;
				boomSecond5Effect.transform.localPosition = new Vector3 (-0.012f, 0.064f, -0.152f);
				boomSecond5Effect.transform.localRotation = Quaternion.Euler (45f, 0f, 0f);
				boomSecond5Effect.transform.localScale = new Vector3 (0.95f, 0.95f, 0.95f);
				break;
			case SpecialBlockType.SBT_CROSS_H:
				if (isChangeEffect) {
					GameObject changeEffect = Instantiate (Resources.Load ("effects/baozha/xiao1_change")) as GameObject;
					changeEffect.transform.parent = transform;
					changeEffect.transform.localPosition = new Vector3 (-0.019f, 0.068f, -0.187f);
					changeEffect.transform.localRotation = Quaternion.Euler (0f, 0f, 0f);
					changeEffect.transform.localScale = new Vector3 (0.35f, 0.35f, 0.35f);
				}
				// The horizontal and vertical cross cases share this base effect and its
				// transform, and differ only in the arrow prefab and its placement.
				GameObject crossHori = Instantiate (Resources.Load ("effects/huo/huo2")) as GameObject;
				crossHori.transform.parent = transform;
				crossHori.transform.localPosition = new Vector3 (-0.018f, 0.174f, -0.001f);
				crossHori.transform.localRotation = Quaternion.Euler (-31.172f, 0f, 0f);
				crossHori.transform.localScale = new Vector3 (0.95f, 0.95f, 0.95f);
				GameObject crossHoriArrow = Instantiate (Resources.Load ("effects/jiantou/heng")) as GameObject;
				crossHoriArrow.transform.parent = transform;
				crossHoriArrow.transform.localPosition = new Vector3 (-0.062f, 0.018f, -0.016f);
				crossHoriArrow.transform.localRotation = Quaternion.Euler (-47.591f, 0f, 0f);
				crossHoriArrow.transform.localScale = new Vector3 (0.8327208f, 0.8327208f, 0.8327208f);
				break;
			case SpecialBlockType.SBT_CROSS_V:
				if (isChangeEffect) {
					GameObject changeEffect = Instantiate (Resources.Load ("effects/baozha/xiao1_change")) as GameObject;
					changeEffect.transform.parent = transform;
					changeEffect.transform.localPosition = new Vector3 (-0.019f, 0.068f, -0.187f);
					changeEffect.transform.localRotation = Quaternion.Euler (0f, 0f, 0f);
					changeEffect.transform.localScale = new Vector3 (0.35f, 0.35f, 0.35f);
				}
				GameObject crossVer = Instantiate (Resources.Load ("effects/huo/huo2")) as GameObject;
				crossVer.transform.parent = transform;
				crossVer.transform.localPosition = new Vector3 (-0.018f, 0.174f, -0.001f);
				crossVer.transform.localRotation = Quaternion.Euler (-31.172f, 0f, 0f);
				crossVer.transform.localScale = new Vector3 (0.95f, 0.95f, 0.95f);
				GameObject crossVerArrow = Instantiate (Resources.Load ("effects/jiantou/shu")) as GameObject;
				crossVerArrow.transform.parent = transform;
				crossVerArrow.transform.localPosition = new Vector3 (-0.039f, 0.0431f, -0.0484f);
				crossVerArrow.transform.localRotation = Quaternion.Euler (-56.252f, 0f, 0f);
				crossVerArrow.transform.localScale = new Vector3 (0.741611f, 0.741611f, 0.741611f);
				break;
			}
		});
	}

	/// <summary>
	/// The 0.88 shrink multiplies the current scale of the first child, so calling this twice on a
	/// cross block compounds to 0.7744. The effects are then attached for the block's current
	/// special type with no delay and no change burst.
	/// </summary>
	public void InitBlock(){
		if (specialType == SpecialBlockType.SBT_CROSS_H || specialType == SpecialBlockType.SBT_CROSS_V) {
			transform.GetChild (0).localScale = transform.GetChild (0).localScale * 0.88f;
		}
		SetSpecialBlockEffect (specialType, 0f);
	}

	public bool IsDoingAction() {
		return doAction > 0;
	}

	/// <summary>
	/// Picks the guide rotation from the neighbour's direction. The x axis is checked first, so a
	/// diagonal neighbour is judged by x alone. For example, pos (3,4) with other (2,4) gives
	/// spaceX -1 and an angle of 90. A gap larger than one cell leaves the angle at 0.
	/// </summary>
	public void PlayGuideEffect(Vector2 otherPos){
		Vector3 offset = new Vector3 (0f, 0.14f, -0.08f);
		float angle = 0f;
		if (otherPos.x != pos.x) {
			int spaceX = (int)(otherPos.x - pos.x);
			if (spaceX == -1) {
				angle = 90f;
			} else if (spaceX == 1) {
				angle = 270f;
			}
		} else if (otherPos.y != pos.y) {
			int spaceY = (int)(otherPos.y - pos.y);
			if (spaceY == -1) {
				angle = 180f;
			} else if (spaceY == 1) {
				angle = 0f;
			}
		}

		// The effect is created only when absent, so repeated calls keep the first orientation
		// until StopNewbieEffect. It is not parented, so it stays at its world spawn point even if
		// the block moves.
		if (_newbieEffectPrefab == null) {
			_newbieEffectPrefab = Instantiate (Resources.Load ("prefabs/triple_game/GuideEffect")) as GameObject;
			_newbieEffectPrefab.transform.position = transform.position + offset;
			_newbieEffectPrefab.transform.rotation = Quaternion.Euler (45f, 0f, angle);
			_newbieEffectPrefab.transform.localScale = new Vector3 (0.2f, 0.2f, 0.2f);
			Sequence animation = DOTween.Sequence ();
			// Loops forever every 1.5 s. Each pass spawns a sub-sequence that grows the effect
			// over 0.5 s, holds it for 0.85 s and then snaps it to zero, which takes 1.35 s in
			// total and so ends before the next pass. Both sequences use the effect as their
			// target, so DOTween.Kill on it stops them.
			animation.SetLoops (-1);
			animation.SetTarget (_newbieEffectPrefab);
			animation.AppendCallback (() => {
				if(_newbieEffectPrefab != null && _newbieEffectPrefab.activeSelf){
					Sequence sequence = DOTween.Sequence ();
					sequence.SetTarget (_newbieEffectPrefab);
					sequence.Append (_newbieEffectPrefab.transform.DOScale(new Vector3 (0.2f, 0.2f, 0.2f), 0.5f));
					sequence.AppendInterval (0.85f);
					sequence.Append (_newbieEffectPrefab.transform.DOScale(Vector3.zero,0f));
				}
			});
			animation.AppendInterval (1.5f);
		}
		// This click marker is parented to the block, unlike the guide effect, so it follows the
		// block's moves.
		if (_newbieSelectPrefab == null) {
			_newbieSelectPrefab = Instantiate (Resources.Load ("effects/shubiaodianji/shubiaodianji")) as GameObject;
			_newbieSelectPrefab.transform.parent = transform;
			_newbieSelectPrefab.transform.localScale = new Vector3 (0.25f, 0.25f, 0.25f);
			_newbieSelectPrefab.transform.localPosition = new Vector3 (0f, 0.05f, 0f);
			Sequence animation = DOTween.Sequence ();
			animation.SetLoops (-1);
			animation.SetTarget (_newbieSelectPrefab);
			animation.AppendCallback (() => {
				if(_newbieSelectPrefab != null && _newbieSelectPrefab.activeSelf){
					Sequence sequence = DOTween.Sequence ();
					sequence.SetTarget (_newbieSelectPrefab);
					sequence.Append (_newbieSelectPrefab.transform.DOScale(new Vector3 (0.25f, 0.25f, 0.25f), 0.5f));
					sequence.AppendInterval (0.85f);
					sequence.Append (_newbieSelectPrefab.transform.DOScale(Vector3.zero,0f));
				}
			});
			animation.AppendInterval (1.5f);
		}
	}
	/// <summary>
	/// Overload that makes the guide effect travel from the block toward a world position and back.
	/// With the default zero vector no guide effect is created, and only the click marker is shown.
	/// </summary>
	public void PlayGuideEffect(Vector3 pos = default(Vector3)){
		if (_newbieEffectPrefab == null && pos != Vector3.zero) {
			Vector3 offset = new Vector3 (-0.03f, 0.33f, -0.1f);
			_newbieEffectPrefab = Instantiate (Resources.Load ("prefabs/triple_game/GuideEffect")) as GameObject;
			_newbieEffectPrefab.transform.position = transform.position + offset;
			_newbieEffectPrefab.transform.rotation = Quaternion.Euler (45f, 0f, 0f);

			Sequence animation = DOTween.Sequence ();
			animation.SetLoops (-1);
			animation.SetTarget (_newbieEffectPrefab);
			// Each loop waits 2 s and then starts a 2 s out-and-back move. The return target reads
			// transform.position when the callback fires, so the move follows the block's current
			// place.
			animation.AppendInterval (2f);
			animation.AppendCallback (() => {
				if(_newbieEffectPrefab != null && _newbieEffectPrefab.activeSelf){
					Sequence sequence = DOTween.Sequence ();
					sequence.SetTarget (_newbieEffectPrefab);
					sequence.Append (_newbieEffectPrefab.transform.DOMove (pos + offset, 1f));
					sequence.Append (_newbieEffectPrefab.transform.DOMove (transform.position + offset, 1f));
				}
			});
		} 
		// This marker has no pulsing tween, unlike the one built by the other overload.
		if (_newbieSelectPrefab == null) {
			_newbieSelectPrefab = Instantiate (Resources.Load ("effects/shubiaodianji/shubiaodianji")) as GameObject;
			_newbieSelectPrefab.transform.parent = transform;
			_newbieSelectPrefab.transform.localScale = new Vector3 (0.25f, 0.25f, 0.25f);
			_newbieSelectPrefab.transform.localPosition = new Vector3 (0f, 0.05f, 0f);
		}
	}

	/// <summary>
	/// Kills the tweens targeted at each effect before destroying it, so that looping callbacks
	/// stop working on the object. Clearing the fields lets a later PlayGuideEffect rebuild the
	/// effects.
	/// </summary>
	public void StopNewbieEffect(){
		if (_newbieEffectPrefab != null) {
			DOTween.Kill (_newbieEffectPrefab);
			_newbieEffectPrefab.SetActive (false);
			Destroy (_newbieEffectPrefab);
			_newbieEffectPrefab = null;
		}
		if (_newbieSelectPrefab != null) {
			DOTween.Kill (_newbieSelectPrefab);
			_newbieSelectPrefab.SetActive (false);
			Destroy (_newbieSelectPrefab);
			_newbieSelectPrefab = null;
		}
	}

	/// <summary>
	/// Clears any previous selection state first, then reuses the marker instance when one exists
	/// rather than spawning another.
	/// </summary>
	public void PlaySelectedEffect(){
		StopSelectedEffect ();
		isSelected = true;
		if (_selectEffectPrefab == null) {
			_selectEffectPrefab = Instantiate (Resources.Load ("effects/shubiaodianji/shubiaodianji")) as GameObject;
			_selectEffectPrefab.transform.parent = transform;
			_selectEffectPrefab.transform.localScale = new Vector3 (0.25f, 0.25f, 0.25f);
			_selectEffectPrefab.transform.localPosition = new Vector3 (0f, 0.05f, 0f);
		} else {
			_selectEffectPrefab.SetActive (true);
		}
		PlayBlockAnimation (BlockAnimation.BA_NORMAL);
	}

	/// <summary>
	/// Also resets the block's own scale to one, which overrides any scale set elsewhere at that
	/// moment, such as the zero scale Drop applies while hiding a block.
	/// </summary>
	public void StopSelectedEffect(){
		isSelected = false;
		if (_selectEffectPrefab != null) {
			_selectEffectPrefab.SetActive (false);
		}
		transform.localScale = Vector3.one;
	}

	/// <summary>
	/// Example: with time 0.5 and ET_NORMAL, the dead clip adds 0.1, so the burst appears at 0.6
	/// and 0.6 is returned. With ET_CROSS on a plain block, dead1 adds 0.3, the burst still appears
	/// at 0.5, and 0.8 is returned. Each burst is destroyed 0.583 s after it appears.
	/// </summary>
	public float PlayNormalEliminateEffect(float time, EliminateType type, float crossDelay){
		StopSelectedEffect ();
		float deadDelay = time;
		time += PlayBlockAnimation(BlockAnimation.BA_DEAD, time, type);
		if (type == EliminateType.ET_NORMAL) {
			deadDelay = time;
		}
		DOTween.Sequence ().SetDelay (deadDelay).OnComplete (() => {
			GameObject effectPrefab = null;
			if(type == EliminateType.ET_NORMAL)
			{
				effectPrefab = Instantiate(Resources.Load("effects/xiao/x_0_normal")) as GameObject;
			}else{
				effectPrefab = Instantiate(Resources.Load("effects/xiao/x_0_normal")) as GameObject;
			}
			effectPrefab.transform.position = new Vector3(transform.position.x,transform.position.y + 0.26f,transform.position.z - 0.2f);
			DOTween.Sequence ().SetDelay (0.583f).OnComplete (() => {
				Destroy(effectPrefab);
			});
		});
		return time;
	}

	/// <summary>
	/// The flash is not parented and is destroyed 1.5 s after it appears. The returned time does
	/// not include those 1.5 s, so the flash can outlive the block.
	/// </summary>
	public float PlayCrossEliminateEffectByHori(float time, EliminateType type = EliminateType.ET_NORMAL){
		StopSelectedEffect ();
		time += PlayBlockAnimation(BlockAnimation.BA_DEAD, time, type);
		DOTween.Sequence ().SetDelay (time).OnComplete (() => {
			GameObject flashEffectPrefab = Instantiate(Resources.Load("effects/lightning/s2-2")) as GameObject;
			flashEffectPrefab.transform.position = new Vector3(transform.position.x,transform.position.y + 0.3f,transform.position.z - 0.2f);
			DOTween.Sequence ().SetDelay (1.5f).OnComplete (() => {
				Destroy(flashEffectPrefab);
			});
		});
		return time;
	}

	public float PlayCrossEliminateEffectByVert(float time, EliminateType type = EliminateType.ET_NORMAL){
		StopSelectedEffect ();
		time += PlayBlockAnimation(BlockAnimation.BA_DEAD, time, type);
		DOTween.Sequence ().SetDelay (time).OnComplete (() => {
			GameObject flashEffectPrefab = Instantiate(Resources.Load("effects/lightning/s2-ver")) as GameObject;
			flashEffectPrefab.transform.position = new Vector3(transform.position.x,transform.position.y + 0.3f,transform.position.z - 0.2f);
			DOTween.Sequence ().SetDelay (1.5f).OnComplete (() => {
				Destroy(flashEffectPrefab);
			});
		});
		return time;
	}

	/// <summary>
	/// Spawns vertical flashes in the three columns x-1 to x+1 of this row and horizontal flashes
	/// in the three rows y-1 to y+1 of this column, skipping cells outside the matrix. The centre
	/// cell gets both. For example, pos (3,5) covers columns 2, 3 and 4 and rows 4, 5 and 6.
	/// </summary>
	public float PlayCrossEliminateEffect(float time, EliminateType type = EliminateType.ET_NORMAL){
		StopSelectedEffect ();
		time += PlayBlockAnimation(BlockAnimation.BA_DEAD, time, type);

		DOTween.Sequence ().SetDelay (time).OnComplete (() => {
			for(int j = (int)pos.x - 1;j < pos.x + 2;j++) {
				Vector2 blockPos = new Vector2 (j, pos.y);
				if (!_logicIntance.IsPosInMatrix (blockPos)) {
					continue;
				}
				Vector3 blockOffset = _logicIntance.CalculatePositonWithPos (blockPos);
				GameObject verFlashEffectPrefab = Instantiate(Resources.Load("effects/lightning/s2-ver")) as GameObject;
				// CalculatePositonWithPos gives a position local to the board, so it is converted
				// to world space through the block's parent. This relies on that parent being the
				// board.
				Vector3 flashEffectWorldPos = transform.parent.TransformPoint (blockOffset);
				verFlashEffectPrefab.transform.position = new Vector3(flashEffectWorldPos.x,flashEffectWorldPos.y + 0.3f,flashEffectWorldPos.z - 0.2f);
				DOTween.Sequence ().SetDelay (1.5f).OnComplete (() => {
					Destroy(verFlashEffectPrefab);
				});
			}
			for(int i = (int)pos.y - 1;i < pos.y + 2;i++)
			{
				Vector2 blockPos = new Vector2 (pos.x, i);
				if (!_logicIntance.IsPosInMatrix (blockPos)) {
					continue;
				}
				Vector3 blockOffset = _logicIntance.CalculatePositonWithPos (blockPos);
				GameObject horiFlashEffectPrefab = Instantiate(Resources.Load("effects/lightning/s2-2")) as GameObject;
				Vector3 flashEffectWorldPos = transform.parent.TransformPoint (blockOffset);
				horiFlashEffectPrefab.transform.position = new Vector3(flashEffectWorldPos.x,flashEffectWorldPos.y + 0.3f,flashEffectWorldPos.z - 0.2f);
				DOTween.Sequence ().SetDelay (1.5f).OnComplete (() => {
					Destroy(horiFlashEffectPrefab);
				});
			}
		});
		return time;
	}

	/// <summary>
	/// Uses Destroy with a delay for cleanup instead of a timer sequence. The effect still lasts
	/// 1.5 s after it appears.
	/// </summary>
	public float PlayBoomEliminateEffect(float time, EliminateType type = EliminateType.ET_NORMAL){
		StopSelectedEffect ();
		time += PlayBlockAnimation(BlockAnimation.BA_DEAD, time, type);
		DOTween.Sequence ().SetDelay (time).OnComplete (() => {
			GameObject boomEffectPrebab = Instantiate(Resources.Load("effects/baozha/bao-9")) as GameObject;
			boomEffectPrebab.transform.position = new Vector3(transform.position.x,transform.position.y + 0.3f,transform.position.z - 0.2f);
			Destroy(boomEffectPrebab,1.5f);
		});
		return time;
	}

	/// <summary>
	/// Beam delays come from colorEliminatePosList and are counted from this call, not from time.
	/// Example: with time 0, a dead clip of 0.1 and delays 0.2 and 0.5, beams fire at 0.2 and 0.5
	/// and the method returns 0.1 + 0.5 + 0.42 = 1.02. An empty list returns time + 0.1 + 0.42.
	/// </summary>
	public float PlayColorEliminateEffect(float time, EliminateType type = EliminateType.ET_NORMAL){
		StopSelectedEffect ();
		time += PlayBlockAnimation(BlockAnimation.BA_DEAD, time, type);
		Debug.Log ("Color count = " + colorEliminatePosList.Count);
		float colorDelayMax = 0f;
		Object modeObj = null;

		modeObj = Resources.Load ("effects/caih/caih");

		foreach (KeyValuePair<Vector2,float> kp in colorEliminatePosList) {

			// Positions without a block are skipped, so their delays do not count toward
			// colorDelayMax.
			Block block = _logicIntance.GetBlockWithPos(kp.Key);
			if (block == null) {
				continue;
			}
			Vector3 start = (block.transform.position + transform.position);
			Vector3 end = transform.position;
			// The target block's world position and grid position are copied now, so the delayed
			// closure does not read that block later, after it may have been destroyed.
			Vector3 block_tansform_pos = block.transform.position;
			Vector2 block_pos = block.pos;
			
			DOTween.Sequence ().SetDelay (kp.Value).OnComplete (() => {
				
				
				GameObject colorEffectPrefab = Instantiate(modeObj) as GameObject;
				colorEffectPrefab.transform.position = block_tansform_pos;
			
				
				Vector3 newStart = block_tansform_pos + new Vector3(0,0.05f,0);
				Vector3 newEnd = (transform.position + new Vector3(0,0.05f,0));
				Vector3 newPos = (newStart + newEnd)/2 ;
				// The beam is stretched along its local x to span the two raised points: scale x
				// is the distance divided by 2.3, while y and z stay at 0.4.
				float width = (newStart - newEnd).magnitude;
				colorEffectPrefab.transform.localScale = new Vector3(width/2.3f,0.4f,0.4f);
			
				//计算光效的角度
				float x = block_pos.x - pos.x;
				float y = block_pos.y - pos.y;
				// The angle is the atan2 of the grid difference, in degrees. For example, a target
				// two columns over gives x=2, y=0, an angle of 90 and a z rotation of 0, while a
				// target one row over gives an angle of 0 and a z rotation of 90.
				float angle = Mathf.Atan2(x,y)*180/3.1415926f;
				colorEffectPrefab.transform.localEulerAngles = new Vector3(44.684f,0,(90-angle));
			
				//位置偏移
				colorEffectPrefab.transform.position = newPos + new Vector3(0f,0.1f,-0.1f);
				

				DOTween.Sequence ().SetDelay (0.42f).OnComplete (() => {
					colorEffectPrefab.gameObject.SetActive(false);
					Destroy(colorEffectPrefab);
				});
			});
			
			if (colorDelayMax < kp.Value) {
				colorDelayMax = kp.Value;
			}
		}
		time += colorDelayMax + 0.42f;
		return time;
	}

	/// <summary>
	/// Maps the special type to a sound path. The four boom types share one sound and the three
	/// cross types share another. Any type without a case plays nothing.
	/// </summary>
	private void PlayEliminateAudios(SpecialBlockType specialType){
		switch (specialType) {
		case SpecialBlockType.SBT_BOOM_FIRST_3:
		case SpecialBlockType.SBT_BOOM_SECOND_3:
		case SpecialBlockType.SBT_BOOM_FIRST_5:
		case SpecialBlockType.SBT_BOOM_SECOND_5:
			ixteria.TTSoundManager.PlaySoundEffect ("audios/Match5");
			break;
		case SpecialBlockType.SBT_CROSS_H:
		case SpecialBlockType.SBT_CROSS_V:
		case SpecialBlockType.SBT_CROSS:
			ixteria.TTSoundManager.PlaySoundEffect ("audios/Match4");
			break;
		case SpecialBlockType.SBT_COLOR:
			ixteria.TTSoundManager.PlaySoundEffect ("audios/Match6");
			break;
		case SpecialBlockType.SBT_NORMAL:
			ixteria.TTSoundManager.PlaySoundEffect ("audios/Match");
			break;
		}
	}

	/// <summary>
	/// Queues the named clip on the cached Animation after time and returns only the extra delay
	/// that the caller should add. That delay is 0.3 for dead1, 0.1 for dead, and 0 for every other
	/// animation. AnimationContrller effects are removed at once, not at the delay.
	/// </summary>
	public float PlayBlockAnimation(BlockAnimation animation, float time = 0f, EliminateType type = EliminateType.ET_NORMAL){
		float addDelay = 0f;
		string animationName = string.Empty;
		switch (animation) {
		case BlockAnimation.BA_NORMAL:
			animationName = "normal";
			if (specialType == SpecialBlockType.SBT_BOOM_FIRST_3 || specialType == SpecialBlockType.SBT_BOOM_SECOND_3) {
				animationName = "waken";
			}
			break;
		case BlockAnimation.BA_JUMP:
			animationName = "jump";
			break;
		case BlockAnimation.BA_DOWN:
			animationName = "down";
			break;
		case BlockAnimation.BA_DEAD:
			// A plain, non-colour block hit by a cross or colour elimination uses dead1, and the
			// break leaves the switch before dead is assigned. Every other death falls through to
			// dead.
			if (type == EliminateType.ET_CROSS || type == EliminateType.ET_COLOR) {
				if (specialType == SpecialBlockType.SBT_NORMAL && blockType != BlockType.BT_BLOCK_COLOR) {
					animationName = "dead1";
					addDelay += 0.3f;
					break;
				}
			}
			animationName = "dead";
			addDelay += 0.1f;
			break;
		case BlockAnimation.BA_CLOSE:
			animationName = "close";
			break;
		case BlockAnimation.BA_CLICK:
			animationName = "click";
			break;
		case BlockAnimation.BA_WAKEN:
			animationName = "waken";
			break;
		case BlockAnimation.BA_NORMAL_RAND_1:
			animationName = "normal1";
			break;
		case BlockAnimation.BA_NORMAL_RAND_2:
			animationName = "normal2";
			break;
		default:
			animationName = "normal";
			break;
		}
		if(_meshModel.GetComponent<AnimationContrller>()!=null){
			_meshModel.GetComponent<AnimationContrller>().removeAllEffect();
		}
		DOTween.Sequence ().SetDelay (time).OnComplete (() => {
			// PlayQueued waits for the current clip to finish, so playback can start later than
			// time.
			_animation.PlayQueued(animationName);
		});
		return addDelay;
	}

	/// <summary>
	/// Ignores non-colour blocks and positions already listed, so the first delay recorded for a
	/// position wins. The parameter pos shadows the field.
	/// </summary>
	public void SetColorEliminatePosList(Vector2 pos, float delay = 0f){

		if (specialType != SpecialBlockType.SBT_COLOR || colorEliminatePosList.ContainsKey (pos)) {
			return;
		}
		colorEliminatePosList.Add (pos, delay);
	}

	/// <summary>
	/// Destroys the object after the delay with no effects and no change to the Logic data.
	/// </summary>
	public void Eliminate(float time = 0f){
		Destroy (gameObject, time);
	}

	/// <summary>
	/// Clears this block's cell in Logic immediately, so board logic sees the cell as empty before
	/// the visuals end. After the effect delay it plays the Plot sound and the type sound, then
	/// destroys the object. It returns that delay so the caller can schedule what follows.
	/// </summary>
	public float StartEliminate(float time = 0f, EliminateType type = EliminateType.ET_NORMAL, float crossDelay = 0f){
		float delayTime = PlayEliminateEffect (time, type, crossDelay);
		_logicIntance.SetData (this, 0);
		DOTween.Sequence ().SetDelay (delayTime).OnComplete (() => {
			//播放消除音效(慢有格)
			float pitch = eliminateTimes/8f;
			Plot.Instance.play(transform.localPosition,pitch);
			eliminateTimes++;
			if(eliminateTimes >= 3){
				eliminateTimes = 0;
			}
			PlayEliminateAudios(specialType);
			Destroy(gameObject);
		});
		return delayTime;
	}

	/// <summary>
	/// 播放消除特效
	/// </summary>
	/// <param name="time">Time.</param>
	private float PlayEliminateEffect(float time, EliminateType type, float crossDelay){
		float delayTime = 0f;
		switch (specialType) {
		case SpecialBlockType.SBT_NORMAL:
			if (blockType != BlockType.BT_BLOCK_COLOR) {
				delayTime += PlayNormalEliminateEffect (time, type, crossDelay);
			} else {
				delayTime += PlayColorEliminateEffect(time, type);
			}
			break;
		case SpecialBlockType.SBT_BOOM_FIRST_3:
		case SpecialBlockType.SBT_BOOM_SECOND_3:
			delayTime += PlayBoomEliminateEffect (time, type);
			break;
		case SpecialBlockType.SBT_COLOR:
			delayTime += PlayColorEliminateEffect ( time, type);
			break;
		case SpecialBlockType.SBT_CROSS_H:
			delayTime += PlayCrossEliminateEffectByHori (time, type);
			break;
		case SpecialBlockType.SBT_CROSS_V:
			delayTime += PlayCrossEliminateEffectByVert (time, type);
			break;
		case SpecialBlockType.SBT_CROSS:
			delayTime += PlayCrossEliminateEffect (time, type);
			break;
		}
		return delayTime;
	}

	/// <summary>
	/// Only a block with health left loses one point, and its egg state is refreshed after each
	/// hit.
	/// </summary>
	public void Break() {
		if (_health > 0) {
			_health--;
			refreshEggState();
		}
	}

	/// <summary>
	/// Yoyo with two loops moves the block toward targetPos and back over twice SwapTime. pos is
	/// left unchanged. Blendable moves add to any other active move instead of replacing it.
	/// </summary>
	public void MoveAndBack(Vector2 targetPos){
		StopSelectedEffect ();
		Vector3 offset = _logicIntance.CalculatePositonWithPos (targetPos - pos);
		doAction ++;
		transform.DOBlendableLocalMoveBy (offset, _logicIntance.SwapTime).SetEase (Ease.OutQuad).SetLoops (2, LoopType.Yoyo).OnComplete (() => {
			doAction --;
		});
	}

	/// <summary>
	/// Moves by the local offset of pos minus targetPos over SwapTime. pos and blockID are not
	/// updated here.
	/// </summary>
	public void Move(Vector2 targetPos){
		StopSelectedEffect ();
		Vector3 offset = _logicIntance.CalculatePositonWithPos (pos - targetPos);
		doAction ++;
		transform.DOBlendableLocalMoveBy (offset, _logicIntance.SwapTime).SetEase (Ease.OutQuad).OnComplete (() => {
			doAction --;
		});
	}

	/// <summary>
	/// Moves toward targetPos over EliminateTime and stays there. pos is not updated.
	/// </summary>
	public void GatherUp(Vector2 targetPos){
		StopSelectedEffect ();
		Vector3 offset = _logicIntance.CalculatePositonWithPos (targetPos - pos);
		doAction++;
		transform.DOBlendableLocalMoveBy (offset, _logicIntance.EliminateTime).SetEase (Ease.OutQuad).OnComplete (() => {
			doAction --;
		});
	}

	/// <summary>
	/// Duration grows with the square root of dropCount over DropAcceleration. A block that starts
	/// above RowMax is kept at zero scale until it has crossed those extra rows. Example: with
	/// RowMax 8, y 7 and dropCount 4, 7 + 4 - 1 = 10 gives 2 hidden rows, lasting two rows' share
	/// of the linear fall plus delayTime.
	/// </summary>
	public void Drop(int dropCount, float delayTime = 0){
		StopSelectedEffect ();
		int shouljinCount = (int)pos.y + dropCount - 1;
		if (shouljinCount > _logicIntance.RowMax) {
			shouljinCount -= _logicIntance.RowMax;
		} else {
			shouljinCount = 0;
		}
		if (shouljinCount > 0) {
			float shouljinDelay = shouljinCount * (Mathf.Sqrt (dropCount / _logicIntance.DropAcceleration) / dropCount);
			transform.localScale = Vector3.zero;
			DOTween.Sequence ().SetDelay (shouljinDelay + delayTime).OnComplete (() => {
				transform.localScale = Vector3.one;
			});
		}

		float time = Mathf.Sqrt (dropCount / _logicIntance.DropAcceleration);
		Vector3 offset = _logicIntance.CalculatePositonWithPos (new Vector2 (0, dropCount));
		doAction ++;
		// The offset is negated to move the block down the board. The Linear ease keeps the
		// per-row timing used for the hidden-row delay accurate.
		transform.DOBlendableLocalMoveBy (-offset, time).SetEase (Ease.Linear).SetDelay (delayTime).OnComplete (() => {
			doAction --;
			// After landing, the squash-and-settle sequence runs for 0.3 s. It targets the
			// transform so DOTween can kill it by target.
			Sequence sequence = DOTween.Sequence ();
			sequence.SetTarget (transform);
			sequence.Append (transform.DOScale (new Vector3(1.05f, 0.8f, 1f), 0.1f));
			sequence.Append (transform.DOScale (Vector3.one, 0.05f));
			sequence.Append (transform.DOScale (new Vector3(1f, 0.9f, 1f), 0.1f));
			sequence.Append (transform.DOScale (Vector3.one, 0.05f));
		});
	}

	/// <summary>
	/// An absolute move to the local position of targetPos with an InBack ease over UpsetTime. pos
	/// is not updated.
	/// </summary>
	public void UpsetPos(Vector2 targetPos){
		StopSelectedEffect ();
		Vector3 offset = _logicIntance.CalculatePositonWithPos (targetPos);
		doAction ++;
		transform.DOLocalMove (offset, _logicIntance.UpsetTime).SetEase (Ease.InBack).OnComplete (() => {
			doAction --;
		});
	}


	#region Egg
	/// <summary>
	/// Maps health to an egg clip name: 3 is normal, 2 is break, 1 is empty, and any other value is
	/// normal.
	/// </summary>
	private void refreshEggState(){
		string animationName = string.Empty;
		switch (_health) {
		case 3:
			animationName = "normal";
			break;
		case 2:
			animationName = "break";
			break;
		case 1:
			animationName = "empty";
			break;
		default:
			animationName = "normal";
			break;
		}
	}
	#endregion

	/// <summary>
	/// Requires the first child to be the mesh model carrying an Animation component. Every
	/// animation call depends on these cached references.
	/// </summary>
	void Awake() {
		gameObject.transform.localScale = new Vector3 (1f, 1f, 1f);
		_meshModel = transform.GetChild(0).gameObject;
		_animation = _meshModel.GetComponent<Animation> ();
	}

	// Use this for initialization
	void Start () {
		// Relies on the declaration order of BlockType: only types declared after BT_BLOCK_EGG
		// refresh egg state here.
		if (blockType > BlockType.BT_BLOCK_EGG) {
			refreshEggState();
		}
	}
	
	// Update is called once per frame
	void Update () {

	}
}
