/// <summary>
/// Exposes a Lua table named XDevice that forwards to Extension.DeviceInfo for device identifiers,
/// a string key-value cache, screen and display sizes, network state, language and screen
/// orientation. RegisterLibrary must run against a LuaState before scripts can use the table. Every
/// entry is a static callback that checks the Lua stack, calls one DeviceInfo method, and pushes at
/// most one result. It returns how many values it pushed, and toluaL_exception turns any C#
/// exception into a Lua error.
/// </summary>
public class DeviceLibrary
{
	/// <summary>
	/// Each delegate is built on the first RegisterLibrary call and reused afterwards, and holding
	/// it in a static field keeps it from being collected while Lua keeps its native function
	/// pointer.
	/// </summary>
	private static LuaInterface.LuaCSFunction getUuidFunction;
	private static LuaInterface.LuaCSFunction getUdidFunction;
	private static LuaInterface.LuaCSFunction getImsiFunction;
	private static LuaInterface.LuaCSFunction setCacheFunction;
	private static LuaInterface.LuaCSFunction getCacheFunction;
	private static LuaInterface.LuaCSFunction deleteKeyFunction;
	private static LuaInterface.LuaCSFunction getDeviceNameFunction;
	private static LuaInterface.LuaCSFunction getOsVersionFunction;
	private static LuaInterface.LuaCSFunction getPushTokenFunction;
	private static LuaInterface.LuaCSFunction getScreenWidthFunction;
	private static LuaInterface.LuaCSFunction getScreenHeightFunction;
	private static LuaInterface.LuaCSFunction getNativeWidthFunction;
	private static LuaInterface.LuaCSFunction getNativeHeightFunction;
	private static LuaInterface.LuaCSFunction getNetworkTypeFunction;
	private static LuaInterface.LuaCSFunction getLanguageNameFunction;
	private static LuaInterface.LuaCSFunction getLanguageCodeFunction;
	private static LuaInterface.LuaCSFunction isWifiFunction;
	private static LuaInterface.LuaCSFunction setScreenOrientationFunction;
	private static LuaInterface.LuaCSFunction getScreenOrientationFunction;
	
	/// <summary>
	/// Entries registered between BeginStaticLibs and EndStaticLibs land in the XDevice table.
	/// Calling this again, for example for a second LuaState, reuses the cached delegates instead
	/// of allocating new ones.
	/// </summary>
	public static void RegisterLibrary(LuaInterface.LuaState L)
	{
		L.BeginStaticLibs("XDevice");
		// Some Lua-side names differ from the DeviceInfo methods they call, so this list is the
		// mapping scripts rely on: GetDeviceName reads GetDeviceModel, GetOSVersion reads
		// GetOperatingSystem, and IsWifi reads IsReachableViaLan.
		L.RegFunction("GetUUID", getUuidFunction != null ? getUuidFunction : (getUuidFunction = new LuaInterface.LuaCSFunction(GetUUID)));
		L.RegFunction("GetUDID", getUdidFunction != null ? getUdidFunction : (getUdidFunction = new LuaInterface.LuaCSFunction(GetUDID)));
		L.RegFunction("GetIMSI", getImsiFunction != null ? getImsiFunction : (getImsiFunction = new LuaInterface.LuaCSFunction(GetIMSI)));
		L.RegFunction("SetCache", setCacheFunction != null ? setCacheFunction : (setCacheFunction = new LuaInterface.LuaCSFunction(SetCache)));
		L.RegFunction("GetCache", getCacheFunction != null ? getCacheFunction : (getCacheFunction = new LuaInterface.LuaCSFunction(GetCache)));
		L.RegFunction("DeleteKey", deleteKeyFunction != null ? deleteKeyFunction : (deleteKeyFunction = new LuaInterface.LuaCSFunction(DeleteKey)));
		L.RegFunction("GetDeviceName", getDeviceNameFunction != null ? getDeviceNameFunction : (getDeviceNameFunction = new LuaInterface.LuaCSFunction(GetDeviceName)));
		L.RegFunction("GetOSVersion", getOsVersionFunction != null ? getOsVersionFunction : (getOsVersionFunction = new LuaInterface.LuaCSFunction(GetOSVersion)));
		L.RegFunction("GetPushToken", getPushTokenFunction != null ? getPushTokenFunction : (getPushTokenFunction = new LuaInterface.LuaCSFunction(GetPushToken)));
		L.RegFunction("GetScreenWidth", getScreenWidthFunction != null ? getScreenWidthFunction : (getScreenWidthFunction = new LuaInterface.LuaCSFunction(GetScreenWidth)));
		L.RegFunction("GetScreenHeight", getScreenHeightFunction != null ? getScreenHeightFunction : (getScreenHeightFunction = new LuaInterface.LuaCSFunction(GetScreenHeight)));
		L.RegFunction("GetNativeWidth", getNativeWidthFunction != null ? getNativeWidthFunction : (getNativeWidthFunction = new LuaInterface.LuaCSFunction(GetNativeWidth)));
		L.RegFunction("GetNativeHeight", getNativeHeightFunction != null ? getNativeHeightFunction : (getNativeHeightFunction = new LuaInterface.LuaCSFunction(GetNativeHeight)));
		L.RegFunction("GetNetworkType", getNetworkTypeFunction != null ? getNetworkTypeFunction : (getNetworkTypeFunction = new LuaInterface.LuaCSFunction(GetNetworkType)));
		// GetLanguageName returns the string from DeviceInfo.GetLanguageCode, while
		// GetLanguageCode returns the integer from GetSystemLanguage. Scripts see these names, so
		// swapping either one changes the result type they receive.
		L.RegFunction("GetLanguageName", getLanguageNameFunction != null ? getLanguageNameFunction : (getLanguageNameFunction = new LuaInterface.LuaCSFunction(GetLanguageName)));
		L.RegFunction("GetLanguageCode", getLanguageCodeFunction != null ? getLanguageCodeFunction : (getLanguageCodeFunction = new LuaInterface.LuaCSFunction(GetLanguageCode)));
		L.RegFunction("IsWifi", isWifiFunction != null ? isWifiFunction : (isWifiFunction = new LuaInterface.LuaCSFunction(IsWifi)));
		L.RegFunction("SetScreenOrientation", setScreenOrientationFunction != null ? setScreenOrientationFunction : (setScreenOrientationFunction = new LuaInterface.LuaCSFunction(SetScreenOrientation)));
		L.RegFunction("GetScreenOrientation", getScreenOrientationFunction != null ? getScreenOrientationFunction : (getScreenOrientationFunction = new LuaInterface.LuaCSFunction(GetScreenOrientation)));
		L.EndStaticLibs();
	}
	
