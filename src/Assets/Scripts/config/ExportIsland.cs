/*
 * Exports island layouts to a Lua data file when the scene starts. Start opens a Lua state and
 * builds one table with a "steal" entry plus one entry per configured island. DumpIsland fills
 * each entry with the local position, Euler angles and scale of every child transform whose name
 * does not start with a dot. The table is pretty-printed through the Lua core.pprint module and
 * written after a header ending in "return ", so the file loads as a Lua module. The application
 * then quits.
 */
using System.Text;
using System.IO;
using LuaInterface;
using UnityEngine;

public class ExportIsland : MonoBehaviour
{
	/// <summary>
	/// Serializable so the array can be edited in the Inspector; name becomes the key of this
	/// island's entry in the exported table.
	/// </summary>
	[System.Serializable]
	public struct IslandNode {
		public string name;
		public Transform owner;
		public Transform other;
	}

	public Transform steal;
	public IslandNode[] islands;
	public string filename = "./Assets/Scripts/tmpl/island.lua";

	void Start()
	{
		var lua = new LuaState();
		lua.Start();

		const string GetCastleType = @"
            package.path = package.path .. ';./Assets/Scripts/?.lua'
            local castleTmpl = require 'tmpl.castle'

            return function(name)
                for id, tmpl in pairs(castleTmpl) do
                    if tmpl.model_name == name then
                        return id / 100
                    end
                end
            end
        ";

		// The chunk returns one function, taken from the first result, that looks up a castle
		// template id by model name.
		var fn = lua.DoString(GetCastleType)[0] as LuaFunction;
		lua.LuaCreateTable(0, 0);
		// LuaCreateTable leaves an empty table on the Lua stack and ToLuaRef takes a reference to
		// it, so each LuaTable here wraps a fresh table.
		var table = new LuaTable(lua.ToLuaRef(), lua);
		table["steal"] = DumpIsland(lua, fn, steal);
		for (int i = 0; i < islands.Length; ++i) {
			lua.LuaCreateTable(0, 0);
			var node = new LuaTable(lua.ToLuaRef(), lua);
			var is_nd = islands[i];
			node["owner"] = DumpIsland(lua, fn, is_nd.owner);
			// Island names are used as keys as given, so a repeated name, or the name steal,
			// replaces the earlier entry.
			table[is_nd.name] = node;
		}

		var dir = Directory.GetParent(filename);
		if (!dir.Exists)
			Directory.CreateDirectory(dir.FullName);
		// Setting indent to 4 on pprint's shared defaults makes the pformat call below indent
		// nested tables by four spaces.
		var pprint = (lua.GetFunction("require", true).Call("core.pprint")[0] as LuaTable);
		((LuaTable)pprint["defaults"])["indent"] = 4;
		var pformat = (pprint["pformat"] as LuaFunction);
		var content = Encoding.UTF8.GetBytes((pformat.Call(table)[0] as string));
		var head = Encoding.UTF8.GetBytes("-- This file was auto generated, DON`T EDIT!\n--\n\nreturn ");
		// FileMode.Create truncates any existing file, so each run fully replaces the previous
		// export.
		var st = File.Open(filename, FileMode.Create);

		st.Write(head, 0, head.Length);
		st.Write(content, 0, content.Length);
		st.Close();
		Debug.LogErrorFormat("[ExportIsland] island settings saved at {0}", filename);
		Application.Quit();
	}

	LuaTable DumpIsland(LuaState lua, LuaFunction GetCastleType, Transform island)
	{
		lua.LuaCreateTable(0, 0);
		var dict = new LuaTable(lua.ToLuaRef(), lua);
		for (int i = 0; i < island.transform.childCount; ++i) {
			var child = island.transform.GetChild(i);

			if (child.name.StartsWith(".")) {
				continue;
			}

			lua.LuaCreateTable(0, 0);
			var child_tbl = new LuaTable(lua.ToLuaRef(), lua);
			lua.LuaCreateTable(0, 0);
			var pos = new LuaTable(lua.ToLuaRef(), lua);
			pos["x"] = child.localPosition.x;
			pos["y"] = child.localPosition.y;
			pos["z"] = child.localPosition.z;

			lua.LuaCreateTable(0, 0);
			var euler = new LuaTable(lua.ToLuaRef(), lua);
			euler["x"] = child.localEulerAngles.x;
			euler["y"] = child.localEulerAngles.y;
			euler["z"] = child.localEulerAngles.z;

			lua.LuaCreateTable(0, 0);
			var scale = new LuaTable(lua.ToLuaRef(), lua);
			scale["x"] = child.localScale.x;
			scale["y"] = child.localScale.y;
			scale["z"] = child.localScale.z;

			child_tbl["position"] = pos;
			child_tbl["euler"] = euler;
			child_tbl["scale"] = scale;
			Debug.Log (child.name);
			// Keyed by child name, so for siblings that share a name only the last one's values
			// are kept.
			dict[child.name] = child_tbl;
		}
		return dict;
	}
}
