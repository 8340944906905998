/*
 * Tests the monster and treasure box flow. Eliminations fire bullets at the monster, and its blood
 * mask tracks _totalScore against nextBoxScore. Reaching that score kills the monster and leaves a
 * box named "xiang-n", which a click opens to pay an award. ServerAwards replaces the Lua server's
 * RequestOpenBox so that the award is fixed.
 */
using LuaFramework;
using LuaInterface;
using UnityEngine;
using Xunit;

public class BoxTests
{
	// (4,9) right makes a line of three in column 5, rows 7 to 9.
	public static string Board = Play.Board("23416123", "61231561", "45611345", "23456123", "61234561", "45612345", "23456123", "61234561", "45612345");

	/// <summary>
	/// Throws NullReferenceException when no monster exists, because Find returns null.
	/// </summary>
	static Transform Monster() { return GameObject.Find("HomeSpace/TripleGame(Clone)/BlockBoard/guai1(Clone)").transform; }

	static void ServerAwards(int eventId, int value) {
		LuaManager lua = AppFacade.Instance.GetManager<LuaManager>("LuaManager");
		LuaTable server = lua.CallFunction("require", "server")[0] as LuaTable;
		// The loaded chunk is called once to get the inner function, which is stored in the module
		// table. For 1005 and 5000 that function returns {event = 1005, value = 5000}.
		server["RequestOpenBox"] = (lua.CallFunction("load", "return function() return {event = " + eventId + ", value = " + value + "} end")[0] as LuaFunction).Call()[0];
	}

	[Fact]
	public void EliminationsShootTheMonsterAndItsBloodFollowsTheScore() {
		Logic logic = Play.Start("newbee=false", Board);
		Transform monster = Monster();
		bool shot = false;
		MainScene.Drag(4, 9, "right");
		for (int i = 0; i < 60; i++) {
			EngineHost.Frame();
			shot |= GameObject.Find("HomeSpace/TripleGame(Clone)/BlockBoard/zd(Clone)") != null;
		}
		Assert.True(shot);
		Assert.True(monster.GetComponent<Animation>().IsPlaying("aida"));
		Play.RunUntil(() => logic.enableToTouch && !logic.ForbiddenInput, 10f);
		EngineHost.Run(3f);
		Transform mask = monster.FindChild("BloodBar/mask");
		// For a score of 300 against 3000, the mask sits at 0.032 + 0.2168 * 0.1 = 0.05368.
		Assert.Equal(0.032f + 0.2168f * logic._totalScore / logic.nextBoxScore, mask.localPosition.x, 4);
		Assert.True(logic._totalScore >= 300);
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void TheScoreWinsABoxThatOpensWithAClickAndPlaysTheAward() {
		// Starting at 2900, the 300 or more from this move passes 3000 and wins a box.
		Logic logic = Play.Start("newbee=false", "game_score=2900", Board);
		ServerAwards(1005, 5000);
		Transform monster = Monster();
		MainScene.Drag(4, 9, "right");
		EngineHost.Run(1.5f);
		Assert.True(monster.GetComponent<Animation>().IsPlaying("dead"));
		Transform box = GameObject.Find("HomeSpace/TripleGame(Clone)/BlockBoard/xiang-1").transform;
		Assert.True(Play.RunUntil(() => logic.enableToTouch, 15f));
		Assert.Equal(3f, box.localScale.x, 3);
		Assert.Equal(System.Convert.ToInt32(MainScene.Player()["game_score"]) - 3000, logic._totalScore);
		// A destroyed object compares equal to null, and a new monster has replaced it.
		Assert.True(monster == null);
		Assert.NotNull(Monster());
		Assert.True(MainScene.ClickBox());
		Assert.True(box.GetComponent<Animation>().IsPlaying("open"));
		EngineHost.Run(4f);
		Assert.True(box == null);
		int gold = System.Convert.ToInt32(MainScene.Player()["gold"]);
		// Gold is the starting 1000, plus the points scored since 2900, plus the 5000 award.
		Assert.Equal(1000 + (System.Convert.ToInt32(MainScene.Player()["game_score"]) - 2900) + 5000, gold);
		Assert.StartsWith("gold " + ixteria.FormatMoney.convert(gold), MainScene.HudLine());
		Assert.False(logic.ForbiddenInput);
		Assert.True(MainScene.Drag(4, 8, "above"));
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void BoxesWonTogetherOpenOneAfterAnother() {
		// A saved 6000 holds two 3000-point boxes, leaving a score of 0. Two 100 awards bring gold
		// from 1000 to 1200.
		Logic logic = Play.Start("newbee=false", "game_score=6000");
		ServerAwards(1005, 100);
		EngineHost.Run(3f);
		Assert.Equal(0, logic._totalScore);
		Assert.NotNull(GameObject.Find("HomeSpace/TripleGame(Clone)/BlockBoard/xiang-2"));
		Assert.True(MainScene.ClickBox());
		EngineHost.Run(5f);
		Assert.Null(GameObject.Find("HomeSpace/TripleGame(Clone)/BlockBoard/xiang-1"));
		Assert.True(MainScene.ClickBox());
		EngineHost.Run(5f);
		Assert.Null(GameObject.Find("HomeSpace/TripleGame(Clone)/BlockBoard/xiang-2"));
		Assert.Equal(1200, System.Convert.ToInt32(MainScene.Player()["gold"]));
		Assert.True(logic.enableToTouch);
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void EachAwardDoesWhatTheServerSays() {
		Logic logic = Play.Start("newbee=false", "stamina=40");
		// Shield and stamina awards: stamina goes from 40 to 50 and the shield count ends at 2.
		// Awards 1002 and 1001 then leave for other scenes and hide the game.
		logic.GetAward(1003, 1);
		logic.GetAward(1004, 10);
		EngineHost.Run(7f);
		Assert.Equal(2, System.Convert.ToInt32(MainScene.Player()["shield"]));
		Assert.Equal(50, System.Convert.ToInt32(MainScene.Player()["stamina"]));
		Assert.Contains("shields 2", MainScene.HudLine());
		logic.GetAward(1002, 0);
		EngineHost.Run(5f);
		Assert.Equal("steal", Play.Lua("ui.sceneManager", "scene"));
		Assert.False(MainScene.TripleGame.activeSelf);
		MainScene.Return();
		EngineHost.Run(5f);
		logic.GetAward(1001, 0);
		EngineHost.Run(3f);
		Assert.Equal("attackscene", Play.Lua("ui.cloud", "scene"));
		Assert.False(MainScene.TripleGame.activeSelf);
		Assert.Empty(Play.Errors);
	}
}
