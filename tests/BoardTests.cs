/*
 * Tests the match-three board end to end, using MainScene for input and Play to start games and
 * capture the log. The helpers build board settings, read the shown board back as rows of digits,
 * and search those strings for lines and possible moves. Cleared rebuilds each elimination from
 * the boards Logic prints, and Score recomputes the step score from those waves. The tests cover
 * dealing, resuming, a full drag, specials, a line on the start board, shuffling and hints, and
 * running out of stamina.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using LuaInterface;
using UnityEngine;
using Xunit;

public class BoardTests
{
	// No line and no move.
	public static string[] Dead = { "23456123", "61234561", "45612345", "23456123", "61234561", "45612345", "23456123", "61234561", "45612345" };

	// (3,2) below makes 1-1-1 on the bottom row, then 2-2-2 drops in; (8,1) above makes no line.
	static string[] Move = Dead.Take(6).Concat(new[] { "15346123", "62141561", "11225445" }).ToArray();

	// The board setting with cells changed: "id=type" or "id:code" (id x*10+y, code type*10000 + special*100).
	public static string Board(string[] rows, string cells) {
		// Substring(11) drops the "game_board=" prefix. Codes are stored bottom row first, so id
		// 32 (x 3, y 2) lands at index 8+2 = 10. "32=1" writes "10000" there, and "55:40200"
		// writes 40200 as given. Ids must be two digits.
		string[] codes = Play.Board(rows).Substring(11).Split(',');
		foreach (string cell in cells.Split(' ')) {
			int id = int.Parse(cell.Substring(0, 2));
			codes[(id % 10 - 1) * 8 + id / 10 - 1] = cell.Substring(3) + (cell[2] == '=' ? "0000" : "");
		}
		return "game_board=" + string.Join(",", codes);
	}

	/// <summary>
	/// A set, so waves can be compared as subsets regardless of order.
	/// </summary>
	public static HashSet<string> Ids(string ids) {
		return new HashSet<string>(ids.Split(' '));
	}

	// The blocks each elimination took (ids, ascending), read from the boards Logic prints.
	public static string[] Cleared() {
		return Play.Log.Where(l => l.StartsWith("消除")).Select(l => {
			// Splitting drops the leading word, leaving 72 cells read top row first. Index i maps
			// to id (i%8+1)*10 + 9 - i/8, so i=0 is 19 (top left) and i=71 is 81. A "0" marks a
			// cleared cell.
			string[] cells = l.Split(new char[] { ' ', '\n' }, StringSplitOptions.RemoveEmptyEntries).Skip(1).ToArray();
			return string.Join(" ", Enumerable.Range(0, 72).Where(i => cells[i] == "0").Select(i => (i % 8 + 1) * 10 + 9 - i / 8).OrderBy(id => id));
		}).ToArray();
	}

	// A step's score: 100 a block times its wave's combo ratio (1, 1, 1.5, 1.5, 2, 2, then 3).
	public static int Score(string[] waves) {
		float[] ratio = { 1f, 1f, 1.5f, 1.5f, 2f, 2f, 3f };
		int score = 0;
		for (int i = 0; i < waves.Length; i++) {
			// For example, waves "11 21 31" and "21 31 41" score 300 + 300 = 600. A third wave of
			// three would add 450. From the seventh wave on, Math.Min keeps the ratio at 3.
			score += (int)(100 * ratio[Math.Min(i, 6)]) * waves[i].Split(' ').Length;
		}
		return score;
	}

	public static bool StepDone() {
		// Waits up to 20 seconds for the log line that reports the step score.
		return Play.RunUntil(() => Play.Log.Any(l => l.StartsWith("get step score")), 20f);
	}

	// The board as shown, rows from the top: the type of each block, '-' if hidden, ' ' if none.
	public static string[] Shown() {
		string[] rows = new string[9];
		for (int y = 9; y >= 1; y--) {
			for (int x = 1; x <= 8; x++) {
				Block b = MainScene.BlockAt(x, y);
				// Counting y down from 9 puts the top row first. A block's type becomes one digit.
				rows[9 - y] += b == null ? ' ' : !b.gameObject.activeSelf ? '-' : (char)('0' + (int)b.blockType);
			}
		}
		return rows;
	}

	public static bool HasLine(string[] b) {
		// Checks the 9 rows and the 8 columns built from them for any three equal characters in a
		// row. Three spaces or three '-' count too.
		return b.Concat(Enumerable.Range(0, 8).Select(c => string.Concat(b.Select(r => r[c])))).Any(r => Regex.IsMatch(r, "(.)\\1\\1"));
	}

	public static string[] Swapped(string[] b, int a, int c) {
		char[] t = string.Concat(b).ToCharArray();
		// Maps an id to its place in Shown's rows: id 32 becomes (9-2)*8 + 2 = 58.
		int i = (9 - a % 10) * 8 + a / 10 - 1, j = (9 - c % 10) * 8 + c / 10 - 1;
		char k = t[i]; t[i] = t[j]; t[j] = k;
		return Enumerable.Range(0, 9).Select(r => new string(t, r * 8, 8)).ToArray();
	}

	public static bool HasMove(string[] b) {
		for (int id = 11; id < 90; id++) {
			// Each cell is swapped once with its right neighbour (id+10, x up to 7) and once with
			// the one above (id+1, y up to 8). id%10 > 0 skips the non-cells 20, 30 and so on.
			if (id % 10 > 0 && (id < 80 && HasLine(Swapped(b, id, id + 10)) || id % 10 < 9 && HasLine(Swapped(b, id, id + 1)))) {
				return true;
			}
		}
		return false;
	}

	// Every block where its cell is.
	public static bool InPlace() {
		for (int id = 11; id < 90; id++) {
			Block b = MainScene.BlockAt(id / 10, id % 10);
			// Cell (x,y) belongs at local position (x*0.22, y*0.22, 0), within 0.001. A missing
			// block also fails.
			if (id % 10 > 0 && (b == null || (b.transform.localPosition - new Vector3(id / 10 * 0.22f, id % 10 * 0.22f, 0f)).magnitude > 0.001f)) {
				return false;
			}
		}
		return true;
	}

	// Runs the given time and gives the blocks that grew meanwhile.
	public static string Grown(float seconds) {
		SortedSet<int> grown = new SortedSet<int>();
		// Checks after every frame, so a block that grows and shrinks back within the time is
		// still counted. The SortedSet joins the ids in ascending order.
		for (float t = 0f; t < seconds; t += EngineHost.FrameTime) {
			EngineHost.Frame();
			for (int id = 11; id < 90; id++) {
				Block b = MainScene.BlockAt(id / 10, id % 10);
				if (b != null && b.transform.localScale.x > 1.1f) {
					grown.Add(id);
				}
			}
		}
		return string.Join(" ", grown);
	}

	/// <summary>
	/// A fresh game with a gold and shield setting deals a random board with no line but a move,
	/// and expects the next box at 3000 points.
	/// </summary>
	[Fact]
	public void NewGameDealsARandomBoardWithNoLineAndAMove() {
		Logic logic = Play.Start("newbee=false", "gold=2500", "shield=2");
		Assert.Equal(3000, logic.nextBoxScore);
		string[] board = Shown();
		Assert.All(board, row => Assert.Matches("^[1-6]{8}$", row));
		Assert.False(HasLine(board));
		Assert.True(HasMove(board));
		Assert.Equal("gold 2,500 | stamina 50/50 | - | shields 2 | cash king Cash King 1,234,567", MainScene.HudLine());
		Assert.Empty(Play.Errors);
	}

	[Fact]
	public void ResumeBringsBackTheSavedBoard() {
		Logic logic = Play.Start("newbee=false", "game_score=1200", Board(Move, "55:40200"));
		Assert.Equal(Move, Shown());
		Assert.Equal(SpecialBlockType.SBT_CROSS_V, MainScene.BlockAt(5, 5).specialType);
		Assert.Equal(1200, logic._totalScore);
	}

	/// <summary>
	/// The (8,1) drag makes no line, so the board comes back unchanged. The (3,2) drag then moves
	/// that block to (3,1) at once. The second wave is only a subset because refills can add to it.
	/// </summary>
	[Fact]
	public void ADragSwapsClearsTheLinesDropsRefillsAndReportsTheStep() {
		Play.Start("newbee=false", Play.Board(Move));
		MainScene.Drag(8, 1, "above");
		EngineHost.Run(1f);
		Assert.Equal(Move, Shown());
		Assert.True(InPlace());
		Block moved = MainScene.BlockAt(3, 2);
		MainScene.Drag(3, 2, "below");
		Assert.Same(moved, MainScene.BlockAt(3, 1));
		Assert.True(StepDone());
		EngineHost.Run(1f);
		string[] waves = Cleared();
		Assert.Equal("11 21 31", waves[0]);
		Assert.Subset(Ids(waves[1]), Ids("21 31 41"));
		Assert.Matches("^([1-6]{8}/){3}41216123/25654561/63432345/41216123/15641561/65345445$", string.Join("/", Shown()));
		Assert.True(InPlace());
		LuaTable player = MainScene.Player();
		LuaTable saved = player["game_board"] as LuaTable;
		// The saved board is stored bottom row first, hence Reverse. Dividing each code by 10000
		// leaves its type.
		Assert.Equal(string.Concat(Shown().Reverse()), string.Concat(Enumerable.Range(1, 72).Select(i => Convert.ToInt32(saved[i]) / 10000)));
		Assert.Equal(Score(waves), Convert.ToInt32(player["game_score"]));
		Assert.Equal(49, Convert.ToInt32(player["stamina"]));
		Assert.StartsWith("gold " + ixteria.FormatMoney.convert(1000 + Score(waves)) + " | stamina 49/50 | 5 stamina in 0", MainScene.HudLine());
	}

	[Fact]
	public void SpecialsAreMadeAndSetOff() {
		// Cells 11, 21 and 32 are type 1, so the drag makes four in a row and a vertical cross.
		// 55, 79 and 89 hold specials coded type*10000 + special*100.
		Play.Start("newbee=false", Board(Dead, "11=1 21=1 32=1 54=4 66=4 55:40100 79:20100 89:30200"));
		MainScene.Drag(3, 2, "below");
		Assert.True(Play.RunUntil(() => MainScene.BlockAt(3, 1).specialType == SpecialBlockType.SBT_CROSS_V, 2f));
		Assert.Equal(BlockType.BT_BLOCK_BLUE, MainScene.BlockAt(3, 1).blockType);
		Assert.True(StepDone());
		Assert.Equal("11 21 31 41", Cleared()[0]);
		Play.Log.Clear();
		MainScene.Drag(7, 9, "right");
		Assert.True(StepDone());
		Assert.Equal("19 29 39 49 59 69 71 72 73 74 75 76 77 78 79 89", Cleared()[0]);
		Play.Log.Clear();
		MainScene.Drag(5, 6, "right");
		Assert.True(StepDone());
		Assert.Equal("15 25 35 45 54 55 56 65 75 85", Cleared()[0]);
	}

	[Fact]
	public void ALineOnTheStartBoardClearsWithoutTakingStamina() {
		// Making cell 31 a 1 turns Move's bottom row into 1-1-1, so a line clears before the
		// player touches anything.
		Play.Start("newbee=false", Board(Move, "31=1"));
		Assert.True(StepDone());
		Assert.Equal("11 21 31", Cleared()[0]);
		Assert.Equal(50, Convert.ToInt32(MainScene.Player()["stamina"]));
	}

	[Fact]
	public void ADeadBoardIsShuffledAndAnIdleBoardHintsAfterEightSeconds() {
		Play.Start("newbee=false", Play.Board(Dead));
		string shuffled = Play.Log.First(l => l.StartsWith("重置"));
		Assert.Equal(string.Concat(Dead).OrderBy(c => c), shuffled.Where(char.IsDigit).OrderBy(c => c));
		Assert.NotEqual(string.Concat(Dead), string.Concat(shuffled.Where(char.IsDigit)));
		Assert.True(Play.RunUntil(() => HasMove(Shown()) && !HasLine(Shown()) && InPlace(), 20f));
		Play.Start("newbee=false", Play.Board(Move));
		// No block grows in the first 6 seconds. Between 6 and 8 seconds the hint grows 21 and 22.
		Assert.Equal("", Grown(6f));
		Assert.Equal("21 22", Grown(2f));
	}

	[Fact]
	public void OutOfStaminaADragOpensTheFacebookDialog() {
		// With zero stamina, the drag opens the dialog and leaves the board as it was.
		Play.Start("newbee=false", "stamina=0", Play.Board(Move));
		Assert.Null(Play.Lua("ui.connectFacebookDialogUI", "shown"));
		MainScene.Drag(3, 2, "below");
		EngineHost.Run(1f);
		Assert.Equal(true, Play.Lua("ui.connectFacebookDialogUI", "shown"));
		Assert.Equal(Move, Shown());
		Assert.Matches("stamina 0/50 \\| 5 stamina in 0[45]:[0-5][0-9] \\|", MainScene.HudLine());
	}
}
