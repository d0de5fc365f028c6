/*
 * Registers EventObject with Lua so that event + handler and event - handler work as metamethods.
 * Each converts the Lua function into a delegate of the event's type, records Add or Sub on the
 * same object and returns it.
 */
using System;
using LuaInterface;

public class LuaInterface_EventObjectWrap
{
	public static void Register(LuaState L)
	{
		L.BeginClass(typeof(LuaInterface.EventObject), typeof(object), null);
		L.RegFunction("__add", op_Addition);
		L.RegFunction("__sub", op_Subtraction);
		L.RegFunction("__tostring", ToLua.op_ToString);
		L.EndClass();
	}
	
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int op_Subtraction(IntPtr L)
	{
		try
		{
			// Argument 1 must be an EventObject and argument 2 must be convertible to obj.type; a
			// failure is raised as a Lua error through toluaL_exception.
			LuaInterface.EventObject obj = (LuaInterface.EventObject)ToLua.CheckObject(L, 1, typeof(LuaInterface.EventObject));
			obj.func = ToLua.CheckDelegate(obj.type, L, 2);
			obj.op = EventOp.Sub;
			ToLua.Push(L, obj);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}
	
	[MonoPInvokeCallbackAttribute(typeof(LuaCSFunction))]
	static int op_Addition(IntPtr L)
	{
		try
		{
			LuaInterface.EventObject obj = (LuaInterface.EventObject)ToLua.CheckObject(L, 1, typeof(LuaInterface.EventObject));
			obj.func = ToLua.CheckDelegate(obj.type, L, 2);
			obj.op = EventOp.Add;
			ToLua.Push(L, obj);
			return 1;
		}
		catch(Exception e)
		{
			return LuaDLL.toluaL_exception(L, e);
		}
	}
}
