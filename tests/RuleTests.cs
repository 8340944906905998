using System;
using UnityEngine;
using Xunit;
using static BoardTests;
using static BlockType;
using static SpecialBlockType;

public class RuleTests
{
	// The line goes; the special is made where the moved block landed, then drops with its column.
	[Theory]
	[InlineData("11=3 12=3 14=3 23=3", 2, 3, "left", "11 12 13 14", 11, SBT_CROSS_H, BT_BLOCK_LIGHTBLUE)]
	[InlineData("11=3 12=3 14=3 15=3 23=3", 2, 3, "left", "11 12 13 14 15", 11, SBT_COLOR, BT_BLOCK_COLOR)]
	[InlineData("11=1 21=1 51=1 32=1", 3, 2, "below", "11 21 31 41 51", 31, SBT_COLOR, BT_BLOCK_COLOR)]
	[InlineData("11=3 21=3 32=3 33=3 41=3", 4, 1, "left", "11 21 31 32 33", 31, SBT_BOOM_FIRST_3, BT_BLOCK_LIGHTBLUE)]
	[InlineData("22=3 42=3 33=3 34=3 31=3", 3, 1, "above", "22 32 33 34 42", 32, SBT_BOOM_FIRST_3, BT_BLOCK_LIGHTBLUE)]
	public void LinesOfFourAndFiveAndCornersMakeSpecials(string cells, int x, int y, string dir, string cleared, int at, SpecialBlockType special, BlockType type) {
		Play.Start("newbee=false", Board(Dead, cells));
		MainScene.Drag(x, y, dir);
		// Cells are two digits, column then row: 31 is column 3, row 1. In the first case the
		// special is made at 13 and falls to 11 once 11 and 12 are gone.
		Assert.True(Play.RunUntil(() => MainScene.BlockAt(at / 10, at % 10).specialType == special && MainScene.BlockAt(at / 10, at % 10).blockType == type, 2f));
		Assert.Equal(cleared, Cleared()[0]);
	}

	// A matched cross takes its column; a boom 3 x 3, then again; boom + cross 3 rows and 3 columns; boom + boom 5 x 5 each, twice.
	[Theory]
	[InlineData("11=2 21:20200", 3, 2, "below", "11 21 22 23 24 25 26 27 28 29 31", false)]
	[InlineData("11=2 21:20500", 3, 2, "below", "11 12 21 22 31 32", true)]
	[InlineData("88=3 11:40500 21:50100", 2, 1, "left", "11 12 13 14 15 16 17 18 19 21 22 23 24 25 26 27 28 29 31 32 41 42 51 52 61 62 71 72 81 82", false)]
	[InlineData("88=3 31:60500 41:10500", 4, 1, "left", "11 12 13 21 22 23 31 32 33 41 42 43 51 52 53 61 62 63", true)]
	public void SpecialsGoOffInTheirPattern(string cells, int x, int y, string dir, string cleared, bool twice) {
		Play.Start("newbee=false", Board(Dead, cells));
		MainScene.Drag(x, y, dir);
		Assert.True(StepDone());
		Assert.Equal(cleared, Cleared()[0]);
		if (twice) {
			// The second wave must hold at least every cell of the first.
			Assert.Subset(Ids(Cleared()[1]), Ids(cleared));
		}
	}

	// The staircase falls into 7 waves, each scored with its combo ratio (Score).
	[Fact]
	public void ACascadeScoresEachWaveWithItsComboRatio() {
		Play.Start("newbee=false", Play.Board("32552356", "21234166", "54256133", "53612445", "14146346", "63221122", "45345615", "52134563", "11223456"));
		MainScene.Drag(3, 2, "below");
		Assert.True(StepDone());
		string[] waves = Cleared();
		string[] stairs = { "11 21 31", "21 31 41", "31 41 51", "41 51 61", "51 61 71", "61 71 81", "51 61 71" };
		Assert.True(waves.Length >= 7);
		for (int i = 0; i < 7; i++) {
			// Each wave must hold at least its stair cells; refills may clear more.
			Assert.Subset(Ids(waves[i]), Ids(stairs[i]));
		}
		// Every wave counts toward the score, including any that refills add after the seventh.
		Assert.Equal(Score(waves), Convert.ToInt32(MainScene.Player()["game_score"]));
	}

	// A rainbow swapped with a block takes every block of its type; the rest fall by the holes below them.
	[Fact]
	public void BlocksFallByTheHolesBelowThem() {
		Play.Start("newbee=false", Board(Dead, "79=1 19:500400"));
		MainScene.Drag(1, 9, "right");
		Assert.True(StepDone());
		Assert.Equal("19 23 26 29 42 45 48 61 64 67 83 86 89", Cleared()[0]);
		// Only the first four shown rows take new blocks, so they need only types 1 to 6; the
		// other five must match exactly.
		Assert.Matches("^([1-6]{8}/){4}65214565/41652141/25416525/61254161/45612545$", string.Join("/", Shown()));
		Assert.True(InPlace());
	}

	// One move on a board, of each shape the dead-board check looks for: not shuffled, and hinted.
	[Theory]
	[InlineData("87=6 89=6", "78 88")]
	[InlineData("79=6 89=6", "59 69")]
	[InlineData("81=2 82=2", "73 83")]
	[InlineData("88=4 89=4", "77 87")]
	[InlineData("79=4 88=4", "78 88")]
	[InlineData("61=2 81=2", "71 81")]
	[InlineData("78=4 89=4", "79 89")]
	[InlineData("79=6 87=6", "77 87")]
	[InlineData("68=2 88=2", "78 79")]
	[InlineData("87=3", "88 89")]
	[InlineData("28=5 38=5", "48 49")]
	[InlineData("78=1", "68 69")]
	[InlineData("19=1 39=1", "28 29")]
	[InlineData("88=3", "86 87")]
	[InlineData("79=1", "88 89")]
	[InlineData("79=5 89=5", "68 69")]
	public void EveryShapeOfMoveKeepsTheBoardAliveAndIsHinted(string cells, string hint) {
		Play.Start("newbee=false", Board(Dead, cells));
		Assert.Equal(hint, Grown(8f));
		// No log line with the dead-board prefix means no shuffle ran.
		Assert.DoesNotContain(Play.Log, l => l.StartsWith("死图"));
	}
}
