/*
 * Passes game requests to a Lua module named server: CallServer requires that module through the
 * LuaManager and calls its function of the same name with the given arguments. RequestGameProp and
 * RequestOpenBox hand the returned table to their Response delegate, which must be assigned before
 * the call or a NullReferenceException follows. The single instance is created on the first
 * GetInstance.
 */
using System;
using System.Collections.Generic;
using LuaInterface;

namespace LuaFramework
{
	public class CallLuaUtil
	{
		private static CallLuaUtil _instance;

		public Action<LuaTable> CastleTip;
		public Action<LuaTable> BackToCity;
		public Action<LuaTable> RefreshShield;
		public Action<LuaTable> RefreshGold;
		public Action<LuaTable> ResponseGameProp;
		public Action<LuaTable> ResponseOpenBox;
		public Action<LuaTable> ForbidTripleGame;
		public Action<LuaTable> TripleGameShake;

		public static CallLuaUtil GetInstance()
		{
			if (_instance == null)
				_instance = new CallLuaUtil();
			return _instance;
		}

		public void RequestGameProp()
		{
			ResponseGameProp(CallServer("RequestGameProp"));
		}

		public void RequestOpenBox(int count)
		{
			ResponseOpenBox(CallServer("RequestOpenBox", count));
		}

		public void RequestGameStep(List<int> board, int score, int gold, bool reducePower)
		{
			CallServer("RequestGameStep", board, score, gold, reducePower);
		}

		public void RequestSetStamina()
		{
			CallServer("RequestSetStamina");
		}

		private LuaTable CallServer(string funcName, params object[] args)
		{
			LuaTable server = AppFacade.Instance.GetManager<LuaManager>("LuaManager").CallFunction("require", "server")[0] as LuaTable;
			// Only the function's first return value is kept, and anything that is not a LuaTable
			// becomes null.
			return ((LuaFunction)server[funcName]).Call(args)[0] as LuaTable;
		}
	}
}
