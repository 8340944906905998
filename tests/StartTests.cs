/*
 * Checks the boot sequence through the logo scene, and that while the home screen hides the game,
 * moves and box clicks fail until Return.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void LogoLoadsTheMainSceneAfterOneSecond() {
		Play.Start();
		EngineHost.LoadScene("logo");
		EngineHost.Run(0.9f);
		Assert.Null(GameObject.Find("HomeSpace"));
		EngineHost.Run(0.2f);
		Assert.NotNull(GameObject.Find("HomeSpace/TripleGame(Clone)/BlockBoard"));
		Assert.Null(GameObject.Find("Logo"));
	}

	[Fact]
	public void WhileTheGameIsHiddenAMoveAndABoxFindNothingUntilReturn() {
		Play.Start("newbee=false");
		MainScene.Press("back");
		Assert.False(MainScene.Drag(3, 2, "below"));
		Assert.False(MainScene.ClickBox());
		MainScene.Return();
		Assert.True(MainScene.Drag(3, 2, "below"));
	}
}
