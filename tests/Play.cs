using System.Collections.Generic;
using LuaFramework;
using LuaInterface;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game as the example does, with a fresh engine and a fresh Lua state, and keeps what it logs.
public static class Play
{
	public static List<string> Errors = new List<string>();
	public static List<string> Log = new List<string>();

	public static Logic Start(params string[] player) {
		EngineHost.Reset();
		// Seeded after the reset so every test draws the same boards and refills.
		UnityEngine.Random.InitState(7);
		AppFacade.Instance.RemoveManager("LuaManager");
		Errors.Clear();
		Log.Clear();
		// Assigned rather than added, so a handler left by an earlier test is dropped; every type
		// but a plain log lands in Errors.
		Application.logMessageReceived = (text, stack, type) => (type == LogType.Log ? Log : Errors).Add(text);
		MainScene.Register();
		foreach (string setting in player) {
			MainScene.SetPlayer(setting);
		}
		EngineHost.LoadScene("logo");
		// Four seconds takes the logo past its one-second wait into the game.
		EngineHost.Run(4f);
		return Logic.Instance;
	}

	public static bool RunUntil(System.Func<bool> done, float seconds) {
		// The condition is checked before each frame, so one already met runs no frame.
		for (float t = 0f; t < seconds && !done(); t += EngineHost.FrameTime) {
			EngineHost.Frame();
		}
		return done();
	}

	public static object Lua(string module, string field) {
		return (AppFacade.Instance.GetManager<LuaManager>("LuaManager").CallFunction("require", module)[0] as LuaTable)[field];
	}

	// A 72-code board, rows from the bottom, one digit (the block type) a cell.
	public static string Board(params string[] rowsFromTop) {
		List<string> codes = new List<string>();
		for (int y = rowsFromTop.Length - 1; y >= 0; y--) {
			foreach (char c in rowsFromTop[y]) {
				// A digit becomes its type times 10000: '3' gives "30000".
				codes.Add(((c - '0') * 10000).ToString());
			}
		}
		return "game_board=" + string.Join(",", codes);
	}
}
