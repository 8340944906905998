// Stand-in for tolua's LuaInterface.LuaFunction, handing on to NLua.
namespace LuaInterface
{
	public class LuaFunction
	{
		internal NLua.LuaFunction function;
		private LuaState _state;

		internal LuaFunction(NLua.LuaFunction function, LuaState state)
		{
			this.function = function;
			_state = state;
		}

		public object[] Call(params object[] args)
		{
			return _state.ToTolua(function.Call(LuaState.ToNLua(args)));
		}
	}
}
