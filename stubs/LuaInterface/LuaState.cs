// Stand-in for tolua's LuaInterface.LuaState, handing on to NLua.
using System;
using System.IO;

namespace LuaInterface
{
	public class LuaState
	{
		internal NLua.Lua lua = new NLua.Lua();

		public LuaState()
		{
			lua["package.path"] = Path.Combine(AppContext.BaseDirectory, "Lua", "?.lua") + ";" + lua["package.path"];
		}

		public void Start()
		{
		}

		public object[] DoString(string chunk)
		{
			return ToTolua(lua.DoString(chunk));
		}

		/// <summary>
		/// beLogMiss is ignored: a missing function gives null without the error log that tolua
		/// writes.
		/// </summary>
		public LuaFunction GetFunction(string name, bool beLogMiss = true)
		{
			return ToTolua(lua.GetFunction(name)) as LuaFunction;
		}

		public void LuaCreateTable(int narr = 0, int nrec = 0)
		{
			lua.State.CreateTable(narr, nrec);
		}

		public int ToLuaRef()
		{
			return lua.State.Ref(KeraLua.LuaRegistry.Index);
		}

		internal object ToTolua(object value)
		{
			if (value is NLua.LuaTable)
				return new LuaTable((NLua.LuaTable)value, this);
			if (value is NLua.LuaFunction)
				return new LuaFunction((NLua.LuaFunction)value, this);
			return value;
		}

		internal object[] ToTolua(object[] values)
		{
			for (int i = 0; i < values.Length; i++)
				values[i] = ToTolua(values[i]);
			return values;
		}

		internal static object ToNLua(object value)
		{
			if (value is LuaTable)
				return ((LuaTable)value).table;
			if (value is LuaFunction)
				return ((LuaFunction)value).function;
			return value;
		}

		internal static object[] ToNLua(object[] values)
		{
			object[] result = new object[values.Length];
			for (int i = 0; i < values.Length; i++)
				result[i] = ToNLua(values[i]);
			return result;
		}
	}
}
