// Stand-in for LuaFramework's AppFacade: hands out the one LuaManager.
namespace LuaFramework
{
	public class AppFacade
	{
		public static readonly AppFacade Instance = new AppFacade();

		private LuaManager _luaManager;

		public T GetManager<T>(string typeName)
		{
			if (_luaManager == null)
				_luaManager = new LuaManager();
			return (T)(object)_luaManager;
		}

		public void RemoveManager(string typeName)
		{
			_luaManager = null;
		}
	}
}