	/// <summary>
	/// The attribute lets the static method be marshalled as a native callback under ahead-of-time
	/// compilation.
	/// </summary>
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int GetUUID(System.IntPtr L)
	{
		try
		{
			// A call with any arguments is rejected before DeviceInfo is touched, and the
			// exception is caught below and raised as a Lua error.
			LuaInterface.ToLua.CheckArgsCount(L, 0);
			string result = Extension.DeviceInfo.GetDeviceUuid();
			// The value is pushed as a Lua string, and returning 1 tells Lua that one result is on
			// the stack.
			LuaInterface.LuaDLL.lua_pushstring(L, result);
			
			return 1;
		}
		catch(System.Exception e)
		{
			// toluaL_exception reports the C# exception to Lua as an error, and its return value
			// goes straight back to the Lua runtime.
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}
	
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int GetUDID(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 0);
			string result = Extension.DeviceInfo.GetDeviceUdid();
			LuaInterface.LuaDLL.lua_pushstring(L, result);
			
			return 1;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}
	
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int GetIMSI(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 0);
			// GetIMSI follows the same pattern as GetUUID and GetUDID, each forwarding to its own
			// DeviceInfo method with no arguments.
			string result = Extension.DeviceInfo.GetImsi();
			LuaInterface.LuaDLL.lua_pushstring(L, result);
			
