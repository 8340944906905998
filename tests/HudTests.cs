/*
 * Tests the HUD and the Lua-facing calls. Back and Bottle hide the game and Return shows it again.
 * CallLuaUtil messages change gold, shields, a shake and whether input is allowed. Tips, combo
 * sprites and the rainbow countdown appear and time out. Move reports whether a drag really
 * counted by checking whether stamina dropped.
 */
using System;
using LuaFramework;
using LuaInterface;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HudTests
{
	// No line; one move: column 3, row 1 up.
	static string Board = Play.Board("12341234", "34123412", "12341234", "34123412", "12341234", "34123412", "12341234", "34123412", "11531234");

	static LuaTable Msg(string fields) {
		// Evaluates the fields as a Lua table constructor, so "" gives an empty table.
		return (AppFacade.Instance.GetManager<LuaManager>("LuaManager").CallFunction("load", "return {" + fields + "}")[0] as LuaFunction).Call()[0] as LuaTable;
	}

	static bool Move() {
		int stamina = Convert.ToInt32(MainScene.Player()["stamina"]);
		MainScene.Drag(3, 1, "above");
		EngineHost.Run(3f);
		// True only if the drag used up stamina, that is, it counted as a move.
		return Convert.ToInt32(MainScene.Player()["stamina"]) < stamina;
	}

	static GameObject Hud(string path) {
		return MainScene.Hud.transform.FindChild(path).gameObject;
	}

	static string HudText(string path) {
		return Hud(path).GetComponent<Text>().text;
	}

	[Fact]
	public void BackAndShopHideTheGameAndReturnShowsIt() {
		Play.Start("newbee=false", Board);
		MainScene.Press("back");
		Assert.False(MainScene.TripleGame.activeSelf);
		Assert.Equal("island", Play.Lua("ui.sceneManager", "scene"));
		MainScene.Return();
		EngineHost.Run(4f);
		MainScene.Press("shop");
		Assert.False(MainScene.TripleGame.activeSelf);
		Assert.Equal(true, Play.Lua("ui.shop", "active"));
		MainScene.Return();
		EngineHost.Run(4f);
		for (int i = 0; i < 72; i++) {
			Assert.True(MainScene.BlockAt(i % 8 + 1, i / 8 + 1).gameObject.activeInHierarchy);
		}
		Assert.True(Move());
	}

	[Fact]
	public void LuaSideCallsReachTheGame() {
		Play.Start("newbee=false", Board);
		CallLuaUtil lua = CallLuaUtil.GetInstance();
		lua.CastleTip(Msg("value = true"));
		Assert.True(Hud("BottomLeft/Back/Tips").activeSelf);
		MainScene.SetPlayer("gold=5000");
		MainScene.SetPlayer("shield=3");
		lua.RefreshGold(Msg(""));
		lua.RefreshShield(Msg(""));
		Assert.Equal("5,000", HudText("TopLeft/Gold/txtMoney"));
		Assert.Contains("shields 3", MainScene.HudLine());
		Vector3 home = MainScene.TripleGame.transform.localPosition;
		lua.TripleGameShake(Msg(""));
		float moved = 0f;
		// Over 40 frames the board must move more than 0.05 from home and then end exactly back at
		// home.
		for (int i = 0; i < 40; i++) {
			EngineHost.Frame();
			moved = Math.Max(moved, (MainScene.TripleGame.transform.localPosition - home).magnitude);
		}
		Assert.True(moved > 0.05f);
		Assert.Equal(home, MainScene.TripleGame.transform.localPosition);
		// While input is forbidden, a drag uses no stamina and the shop press leaves the game
		// showing.
		lua.ForbidTripleGame(Msg("isForbid = true"));
		Assert.False(Move());
		MainScene.Press("shop");
		Assert.True(MainScene.TripleGame.activeSelf);
		Assert.Null(Play.Lua("ui.shop", "active"));
		lua.ForbidTripleGame(Msg("isForbid = false"));
		Assert.True(Move());
		lua.BackToCity(Msg(""));
		Assert.False(MainScene.TripleGame.activeSelf);
	}

	[Fact]
	public void TipsShowThenHide() {
		Play.Start("newbee=false");
		TripleGameUI hud = MainScene.Hud;
		hud.playEventTipsAnimation(4, 12345);
		hud.PopTipsGoldFull();
		hud.CheckComboTips(1);
		Assert.False(hud._tipsCombo.gameObject.activeSelf);
		for (int combo = 2; combo < 8; combo++) {
			hud.CheckComboTips(combo);
			// combo/2 picks the sprite: combos 2 and 3 show ysz_001, 4 and 5 show ysz_002, and 6
			// and 7 show ysz_003.
			Assert.Equal("ysz_00" + combo / 2, hud._tipsCombo.sprite.name);
		}
		Assert.True(hud._tipsCombo.gameObject.activeSelf);
		Assert.Equal("12,345", HudText("EventTips/Gold"));
		Assert.True(Hud("EventTips/Gold").activeSelf);
		Assert.True(Hud("TipsGold").activeSelf);
		// The gold event tip is gone after 1.1 seconds. The gold-full tip is gone by 1.6 seconds
		// and is reset to local position zero.
		EngineHost.Run(1.1f);
		Assert.False(Hud("EventTips/Gold").activeSelf);
		EngineHost.Run(0.5f);
		Assert.False(Hud("TipsGold").activeSelf);
		Assert.Equal(Vector3.zero, Hud("TipsGold").transform.localPosition);
		Assert.False(hud._tipsCombo.gameObject.activeSelf);
	}

	[Fact]
	public void RainbowCountsDownThenRunsItsTime() {
		Play.Start("newbee=false");
		MainScene.Hud.ShowBeginRainbowEffect();
		EngineHost.Run(0.5f);
		// One countdown image each second (3, 2, 1), followed by a 20-second rainbow during which
		// stamina shows MAX.
		for (int n = 3; n > 0; n--) {
			Assert.True(Hud("RainbowBeginEffect/Countdown_" + n).activeSelf);
			EngineHost.Run(1f);
		}
		Assert.False(Hud("RainbowBeginEffect").activeSelf);
		Assert.Equal("MAX", HudText("Stamina/txtNum"));
		Assert.Equal("00:20", HudText("RainbowEffect/RainbowTime"));
		EngineHost.Run(11f);
		Assert.Equal("00:09", HudText("RainbowEffect/RainbowTime"));
		EngineHost.Run(9f);
		Assert.False(Hud("RainbowEffect").activeSelf);
		Assert.True(Hud("Stamina/Bar").activeSelf);
		Assert.Equal("50/50", HudText("Stamina/txtNum"));
	}

	[Fact]
	public void HudPartsAndButtonsTurnOffAndOn() {
		Play.Start("newbee=false");
		// With the buttons disabled, neither press hides the game. Once they are enabled again,
		// the presses hide it.
		foreach (bool on in new bool[] { false, true }) {
			MainScene.Hud.SetTopActive(on);
			MainScene.Hud.ShowBox(on);
			MainScene.Hud.SetButtonEnabled(on);
			Assert.Equal(on, Hud("Top").activeSelf);
			Assert.Equal(on, Hud("Box").activeSelf);
			MainScene.Press("shop");
			MainScene.Press("back");
			Assert.Equal(!on, MainScene.TripleGame.activeSelf);
		}
	}

	[Fact]
	public void MoneyIsGroupedAndAMoveSounds() {
		Play.Start("newbee=false", Board);
		Assert.Equal("1,000", HudText("TopLeft/Gold/txtMoney"));
		Assert.Equal("1,234,567", HudText("TopRight/Money"));
		Move();
		Assert.Contains("[audio] Match", Play.Log);
	}
}
