// Stand-in for LuaFramework's LuaManager: one LuaState and its global functions.
using LuaInterface;

namespace LuaFramework
{
	public class LuaManager
	{
		private LuaState _lua = new LuaState();

		public object[] CallFunction(string funcName, params object[] args)
		{
			return _lua.GetFunction(funcName).Call(args);
		}
	}
}
