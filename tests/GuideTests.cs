/*
 * Tests a player with no settings, who gets the scripted guide board. Only the guided swap
 * advances the Lua guide's step counter. After the third step a box appears, and clicking it ends
 * the guide by setting newbee to false.
 */
using System;
using UnityEngine;
using Xunit;

public class GuideTests
{
	/// <summary>
	/// Calls the Lua guide's GetCurStep and converts its first result to an int.
	/// </summary>
	static int Step() { return Convert.ToInt32(((LuaInterface.LuaFunction)Play.Lua("guide.guide", "GetCurStep")).Call()[0]); }

	[Fact]
	public void ANewPlayerPlaysTheGuideThenTheNormalGame() {
		Logic logic = Play.Start();
		Assert.Equal(BlockType.BT_BLOCK_BLUE, MainScene.BlockAt(4, 9).blockType);
		Assert.Equal(BlockType.BT_BLOCK_YELLOW, MainScene.BlockAt(5, 9).blockType);
		// A move the guide does not ask for: the block at (4,8) keeps its type and the step stays
		// at 1.
		MainScene.Drag(4, 8, "right");
		EngineHost.Run(2f);
		Assert.Equal(BlockType.BT_BLOCK_LIGHTBLUE, MainScene.BlockAt(4, 8).blockType);
		Assert.Equal(1, Step());

		MainScene.Drag(4, 9, "right");
		EngineHost.Run(3f);
		Assert.Equal(2, Step());
		Assert.Equal(1000, logic._totalScore);
		Assert.Equal(BlockType.BT_BLOCK_GREEN, MainScene.BlockAt(5, 7).blockType);
		Assert.Equal(BlockType.BT_BLOCK_BLUE, MainScene.BlockAt(5, 8).blockType);
		Assert.Equal(BlockType.BT_BLOCK_BLUE, MainScene.BlockAt(5, 9).blockType);
		Assert.Equal(49, Convert.ToInt32(MainScene.Player()["stamina"]));

		MainScene.Drag(4, 7, "right");
		// The guided move wins a box, so the score resets to 0.
		Assert.True(Play.RunUntil(() => GameObject.Find("HomeSpace/TripleGame(Clone)/BlockBoard/xiang-1") != null && logic.enableToTouch, 15f));
		Assert.Equal(3, Step());
		Assert.Equal(0, logic._totalScore);
		Assert.True(MainScene.ClickBox());
		EngineHost.Run(2f);
		Assert.False((bool)MainScene.Player()["newbee"]);
		Assert.Null(GameObject.Find("HomeSpace/TripleGame(Clone)/BlockBoard/xiang-1"));
		Assert.Empty(Play.Errors);
	}
}
