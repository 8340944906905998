/*
 * Builds the object hierarchy and prefabs that the game scripts look up by name and path, then
 * drives the game as a player would and reads the results back. Register gives EngineHost a
 * factory for the "logo" and "main" scenes and for each prefab path. Node creates or reuses
 * objects along a slash path, and BuildMain uses it to lay out the camera, board and HUD.
 * BuildMain also stores TripleGame and Hud, which every later helper reads, so it must have run
 * first. Player and SetPlayer read and write the Lua "player" table, and Drag, ClickBox and Press
 * become screen-space mouse events or button clicks through EngineHost.
 */
using System;
using System.Linq;
using LuaFramework;
using LuaInterface;
using UnityEngine;
using UnityEngine.UI;

// The host's part of the Unity project: the scenes and prefabs that the scripts expect, and the player's input.
public static class MainScene
{
	/// <summary>
	/// Set by BuildMain. ScreenPoint projects through its Camera, and HudLine and Return read or
	/// set whether it is active.
	/// </summary>
	public static GameObject TripleGame;
	/// <summary>
	/// The TripleGameUI that BuildMain adds to the HUD root; Press, HudText and HudLine find HUD
	/// parts under its transform.
	/// </summary>
	public static TripleGameUI Hud;
	/// <summary>
	/// Each name is registered as an asset of the same shape: a collider root with an animated
	/// "model" child.
	/// </summary>
	static string[] _blockPrefabs = { "BlockBlue", "BlockGreen", "BlockLightBlue", "BlockPurple", "BlockRed", "BlockYellow", "BlockCross", "rainbow", "BlockBoom", "flower", "BlockBlack" };

	/// <summary>
	/// The lambdas run only when the host asks for that scene or asset. The foreach variable is
	/// fresh on each pass (C# 5 and later), so each block factory keeps its own name.
	/// </summary>
	public static void Register() {
		EngineHost.RegisterScene("logo", () => Node("Logo", null, typeof(LogoScene)));
		EngineHost.RegisterScene("main", BuildMain);
		foreach (string name in _blockPrefabs) {
			EngineHost.RegisterAsset("prefabs/triple_game/" + name, () => {
				GameObject block = Node(name, null, typeof(BoxCollider));
				// A 0.22 cube, the same spacing that BoardTests.InPlace expects between cells.
				block.GetComponent<BoxCollider>().size = new Vector3(0.22f, 0.22f, 0.22f);
				Node("model", block, typeof(Animation), typeof(AnimationContrller));
				return block;
			});
		}
		EngineHost.RegisterAsset("prefabs/triple_game/xiang-b", () => {
			GameObject box = Node("xiang-b", null, typeof(Animation));
			// The collider sits on the child "box", and ClickBox clicks GetChild(0) of a box,
			// which is this child.
			Node("box", box, typeof(BoxCollider)).GetComponent<BoxCollider>().size = new Vector3(0.25f, 0.25f, 0.25f);
			return box;
		});
		EngineHost.RegisterAsset("prefabs/guai1/guai1", () => {
			GameObject monster = Node("guai1", null, typeof(Animation), typeof(RoleController));
			GameObject bar = Node("BloodBar", monster, typeof(BloodBar));
			// The blood bar's mask and the monster's bloodBar link are wired by hand, so the
			// prefab comes out already connected.
			bar.GetComponent<BloodBar>()._mask = Node("mask", bar);
			monster.GetComponent<RoleController>().bloodBar = bar;
			return monster;
		});
		EngineHost.RegisterAsset("effects/zidan/zd", () => Node("zd", null, typeof(Monsterbullet)));
		EngineHost.RegisterAsset("prefabs/bullet/monsterbullet", () => Node("monsterbullet", null, typeof(Monsterbullet)));
	}

	/// <summary>
	/// Walks the path one segment at a time, reusing a child that already has that name and
	/// creating a missing one. Only the last segment gets the given components. For example,
	/// Node("TopRight/Name", ui, Text) after the portrait call reuses TopRight and adds Name with a
	/// Text. If the last segment already exists, it is returned unchanged and no components are
	/// added.
	/// </summary>
	static GameObject Node(string path, GameObject parent, params Type[] components) {
		string[] names = path.Split('/');
		for (int i = 0; i < names.Length; i++) {
			// With no parent there is nothing to search, so a root-level name is created anew on
			// every call, never reused.
			Transform child = parent != null ? parent.transform.FindChild(names[i]) : null;
			if (child == null) {
				Type[] own = i == names.Length - 1 ? components : new Type[0];
				GameObject go = new GameObject(names[i], parent != null && parent.transform is RectTransform ? own.Append(typeof(RectTransform)).ToArray() : own);
				// Passing false keeps the new node's local values as they are rather than
				// preserving a world position.
				go.transform.SetParent(parent != null ? parent.transform : null, false);
				parent = go;
			} else {
				parent = child.gameObject;
			}
		}
		return parent;
	}