			return 1;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}
	
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int SetCache(System.IntPtr L)
	{
		try
		{
			// Exactly two arguments, key then value, are read from stack slots 1 and 2 as strings.
			// They go to DeviceInfo.SetPlayerPref and nothing is pushed, so Lua receives no return
			// value.
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			
			string arg0 = LuaInterface.ToLua.CheckString(L, 1);
			string arg1 = LuaInterface.ToLua.CheckString(L, 2);
			Extension.DeviceInfo.SetPlayerPref(arg0, arg1);
			return 0;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}
	
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int GetCache(System.IntPtr L)
	{
		try
		{
			// The key is read from slot 1, and whatever string GetPlayerPref returns is pushed, so
			// a script pairs this with SetCache using the same key.
			LuaInterface.ToLua.CheckArgsCount(L, 1);
			
			string arg0 = LuaInterface.ToLua.CheckString(L, 1);
			string result = Extension.DeviceInfo.GetPlayerPref(arg0);
			LuaInterface.LuaDLL.lua_pushstring(L, result);
			
			return 1;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}
	
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int DeleteKey(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 1);
			
			string arg0 = LuaInterface.ToLua.CheckString(L, 1);
			// This removes the entry for the key, and like SetCache it returns 0, giving Lua no
			// result.
			Extension.DeviceInfo.DeletePlayerPref(arg0);
			return 0;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}
	
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int GetDeviceName(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 0);
			string result = Extension.DeviceInfo.GetDeviceModel();
			LuaInterface.LuaDLL.lua_pushstring(L, result);
			
			return 1;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}
	
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int GetOSVersion(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 0);
			string result = Extension.DeviceInfo.GetOperatingSystem();
			LuaInterface.LuaDLL.lua_pushstring(L, result);
			
			return 1;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}
	
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int GetPushToken(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 0);
			string result = Extension.DeviceInfo.GetPushToken();
			LuaInterface.LuaDLL.lua_pushstring(L, result);
			
			return 1;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}
	
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int GetScreenWidth(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 0);
			// Screen sizes are pushed as Lua integers, unlike the string-valued identifiers above.
			int result = Extension.DeviceInfo.GetScreenWidth();
			LuaInterface.LuaDLL.lua_pushinteger(L, result);
			
			return 1;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}
	
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int GetScreenHeight(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 0);
			int result = Extension.DeviceInfo.GetScreenHeight();
			LuaInterface.LuaDLL.lua_pushinteger(L, result);
			
			return 1;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}
	
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int GetNativeWidth(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 0);
			// GetNativeWidth and GetNativeHeight read GetDisplaySystemWidth and
			// GetDisplaySystemHeight, which are separate DeviceInfo calls from GetScreenWidth and
			// GetScreenHeight.
			int result = Extension.DeviceInfo.GetDisplaySystemWidth();
			LuaInterface.LuaDLL.lua_pushinteger(L, result);
			
			return 1;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}
	
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int GetNativeHeight(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 0);
			int result = Extension.DeviceInfo.GetDisplaySystemHeight();
			LuaInterface.LuaDLL.lua_pushinteger(L, result);
			
			return 1;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}
	
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int GetNetworkType(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 0);
			// The reachability value reaches Lua as a bare integer, and its meaning is defined by
			// DeviceInfo, not here.
			int result = Extension.DeviceInfo.GetInternetReachability();
			LuaInterface.LuaDLL.lua_pushinteger(L, result);
			
			return 1;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}
	
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int GetLanguageName(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 0);
			string result = Extension.DeviceInfo.GetLanguageCode();
			LuaInterface.LuaDLL.lua_pushstring(L, result);
			
			return 1;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}
	
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int GetLanguageCode(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 0);
			int result = Extension.DeviceInfo.GetSystemLanguage();
			LuaInterface.LuaDLL.lua_pushinteger(L, result);
			
			return 1;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}
	
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int IsWifi(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 0);
			bool result = Extension.DeviceInfo.IsReachableViaLan();
			// The result is pushed as a Lua boolean, so scripts get true or false rather than a
			// number.
			LuaInterface.LuaDLL.lua_pushboolean(L, result);
			
			return 1;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}
	
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int SetScreenOrientation(System.IntPtr L)
	{
		try
		{
			// Unlike the other entries, this one branches on the argument count from lua_gettop
			// instead of calling CheckArgsCount.
			int count = LuaInterface.LuaDLL.lua_gettop(L);

			if (count == 0)
			{
				// With no arguments, the call behaves as SetScreenOrientation(false).
				Extension.DeviceInfo.SetLandscapeMode(false);
				return 0;
			}
			else if (count == 1)
			{
				// luaL_checkboolean reads slot 1 as a boolean, so for example
				// SetScreenOrientation(true) passes true to SetLandscapeMode.
				bool arg0 = LuaInterface.LuaDLL.luaL_checkboolean(L, 1);
				Extension.DeviceInfo.SetLandscapeMode(arg0);
				return 0;
			}
			else
			{
				// Two or more arguments raise a Lua error carrying this message instead of
				// ignoring the extras.
				return LuaInterface.LuaDLL.luaL_throw(L, "invalid arguments to method: Extension.XDevice.SetScreenOrientation");
			}
		
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}
	
	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int GetScreenOrientation(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 0);
			// This returns an integer from DeviceInfo.GetScreenOrientation, whereas
			// SetScreenOrientation takes a boolean.
			int result = Extension.DeviceInfo.GetScreenOrientation();
			LuaInterface.LuaDLL.lua_pushinteger(L, result);
			
			return 1;
		}
		catch(System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}
}
