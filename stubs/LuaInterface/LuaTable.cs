// Stand-in for tolua's LuaInterface.LuaTable, handing on to NLua.
namespace LuaInterface
{
	public class LuaTable
	{
		internal NLua.LuaTable table;
		private LuaState _state;

		public LuaTable(int reference, LuaState state) : this(new NLua.LuaTable(reference, state.lua), state)
		{
		}

		internal LuaTable(NLua.LuaTable table, LuaState state)
		{
			this.table = table;
			_state = state;
		}

		public object this[string key]
		{
			get { return _state.ToTolua(table[(object)key]); }
			set { table[(object)key] = LuaState.ToNLua(value); }
		}

		public object this[int key]
		{
			get { return _state.ToTolua(table[(object)key]); }
			set { table[(object)key] = LuaState.ToNLua(value); }
		}

		public int Length
		{
			get
			{
				_state.lua.Push(table);
				int length = (int)_state.lua.State.Length(-1);
				_state.lua.State.Pop(1);
				return length;
			}
		}
	}
}
