/*
 * Drives the heads-up display of the match-three scene, reading player data from Lua modules
 * through LuaManager and writing it into UI text, images and bars. Awake registers four callbacks
 * on CallLuaUtil and looks up the child objects by path in InitialCom. Start then binds the back
 * and bottle buttons and fills the top-right panel. FixedUpdate polls Lua for the stamina
 * countdown on every physics step. The rainbow state is a chain of timers: ShowBeginRainbowEffect
 * runs a three-second countdown, which starts a per-second rainbow timer, and when that timer runs
 * out it restores the stamina bar through RefreshPower.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LuaFramework;
using LuaInterface;
using UnityEngine.UI;
using DG.Tweening;
using ixteria;

public class TripleGameUI : MonoBehaviour {
	private Logic _logic;
	private LuaManager _luaMgr;

	private Transform _cashKingPortraitImg;	// 顶部款爷头像
	private Transform _cashKingName;		// 顶部款雅名称
	private Transform _cashKingMoney;		// 顶部款雅青睐值
	private Transform _cashKingLayer;		// 顶部款爷

	private Transform _resetLayer;			// 重置点
	private Transform _boxLayer;			// 宝箱
	
	private Transform _rainbowBeginEffectLayer; 					// 彩虹状态开始特效层
	private Transform _rainbowBeginRainbowEffect; 					// 彩虹状态开始特效
	/// <summary>
	/// Holds keys 1 to 3, filled in InitialCom from the Countdown_N children; RefreshBeginCountdown
	/// indexes it with the current countdown value.
	/// </summary>
	private Dictionary<int, Transform> _rainbowBeginCountdownObj = new Dictionary<int, Transform>(); 		// 彩虹状态开始倒计时数字
	/// <summary>
	/// Serves as the loop bound in InitialCom and as the dictionary key in RefreshBeginCountdown,
	/// so it must still be 3 when Awake runs; it is reset to 3 after each countdown.
	/// </summary>
	private float _rainbowBeginCountdown = 3; 									// 彩虹状态开始倒计时
	private Transform _barStamina;												// 左上角能量
	private Transform _barRainbow;												// 左上角彩虹
	private Transform _rainbowEffect;											// 左上角彩虹特效
	private Text _txtRainbowTime;												// 左上角彩虹时间
	private bool _isRainbow; 													// 是否彩虹状态
	/// <summary>
	/// Counts the seconds left in the rainbow state, decreased once a second by RefreshRainbowTime;
	/// while it is above zero, RefreshPower returns without changing the bar.
	/// </summary>
	private float _rainbowTime; 												// 彩虹状态持续时间

	private Text _goldText;															// 左上角金币显示
	private RectTransform _powerBar;												// 左上角能量条
	private RectTransform _powerBarMask;											// 左上角能量条蒙版
	private Text _powerText;														// 左上角能量显示
	private Image _rainBowIcon;														// 左上角彩虹瓶图标
	private Image[] _shieldsImg = new Image[3];
	private Image _returnTip;														// 主UI返回按钮的提示按钮

	private Text _txtCountDown;													// TxtCountDown
	private Button _btnBack;													// 返回按钮
	private Button _btnStamina;
	private Button _btnReset;
	private Button _btnBox;
	
	private Text _resetTimeText;
	private Text _resetCountText;

	public Text _tipsPowerText;
	public Text _tipsGoldText;
	public Image _tipsCombo;

	public GameObject[] eventTips;

	/// <summary>
	/// Stays set while the gold tip animates, so PopTipsGoldFull ignores repeat calls until the
	/// fade completes.
	/// </summary>
	private bool _tipsIsPlaying;
	
	/// <summary>
	/// Holds the full-stamina width, taken from the bar's starting size in InitialCom.
	/// </summary>
	private float _powerBarMaxWidth;
	
	void Awake() {
		// These delegates are registered before _luaMgr is assigned below, which is why
		// SetReturnButtonStatus fetches the manager itself when it is still null.
		CallLuaUtil.GetInstance().CastleTip = (LuaTable msg) => {
			SetReturnButtonStatus(msg);
		};

		CallLuaUtil.GetInstance().BackToCity = (LuaTable msg) => {
			BackToCity();
		};

		CallLuaUtil.GetInstance().RefreshShield = (LuaTable msg) => {
			RefreshShield();
		};

		CallLuaUtil.GetInstance().RefreshGold = (LuaTable msg) => {
			RefreshGold();
		};

		InitialCom ();

		_luaMgr = AppFacade.Instance.GetManager<LuaManager>("LuaManager");
	}

	void Start() {
		_logic = Logic.Instance;

		_btnBack.onClick.AddListener(() => {
			BackToCity();
		});
		
		_btnStamina.onClick.AddListener (() => {
			// 进入暴赞界面
			BackToCityAndShowShop ();
		});

		RefreshCashKing ();
	}

	/// <summary>
	/// Asks the Lua player-info module for the stamina countdown string: an empty string hides the
	/// label, and any other value shows it after a fixed prefix.
	/// </summary>
	void FixedUpdate() {
		LuaTable st = _luaMgr.CallFunction ("require", "ui.playerInfoUi") [0] as LuaTable;
		LuaFunction func = st ["GetStCutdown"] as LuaFunction;
		object[] ret = func.Call ();
		string timeStr = ret [0].ToString ();
		if (timeStr == string.Empty) {
			_txtCountDown.gameObject.SetActive(false);
		} else {
			if (!_txtCountDown.IsActive()) {
				_txtCountDown.gameObject.SetActive(true);
			}
			_txtCountDown.text = "5 stamina in " + timeStr;
		}
	}

	private void InitialCom()
	{
		_cashKingPortraitImg = transform.FindChild("TopRight/Portrait/PortraitImg");
		_cashKingName = transform.FindChild("TopRight/Name");
		_cashKingMoney = transform.FindChild("TopRight/Money");
		_returnTip = transform.FindChild ("BottomLeft/Back/Tips").GetComponent<Image> ();

		_cashKingLayer = transform.FindChild("TopRight");

		_rainbowBeginEffectLayer = transform.FindChild ("RainbowBeginEffect");
		_rainbowBeginRainbowEffect = _rainbowBeginEffectLayer.transform.FindChild ("fashech");

		// Builds keys 1, 2 and 3 for the children Countdown_1 to Countdown_3, using the countdown
		// field's starting value as the bound.
		for (int i = 1; i <= _rainbowBeginCountdown; i++) {
			_rainbowBeginCountdownObj.Add(i, _rainbowBeginEffectLayer.transform.FindChild ("Countdown_" + i));
		}

		_barStamina = transform.FindChild("Stamina/Bar");
		_barRainbow = transform.FindChild("Stamina/Bar_rainbow");
		_txtCountDown = transform.FindChild("Stamina/CountDown").GetComponent<Text>();

		_rainbowEffect = transform.FindChild("RainbowEffect");
		_txtRainbowTime = transform.FindChild("RainbowEffect/RainbowTime").GetComponent<Text>();

		_btnBack = transform.FindChild("BottomLeft/Back").GetComponent<Button>();
		_btnStamina = transform.FindChild("BottomRight/Bottle").GetComponent<Button>();

		_goldText = transform.FindChild ("TopLeft/Gold/txtMoney").GetComponent<Text> ();
		for (int i = 0; i < 3; i++) {
			_shieldsImg[i] = transform.FindChild("TopLeft/Shield/Shield_" + (i + 1)).GetComponent<Image>();
		}
		_powerBar = transform.FindChild ("Stamina/Bar").GetComponent<RectTransform>();
		_powerBarMask = transform.FindChild ("Stamina/BarMask").GetComponent<RectTransform>();
		_powerText = transform.FindChild ("Stamina/txtNum").GetComponent<Text>();
		_powerBar.GetComponent<SpriteRenderer> ().material.shader = Shader.Find ("bemask");
		_powerBarMask.GetComponent<SpriteRenderer> ().material.shader = Shader.Find ("mask");
		// Recorded once here; RefreshPower scales this width by stamina over 50 to place the mask.
		_powerBarMaxWidth = _powerBar.sizeDelta.x;
		_rainBowIcon = transform.FindChild ("Rainbow").GetComponent<Image> ();
		_boxLayer = transform.FindChild ("Box");
	}

	// 播放事件提示
	public void playEventTipsAnimation(int index , int value = 0)
	{
		// index picks an entry from eventTips; a nonzero value replaces the tip's text with the
		// formatted amount, while zero leaves the text unchanged.
		var tip = eventTips[index];
		tip.SetActive(true);
		if(value != 0)
		{
			tip.GetComponent<Text>().text = ixteria.FormatMoney.convert(value);
		}
		Sequence mySequence = DOTween.Sequence();
		// Setting the target ties the sequence to the transform for DOTween's target-based kill
		// calls; after one second the callback hides the tip.
		mySequence.SetTarget(tip.transform);
		mySequence.AppendInterval(1);
		mySequence.AppendCallback(() => {
			tip.SetActive(false);
		});

	}

	private void SetReturnButtonStatus(LuaTable msg)
	{
		if (_luaMgr == null) {
			_luaMgr = AppFacade.Instance.GetManager<LuaManager> ("LuaManager");
		}
		
		LuaTable lt = _luaMgr.CallFunction ("require", "core.log") [0] as LuaTable;
		LuaFunction debug = lt ["debug"] as LuaFunction;
		// msg["value"] is converted to bool twice: once for the Lua debug log and once to show or
		// hide the tip image.
		debug.Call ("ReturnButton is have red point = " + (Convert.ToBoolean (msg ["value"]).ToString ()));

		_returnTip.gameObject.SetActive (Convert.ToBoolean (msg ["value"]));
	}

	// 设置横条显示、隐藏
	public void SetTopActive (bool isActive)
	{
		transform.FindChild ("Top").gameObject.SetActive (isActive);
	}

	// 设置左上角按钮是否可以触发
	public void SetButtonEnabled(bool isEnabled)
	{
		// Also disables the back button's BtnClickEffect, so the button stops scaling on press
		// while input is off.
		_btnBack.enabled = isEnabled;
		_btnStamina.enabled = isEnabled;
		transform.FindChild ("BottomLeft/Back").GetComponent<BtnClickEffect>().enabled = isEnabled;
	}

	public void RefreshGold() {
		LuaTable registry = _luaMgr.CallFunction("require", "wrap.registry")[0] as LuaTable;
		LuaTable player = registry ["player"] as LuaTable;
		_goldText.text = FormatMoney.convert (player ["gold"]);
	}

	public void RefreshShield() {
		LuaTable registry = _luaMgr.CallFunction("require", "wrap.registry")[0] as LuaTable;
		LuaTable player = registry ["player"] as LuaTable;
		// Slots below this count get icon_003 and the rest get icon_002_2. For example, shield 2
		// gives slots 0 and 1 icon_003 and slot 2 icon_002_2.
		int shield = Convert.ToInt32 (player ["shield"]);

		for (int i = 0; i < 3; i++) {
			if (i < shield) {
				_shieldsImg[i].sprite = Resources.Load ("textures/IconUI/Icon/icon_003" , typeof(Sprite)) as Sprite;
			} else {
				_shieldsImg[i].sprite = Resources.Load ("textures/IconUI/Icon/icon_002_2" , typeof(Sprite)) as Sprite;
			}
			_shieldsImg[i].SetNativeSize();
		}
	}

	public void RefreshPower() {
		// During the rainbow state the label shows MAX, so updates are skipped until
		// RefreshRainbowTime brings _rainbowTime down to zero.
		if (_rainbowTime > 0) {
			return;
		}
		
		LuaTable registry = _luaMgr.CallFunction("require", "wrap.registry")[0] as LuaTable;
		LuaTable player = registry ["player"] as LuaTable;
		int power = Convert.ToInt32 (player ["stamina"]);
		int maxPower = 50;

		float endBarY = _powerBar.sizeDelta.y;
		// Endbar的最大移动量
		float endBarX = _powerBarMaxWidth * ((float) power / (float) maxPower);
		if (endBarX > _powerBarMaxWidth)
			endBarX = _powerBarMaxWidth;
		_powerBarMask.DOLocalMoveX (_powerBar.localPosition.x + endBarX, 1);
		_powerText.text = power.ToString () + "/" + maxPower;
	}

	public void AdjustUI()
	{
		if (_logic == null) {
			_logic = Logic.Instance;
		}
	}

	private void OpenBox()
	{
	}

	public void ShowBox(bool value)
	{
		_boxLayer.gameObject.SetActive (value);
	}
	
	private bool BackToCity()
	{
		// Returns false without leaving when Logic blocks input or touch. Otherwise it hides the
		// game, calls the Lua scene manager's TripleToIsland and returns true.
		if (_logic.ForbiddenInput) {
			return false;
		}
		
		if (!_logic.enableToTouch) {
			return false;
		}
		
		_logic.HideGame ();

		LuaTable lt = _luaMgr.CallFunction ("require", "ui.sceneManager") [0] as LuaTable;
		LuaFunction toMainUI = lt ["TripleToIsland"] as LuaFunction;
		toMainUI.Call ();
		return true;
	}

	private void BackToCityAndShowShop()
	{
		// The shop opens only when the scene switch actually happened.
		if (!BackToCity ()) {
			return;
		}

		LuaTable lt = _luaMgr.CallFunction ("require", "ui.shop") [0] as LuaTable;
		LuaFunction setActiveFunc = lt ["SetActive"] as LuaFunction;
		setActiveFunc.Call (true);
	}

	public void RefreshCashKing() {
		LuaTable registry = _luaMgr.CallFunction("require", "wrap.registry")[0] as LuaTable;
		LuaTable player = registry ["player"] as LuaTable;

		LuaTable richMan = player ["richman"] as LuaTable;
		// A missing richman table or name shows placeholder text instead of reading further
		// fields.
		if (richMan == null || richMan ["name"] == null) {
			Debug.LogError ("richMan table is null");
			_cashKingName.GetComponent<Text>().text = "null";
			_cashKingMoney.GetComponent<Text>().text = "0";
			return;
		}

		string richManName = richMan ["name"].ToString ();
		string iconName = Convert.ToString (richMan ["icon"]);

		_cashKingName.GetComponent<Text>().text = richManName;
		_cashKingMoney.GetComponent<Text>().text = FormatMoney.convert (richMan ["gold"]);
	}

	public void PopTipsPowerOver() {
		LuaTable st = _luaMgr.CallFunction ("require", "ui.connectFacebookDialogUI") [0] as LuaTable;
		LuaFunction func = st ["ShowAfterDialog"] as LuaFunction;
	    func.Call();
	}
	
	
	public void PopTipsGoldFull () {
		if (_tipsIsPlaying) {
			return;
		}

		_tipsIsPlaying = true;
		_tipsGoldText.text = "金币已超上限";
		_tipsGoldText.transform.parent.gameObject.SetActive (true);

		// After a one-second hold, the panel rises 40 units from its position while the text and
		// background fade out over 0.3 seconds.
		_tipsGoldText.transform.parent.DOLocalMoveY (40, 0.3f).SetRelative (true).SetDelay (1f);
		_tipsGoldText.transform.GetComponent<Text> ().DOFade (0f, 0.3f).SetDelay (1f);
		// On completion, the colours go back to white, the panel returns to its local origin and
		// is hidden, and the flag clears, so the next call starts from the same state.
		_tipsGoldText.transform.parent.GetComponent<Image> ().DOFade (0f, 0.3f).SetDelay (1f).OnComplete (() => {
			_tipsGoldText.transform.parent.GetComponent<Image> ().color = Color.white;
			_tipsGoldText.transform.GetComponent<Text> ().color = Color.white;
			_tipsGoldText.transform.parent.localPosition = Vector3.zero;
			_tipsGoldText.transform.parent.gameObject.SetActive (false);
			_tipsIsPlaying = false;
		});
	}

	public void CheckComboTips (int combo) {
		// For example, combo 1 shows nothing, 2 or 3 picks ysz_001, 4 or 5 picks ysz_002, and 6 or
		// more picks ysz_003.
		if (combo < 2) {
			return;
		}
		string tipsImageURL = string.Empty;
		if (combo == 2 || combo == 3) {
			tipsImageURL = "textures/IconUI/WordArt/ysz_001";
		} else if (combo == 4 || combo == 5) {
			tipsImageURL = "textures/IconUI/WordArt/ysz_002";
		} else if (combo >= 6) {
			tipsImageURL = "textures/IconUI/WordArt/ysz_003";
		}
		_tipsCombo.gameObject.SetActive(true);
		_tipsCombo.sprite = Resources.Load (tipsImageURL , typeof(Sprite)) as Sprite;
		// The art starts at x -580 and slides to 0 in 0.4 seconds after a 0.2-second delay. It
		// then waits 0.4 seconds, moves to x 580 and is hidden.
		_tipsCombo.transform.localPosition = new Vector3(-580, _tipsCombo.transform.localPosition.y, 0);
		_tipsCombo.transform.DOLocalMoveX(0, 0.4f).SetDelay(0.2f).SetEase(Ease.OutBack).OnComplete(() => {
			_tipsCombo.transform.DOLocalMoveX(580, 0.3f).SetDelay(0.4f).SetEase(Ease.InBack).OnComplete(() => {
				_tipsCombo.gameObject.SetActive(false);
			});
		});
	}

	public void ShowBeginRainbowEffect() {
		_rainbowBeginEffectLayer.gameObject.SetActive (true);
		_rainbowBeginRainbowEffect.gameObject.SetActive (true);

		// Calls RefreshBeginCountdown at once and then every second until it cancels itself.
		InvokeRepeating ("RefreshBeginCountdown", 0, 1);
	}

	private void ShowRainbowEffect(bool isShow) {
		_barStamina.gameObject.SetActive (!isShow);
		_barRainbow.gameObject.SetActive (isShow);
		_rainbowEffect.gameObject.SetActive (isShow);

		if (isShow) {
			_powerText.text = "MAX";
			_txtRainbowTime.text = "00:" + _logic.RainbowTime;
			_rainbowTime = _logic.RainbowTime;

			InvokeRepeating ("RefreshRainbowTime", 0, 1);
		}
	}

	private void RefreshBeginCountdown() {
		// Tracing from 3: the first tick shows Countdown_3, the next hides 3 and shows 2, the next
		// hides 2 and shows 1, and the fourth finds 0, stops the timer, starts the rainbow state
		// and hides every number.
		if (_rainbowBeginCountdown <= 0) {
			CancelInvoke("RefreshBeginCountdown");
			
			ShowRainbowEffect(true);
			
			_rainbowBeginEffectLayer.gameObject.SetActive (false);
			_rainbowBeginCountdown = 3;
			for (int i = 1; i <= _rainbowBeginCountdown; i++) {
				_rainbowBeginCountdownObj[i].gameObject.SetActive (false);
			}

			return;
		}

		// There is no key 4, so the first tick has nothing to hide.
		if (_rainbowBeginCountdownObj.ContainsKey((int)_rainbowBeginCountdown + 1)) {
			_rainbowBeginCountdownObj[(int)_rainbowBeginCountdown + 1].gameObject.SetActive(false);
		}
		_rainbowBeginCountdownObj [(int)_rainbowBeginCountdown].gameObject.SetActive (true);

		_rainbowBeginCountdown--;
	}

	private void RefreshRainbowTime() {
		// For example, 12 shows 00:12, 7 shows 00:07, and 3 or less shows the bare number in a
		// larger font.
		if (_rainbowTime <= 3) {
			_txtRainbowTime.fontSize = 40;
			_txtRainbowTime.text = _rainbowTime + "";
		} else if (_rainbowTime < 10) {
			_txtRainbowTime.text = "00:0" + _rainbowTime;
		} else {
			_txtRainbowTime.text = "00:" + _rainbowTime;
		}

		// At zero, the timer stops, the font size returns, the stamina bar comes back and
		// RefreshPower redraws it; this works because _rainbowTime is no longer above zero.
		if (_rainbowTime <= 0) {
			CancelInvoke("RefreshRainbowTime");

			_txtRainbowTime.fontSize = 26;

			ShowRainbowEffect(false);

			RefreshPower ();
		}

		_rainbowTime--;
	}
}