	/// <summary>
	/// The names "HomeSpace/TripleGame(Clone)/BlockBoard" must stay as they are, because Board()
	/// and the tests find the board by that exact path.
	/// </summary>
	static void BuildMain() {
		GameObject home = Node("HomeSpace", null);
		TripleGame = Node("TripleGame(Clone)", home, typeof(Camera));
		TripleGame.tag = "tripGame";
		TripleGame.transform.localPosition = new Vector3(12f, -2.43f, 2.9f);
		GameObject board = Node("BlockBoard", TripleGame, typeof(Logic));
		board.transform.localPosition = new Vector3(-1f, -1.6f, 3f);
		Logic logic = board.GetComponent<Logic>();
		logic._effectLayer = Node("EffectLayer", TripleGame).transform;
		logic.blackBg = Node("blackBg", TripleGame, typeof(MeshRenderer));
		Node("Plot", null, typeof(Plot));

		GameObject uiCamera = Node("UICamera", null, typeof(Camera));
		uiCamera.tag = "UICamera";
		uiCamera.transform.localPosition = new Vector3(0f, 0f, -10f);
		GameObject canvas = Node("Canvas", null, typeof(RectTransform), typeof(Canvas));
		canvas.tag = "UIRoot";
		canvas.GetComponent<Canvas>().worldCamera = uiCamera.GetComponent<Camera>();
		GameObject ui = Node("TripleUI/TripleUI(Clone)", canvas);
		ui.tag = "tripGameObj";
		Node("TopRight/Portrait/PortraitImg", ui, typeof(Image));
		Node("TopRight/Name", ui, typeof(Text));
		Node("TopRight/Money", ui, typeof(Text));
		Node("BottomLeft/Back", ui, typeof(Image), typeof(Button), typeof(BtnClickEffect));
		Node("BottomLeft/Back/Tips", ui, typeof(Image)).SetActive(false);
		Node("BottomRight/Bottle", ui, typeof(Image), typeof(Button), typeof(BtnClickEffect));
		GameObject rainbowBegin = Node("RainbowBeginEffect", ui);
		// The countdown children start inactive, and then their parent is hidden as well.
		foreach (string name in new string[] { "fashech", "Countdown_1", "Countdown_2", "Countdown_3" }) {
			Node(name, rainbowBegin).SetActive(false);
		}
		rainbowBegin.SetActive(false);
		Node("Stamina/Bar", ui, typeof(SpriteRenderer)).GetComponent<RectTransform>().sizeDelta = new Vector2(200f, 20f);
		Node("Stamina/Bar_rainbow", ui).SetActive(false);
		Node("Stamina/BarMask", ui, typeof(SpriteRenderer));
		Node("Stamina/CountDown", ui, typeof(Text));
		Node("Stamina/txtNum", ui, typeof(Text));
		Node("RainbowEffect/RainbowTime", ui, typeof(Text));
		Node("RainbowEffect", ui).SetActive(false);
		Node("TopLeft/Gold/txtMoney", ui, typeof(Text));
		for (int i = 1; i <= 3; i++) {
			// Three shield icons along the top, at x = -2.1, -1.7 and -1.3.
			Node("TopLeft/Shield/Shield_" + i, ui, typeof(Image)).transform.localPosition = new Vector3(-2.5f + 0.4f * i, 4.5f, 0f);
		}
		Node("Rainbow", ui, typeof(Image));
		Node("Effect", ui);
		Node("Top", ui);
		Node("Box", ui);
		// Added only after the HUD children exist, and before the tip fields below are filled in.
		Hud = ui.AddComponent<TripleGameUI>();
		Node("TipsGold", ui, typeof(Image)).SetActive(false);
		Hud._tipsGoldText = Node("TipsGold/Text", ui, typeof(Text)).GetComponent<Text>();
		Hud._tipsPowerText = Node("TipsPower/Text", ui, typeof(Text)).GetComponent<Text>();
		Hud._tipsCombo = Node("TipsCombo", ui, typeof(Image)).GetComponent<Image>();
		Hud._tipsCombo.gameObject.SetActive(false);
		// The order is the index: 0 is Attack and 4 is Gold, so playEventTipsAnimation(4, ...)
		// shows EventTips/Gold.
		Hud.eventTips = new string[] { "Attack", "Shield", "Steal", "Stamina", "Gold" }.Select(name => Node("EventTips/" + name, ui, typeof(Text))).ToArray();
		foreach (GameObject tip in Hud.eventTips) {
			tip.SetActive(false);
		}
	}

	/// <summary>
	/// Calls Lua's require on every use. Because require caches its module, the same registry
	/// table, and so the same "player" table, comes back each time.
	/// </summary>
	public static LuaTable Player() {
		LuaTable registry = AppFacade.Instance.GetManager<LuaManager>("LuaManager").CallFunction("require", "wrap.registry")[0] as LuaTable;
		return registry["player"] as LuaTable;
	}

