using System;
using UnityEngine;

// Starts the game from the logo scene, then plays the commands typed on standard input.
public static class Program
{
	public static void Main(string[] args) {
		MainScene.Register();
		foreach (string setting in args) {
			MainScene.SetPlayer(setting);
		}
		EngineHost.LoadScene("logo");
		EngineHost.Run(4f);
		Console.WriteLine(MainScene.HudLine());
		string line;
		while ((line = Console.ReadLine()) != null) {
			string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			// Each accepted command runs three seconds of frames. "wait N" only replaces that with
			// N, while a line that fails every test prints help and runs none.
			float seconds = 3f;
			int x, y;
			if (words.Length == 3 && int.TryParse(words[0], out x) && int.TryParse(words[1], out y) && Array.IndexOf(new string[] { "left", "right", "above", "below" }, words[2]) >= 0) {
				if (!MainScene.Drag(x, y, words[2])) {
					Console.WriteLine("no block there");
				}
			} else if (words.Length == 2 && words[0] == "wait" && float.TryParse(words[1], out seconds)) {
			} else if (words.Length == 1 && words[0] == "box") {
				if (!MainScene.ClickBox()) {
					Console.WriteLine("no box");
				}
			} else if (words.Length == 1 && (words[0] == "back" || words[0] == "shop")) {
				MainScene.Press(words[0]);
			} else if (words.Length == 1 && words[0] == "return") {
				MainScene.Return();
			} else {
				Console.WriteLine("commands: X Y left|right|above|below, box, back, shop, return, wait N");
				continue;
			}
			EngineHost.Run(seconds);
			Console.WriteLine(MainScene.HudLine());
		}
	}
}
