/*
 * Tests single game scripts one at a time: each test builds a small GameObject tree by hand,
 * advances frames with EngineHost.Run, and then checks transforms, log lines or written files.
 * Fresh resets the engine and sends every log message into Play.Log, while two tests boot the
 * whole game through Play.Start. Node is the shared builder for child objects. Some tests change
 * process-wide state, such as the current culture, Screen.width and the working directory, and put
 * back the culture and directory before asserting.
 */
using System;
using System.Globalization;
using System.IO;
using LuaInterface;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class ScriptTests
{
	/// <summary>
	/// Unlike Play.Start, loads no scene, leaves Play.Errors alone and logs every message type into
	/// Play.Log.
	/// </summary>
	static void Fresh() {
		EngineHost.Reset();
		Play.Log.Clear();
		Application.logMessageReceived = (text, stack, type) => Play.Log.Add(text);
	}

	/// <summary>
	/// SetParent with worldPositionStays false keeps the child's local transform, so a
	/// localPosition set later is relative to the parent.
	/// </summary>
	static GameObject Node(string name, GameObject parent, params Type[] components) {
		GameObject go = new GameObject(name, components);
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	[Fact]
	public void EffectsAreMadeShownHiddenRemoved() {
		Fresh();
		AnimationContrller effects = new GameObject("model", typeof(Animation), typeof(AnimationContrller)).GetComponent<AnimationContrller>();
		CultureInfo culture = CultureInfo.CurrentCulture;
		// The German culture writes decimals with a comma, so this checks that "0.5,1,0" in the
		// spec is read the same in any culture; the culture is restored at once.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		effects.createFBXEffect("effects/star|0.5,1,0|1");
		CultureInfo.CurrentCulture = culture;
		effects.createFBXEffect("effects/ring|0,0,0|2");
		// Children come in creation order, and the number after the last bar is the id that hide,
		// show and remove take.
		Transform star = effects.transform.GetChild(0);
		Transform ring = effects.transform.GetChild(1);
		Assert.Equal(new Vector3(0.5f, 1f, 0f), star.localPosition);
		effects.hideEffect(2);
		Assert.False(ring.gameObject.activeSelf);
		Assert.True(star.gameObject.activeSelf);
		effects.showEffect(2);
		Assert.True(ring.gameObject.activeSelf);
		effects.removeEffect(2);
		// Removal only shows after a frame runs; Unity's overloaded == makes a destroyed Transform
		// compare equal to null.
		EngineHost.Run(0.1f);
		Assert.True(ring == null && star != null);
		effects.removeAllEffect();
		EngineHost.Run(0.1f);
		Assert.Equal(0, effects.transform.childCount);
	}

	[Fact]
	public void HudBackButtonShrinksWhilePressed() {
		Play.Start("newbee=false");
		BtnClickEffect back = MainScene.Hud.transform.FindChild("BottomLeft/Back").GetComponent<BtnClickEffect>();
		back.OnPointerDown(new PointerEventData());
		// After half a second the press has scaled the button to 0.8, and after release it is back
		// to one within 0.2 seconds.
		EngineHost.Run(0.5f);
		Assert.Equal(new Vector3(0.8f, 0.8f, 0.8f), back.transform.localScale);
		back.OnPointerUp(new PointerEventData());
		EngineHost.Run(0.2f);
		Assert.Equal(Vector3.one, back.transform.localScale);
	}

	[Fact]
	public void LayoutScriptsFitChildrenAndScreen() {
		Fresh();
		GameObject list = new GameObject("List", typeof(RectTransform), typeof(LayoutElement));
		foreach (float height in new float[] { 30f, 50f, 100f }) {
			((RectTransform)Node("Item", list, typeof(RectTransform)).transform).sizeDelta = new Vector2(200f, height);
		}
		// The third item is switched off before the stretch component is added.
		list.transform.GetChild(2).gameObject.SetActive(false);
		VerticalStretchElement stretch = list.AddComponent<VerticalStretchElement>();
		stretch.spacing = 10;
		stretch.element = list.GetComponent<LayoutElement>();
		GameObject page = new GameObject("Page");
		new GameObject("Adapter").AddComponent<screenAdapter>().pages = new GameObject[] { page };
		Screen.width = 852;
		EngineHost.Run(0.1f);
		// No frame runs after this, so the page scale checked below is the one worked out while
		// the width was 852.
		Screen.width = 640;
		Assert.Equal(100f, ((RectTransform)list.transform).sizeDelta.y);
		Assert.Equal(100f, stretch.element.minHeight);
		Assert.Equal(new Vector2(0.7f, 0.7f), (Vector2)page.transform.localScale);
	}

	[Fact]
	public void PanelsAndTheirButtons() {
		Fresh();
		GameObject logView = new GameObject("LogView");
		// UnityTest sits on the parent; clicking its logBtn child must show the object named
		// LogView.
		GameObject logBtn = Node("logBtn", new GameObject("Debug", typeof(UnityTest)), typeof(Button));
		GameObject settings = new GameObject("Settings");
		credits panel = settings.AddComponent<credits>();
		panel.settingObj = settings;
		Text bubble = Node("Bubble", settings, typeof(Text)).GetComponent<Text>();
		settings.AddComponent<scriptTexttest>().bubbleText = bubble;
		EngineHost.Run(0.1f);
		Assert.Contains("Thanks for using fonts", bubble.text);
		Assert.False(logView.activeSelf);
		EngineHost.Click(logBtn);
		Assert.True(logView.activeSelf);
		panel.onClickUrl();
		// The host records an opened URL as a log line, which is what this checks.
		Assert.Contains("[Application] open http://www.game-studio.example", Play.Log);
		panel.onClickClose();
		Assert.Contains("[audio] ClosePanel", Play.Log);
		Assert.False(settings.activeSelf);
	}

	[Fact]
	public void TempMoveFollowsAndEventTrigerFiresOnce() {
		Fresh();
		GameObject leader = new GameObject("1");
		GameObject follower = new GameObject("Follower", typeof(EventTriger));
		follower.GetComponent<EventTriger>().actionObj = leader.transform;
		follower.transform.position = new Vector3(1f, 2f, 0f);
		// With the leader at the origin, the follower's offset is (1,2,0), so moving the leader to
		// (-3,1,0) should bring the follower to (-2,3,0).
		follower.AddComponent<tempMove>().obj = leader;
		EngineHost.Run(0.1f);
		leader.transform.position = new Vector3(-3f, 1f, 0f);
		EngineHost.Run(0.1f);
		Assert.Equal(new Vector3(-2f, 3f, 0f), follower.transform.position);
		Assert.Equal("0", leader.name);
		// The rename from "1" to "0" and exactly one logged line show that the trigger fired only
		// once.
		Assert.Equal(new string[] { "更新三消" }, Play.Log);
	}

	[Fact]
	public void Bullet2ArcsToItsTargetAndHurtsIt() {
		Play.Start("newbee=false")._totalScore = 1500;
		Transform board = MainScene.TripleGame.transform.FindChild("BlockBoard");
		GameObject monster = board.FindChild("guai1(Clone)").gameObject;
		GameObject bullet = Node("bullet", board.gameObject);
		// Starting 1.5 to the left of the monster lets the check at 0.4 seconds catch the bullet
		// in mid-arc, above the monster.
		bullet.transform.localPosition = monster.transform.localPosition + new Vector3(-1.5f, 0f, 0f);
		bullet.AddComponent<Monsterbullet2>().target = monster;
		EngineHost.Run(0.4f);
		Assert.True(bullet.transform.position.y > monster.transform.position.y + 0.3f);
		EngineHost.Run(1.5f);
		Assert.True(bullet == null);
		Assert.True(monster.GetComponent<Animation>().IsPlaying("aida"));
		Assert.Contains("[audio] Monster", Play.Log);
		// The expected mask x is 0.032 plus half of 0.2168, which is 0.1404, compared to four
		// decimal places.
		Assert.Equal(0.032f + 0.2168f * 0.5f, monster.transform.FindChild("BloodBar/mask").localPosition.x, 4);
	}

	/// <summary>
	/// Walks nested tables key by key; a missing key yields null and the next index throws.
	/// </summary>
	static Vector3 Read(LuaTable t, params string[] path) {
		foreach (string key in path) {
			t = t[key] as LuaTable;
		}
		return new Vector3(Convert.ToSingle(t["x"]), Convert.ToSingle(t["y"]), Convert.ToSingle(t["z"]));
	}

	[Fact]
	public void ExportIslandWritesTheIslandsChildrenAndQuits() {
		Fresh();
		string root = Directory.CreateTempSubdirectory().FullName;
		string tmpl = Path.Combine(root, "Assets/Scripts/tmpl");
		Directory.CreateDirectory(tmpl);
		// The exporter works from the current directory, so the castle template is copied into a
		// temporary copy of the Assets layout.
		File.Copy(Path.Combine(AppContext.BaseDirectory, "../../../../src/Assets/Scripts/tmpl/castle.lua"), Path.Combine(tmpl, "castle.lua"));
		GameObject steal = new GameObject("Steal");
		Transform castle = Node("chengbao_1", steal).transform;
		castle.localPosition = new Vector3(1.5f, -2.1f, 0.3f);
		castle.localEulerAngles = new Vector3(0f, 90f, 0f);
		Node(".mark", steal);
		GameObject owner = new GameObject("Owner");
		Node("tree", owner).transform.localPosition = Vector3.up;
		ExportIsland export = steal.AddComponent<ExportIsland>();
		export.steal = steal.transform;
		export.islands = new ExportIsland.IslandNode[] { new ExportIsland.IslandNode { name = "island_1", owner = owner.transform } };
		string cwd = Directory.GetCurrentDirectory();
		// The working directory points at the temporary root only for the first frame, when the
		// export runs.
		Directory.SetCurrentDirectory(root);
		EngineHost.Run(0.1f);
		Directory.SetCurrentDirectory(cwd);
		float time = Time.time;
		EngineHost.Run(1f);
		// Time.time not moving over another second shows the export made the host quit.
		Assert.Equal(time, Time.time);
		LuaTable islands = new LuaState().DoString(File.ReadAllText(Path.Combine(tmpl, "island.lua")))[0] as LuaTable;
		Directory.Delete(root, true);
		Assert.Equal(castle.localPosition, Read(islands, "steal", "chengbao_1", "position"));
		Assert.Equal(castle.localEulerAngles, Read(islands, "steal", "chengbao_1", "euler"));
		Assert.Equal(castle.localScale, Read(islands, "steal", "chengbao_1", "scale"));
		Assert.Equal(Vector3.up, Read(islands, "island_1", "owner", "tree", "position"));
		// The child whose name starts with a dot is left out of the export.
		Assert.Null((islands["steal"] as LuaTable)[".mark"]);
	}
}