	// key=value as the server's login would give it: true/false, a number, or a comma list of numbers.
	public static void SetPlayer(string setting) {
		// Splits only at the first '=', so the value may itself contain '='. A setting with no '='
		// throws IndexOutOfRangeException at kv[1].
		string[] kv = setting.Split(new char[] { '=' }, 2);
		bool flag;
		int number;
		// The parses are tried in order: bool.TryParse ignores case, so "True" is a bool, and
		// "2500" becomes an int.
		if (bool.TryParse(kv[1], out flag)) {
			Player()[kv[0]] = flag;
		} else if (int.TryParse(kv[1], out number)) {
			Player()[kv[0]] = number;
		} else {
			// Any other value is wrapped in a Lua table constructor and evaluated, so "1,2,3"
			// becomes the table {1, 2, 3}.
			LuaFunction list = AppFacade.Instance.GetManager<LuaManager>("LuaManager").CallFunction("load", "return {" + kv[1] + "}")[0] as LuaFunction;
			Player()[kv[0]] = list.Call()[0];
		}
	}

	/// <summary>
	/// Null when the main scene has not been built or the board is gone.
	/// </summary>
	static Transform Board() {
		GameObject board = GameObject.Find("HomeSpace/TripleGame(Clone)/BlockBoard");
		return board != null ? board.transform : null;
	}

	public static Block BlockAt(int x, int y) {
		Transform board = Board();
		// A block's name is "Block_" plus x*10+y, so (3,2) looks for Block_32. The result is null
		// when there is no board, no such child or no Block on it.
		Transform block = board != null ? board.FindChild("Block_" + (x * 10 + y)) : null;
		return block != null ? block.GetComponent<Block>() : null;
	}

	static Vector3 ScreenPoint(Transform target) {
		return TripleGame.GetComponent<Camera>().WorldToScreenPoint(target.position);
	}

	/// <summary>
	/// Presses at the block's screen point, moves 40 pixels and releases. Any dir other than
	/// "left", "right" or "above" moves downward. The result is false only when no block is there;
	/// true does not mean the game accepted the move.
	/// </summary>
	public static bool Drag(int x, int y, string dir) {
		Block block = BlockAt(x, y);
		if (block == null) {
			return false;
		}
		Vector3 from = ScreenPoint(block.transform);
		Vector3 step = dir == "left" ? new Vector3(-40f, 0f, 0f) : dir == "right" ? new Vector3(40f, 0f, 0f) : dir == "above" ? new Vector3(0f, 40f, 0f) : new Vector3(0f, -40f, 0f);
		EngineHost.MouseDown(from);
		EngineHost.MouseMove(from + step);
		EngineHost.MouseUp(from + step);
		return true;
	}

	public static bool ClickBox() {
		Transform board = Board();
		if (board == null) {
			return false;
		}
		Transform box = null;
		for (int i = 0; i < board.childCount; i++) {
			Transform child = board.GetChild(i);
			// Picks the "xiang-" child with the largest x scale. On a tie the first one found is
			// kept.
			if (child.name.StartsWith("xiang-") && (box == null || child.localScale.x > box.localScale.x)) {
				box = child;
			}
		}
		if (box == null) {
			return false;
		}
		Vector3 point = ScreenPoint(box.GetChild(0));
		EngineHost.MouseDown(point);
		EngineHost.MouseUp(point);
		return true;
	}

	public static void Press(string button) {
		// "back" presses the Back button, and any other value presses Bottle, the button the tests
		// call "shop".
		EngineHost.Click(Hud.transform.FindChild(button == "back" ? "BottomLeft/Back" : "BottomRight/Bottle").gameObject);
	}

	public static void Return() {
		TripleGame.SetActive(true);
	}

	static string HudText(string path) {
		Transform t = Hud.transform.FindChild(path);
		// An inactive part reads as "-". A missing path throws NullReferenceException.
		return t.gameObject.activeInHierarchy ? t.GetComponent<Text>().text : "-";
	}

	public static string HudLine() {
		int shields = 0;
		for (int i = 1; i <= 3; i++) {
			Sprite sprite = Hud.transform.FindChild("TopLeft/Shield/Shield_" + i).GetComponent<Image>().sprite;
			// A shield counts only while its image shows the sprite named "icon_003".
			shields += sprite != null && sprite.name == "icon_003" ? 1 : 0;
		}
		// Gives, for example, "gold 2,500 | stamina 50/50 | - | shields 2 | cash king Cash King
		// 1,234,567", where "-" is the hidden countdown. " | (game hidden)" is added while
		// TripleGame is inactive.
		return string.Format("gold {0} | stamina {1} | {2} | shields {3} | cash king {4} {5}{6}", HudText("TopLeft/Gold/txtMoney"), HudText("Stamina/txtNum"),
			HudText("Stamina/CountDown"), shields, HudText("TopRight/Name"), HudText("TopRight/Money"), TripleGame.activeSelf ? "" : " | (game hidden)");
	}
}
