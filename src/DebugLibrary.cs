/// <summary>
/// Exposes a Lua table named XDebug whose Log, LogError and Break entries forward to
/// Extension.Logger. RegisterLibrary must run against a LuaState before scripts can call them. Each
/// entry checks the Lua stack, forwards the call and turns any C# exception into a Lua error.
/// </summary>
public class DebugLibrary
{
	/// <summary>
	/// These delegates are built on the first RegisterLibrary call and reused afterwards, and the
	/// static fields keep them referenced so they are not collected while Lua holds their native
	/// pointers.
	/// </summary>
	private static LuaInterface.LuaCSFunction logFunction;
	private static LuaInterface.LuaCSFunction logErrorFunction;
	private static LuaInterface.LuaCSFunction breakFunction;
	
	public static void RegisterLibrary(LuaInterface.LuaState L)
	{
		L.BeginStaticLibs("XDebug");
		L.RegFunction("Log", logFunction != null ? logFunction : (logFunction = new LuaInterface.LuaCSFunction(Log)));
		L.RegFunction("LogError", logErrorFunction != null ? logErrorFunction : (logErrorFunction = new LuaInterface.LuaCSFunction(LogError)));
		L.RegFunction("Break", breakFunction != null ? breakFunction : (breakFunction = new LuaInterface.LuaCSFunction(Break)));
		L.EndStaticLibs();
	}
	
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int Log(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 1);
			
			string arg0 = LuaInterface.ToLua.CheckString(L, 1);
			Extension.Logger.LogDebug(arg0);
			return 0;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}
	
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int LogError(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 1);
			
			string arg0 = LuaInterface.ToLua.CheckString(L, 1);
			Extension.Logger.LogError(arg0);
			return 0;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}
	
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int Break(System.IntPtr L)
	{
		try
		{
			// Break takes no arguments and, like Log and LogError, returns 0 because it pushes no
			// values for Lua.
			LuaInterface.ToLua.CheckArgsCount(L, 0);

			Extension.Logger.DebugBreak();
			return 0;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}
}
