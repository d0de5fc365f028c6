// Stands in for tolua's runtime (ToLua): moves values between the Lua stack and C#.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace LuaInterface
{
    public static class ToLua
    {
        const int REG = LuaIndexes.LUA_REGISTRYINDEX;
        // C# objects seen by Lua: each userdata holds one id of this table; its __gc frees the id.
        static readonly Dictionary<int, object> objects = new Dictionary<int, object>();
        static int nextId;
        internal static readonly LuaCSFunction gc = Collect;

        public static void CheckArgsCount(IntPtr L, int count)
        {
            int n = LuaDLL.lua_gettop(L);
            if (n != count)
            {
                throw new LuaException($"no overload for method takes '{n}' arguments ({count} expected)");
            }
        }

        public static string CheckString(IntPtr L, int stackPos)
        {
            int t = LuaDLL.lua_type(L, stackPos);
            if (t == LuaTypes.LUA_TSTRING || t == LuaTypes.LUA_TNUMBER)
            {
                return LuaDLL.lua_tostring(L, stackPos);
            }
            if (t == LuaTypes.LUA_TNIL)
            {
                return null;
            }
            throw ArgError(L, stackPos, "string");
        }

        public static object CheckObject(IntPtr L, int stackPos, Type type)
        {
            object o = ToObject(L, stackPos);
            if (type.IsInstanceOfType(o) || LuaDLL.lua_type(L, stackPos) == LuaTypes.LUA_TNIL)
            {
                return o;
            }
            throw ArgError(L, stackPos, type.Name);
        }

        public static Delegate CheckDelegate(Type t, IntPtr L, int stackPos)
        {
            switch (LuaDLL.lua_type(L, stackPos))
            {
                case LuaTypes.LUA_TNIL:
                    return null;
                case LuaTypes.LUA_TFUNCTION:
                    return DelegateFactory.CreateDelegate(t, (LuaFunction)ToObject(L, stackPos));
            }
            throw ArgError(L, stackPos, t.Name);
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int op_ToString(IntPtr L)
        {
            try
            {
                LuaDLL.lua_pushstring(L, ToObject(L, 1)?.ToString());
                return 1;
            }
            catch (Exception e)
            {
                return LuaDLL.toluaL_exception(L, e);
            }
        }

        public static void Push(IntPtr L, object obj)
        {
            switch (obj)
            {
                case null:
                    LuaDLL.lua_pushnil(L);
                    break;
                case string s:
                    LuaDLL.lua_pushstring(L, s);
                    break;
                case bool b:
                    LuaDLL.lua_pushboolean(L, b);
                    break;
                case LuaByteBuffer bb:
                    LuaDLL.lua_pushlstring(L, bb.buffer, (IntPtr)(bb.buffer?.Length ?? 0));
                    break;
                case LuaFunction f:
                    LuaDLL.lua_rawgeti(L, REG, f.reference);
                    break;
                // Enums also land here, since GetTypeCode gives their underlying type's code, so
                // they reach Lua as plain numbers where tolua pushes them as userdata. A char,
                // whose code lies below SByte, falls through to userdata.
                case IConvertible c when c.GetTypeCode() >= TypeCode.SByte && c.GetTypeCode() <= TypeCode.Decimal:
                    LuaDLL.lua_pushnumber(L, Convert.ToDouble(obj));
                    break;
                default:
                    // Every push takes a fresh id and a new 4-byte userdata, so one object pushed
                    // twice becomes two distinct userdata here, while tolua reuses the first.
                    objects[++nextId] = obj;
                    Marshal.WriteInt32(LuaDLL.lua_newuserdata(L, (IntPtr)4), nextId);
                    // The metatable of the nearest registered type (System.Object's always is).
                    for (Type t = obj.GetType(); ; t = t.BaseType)
                    {
                        LuaDLL.lua_getfield(L, REG, t.FullName);
                        if (LuaDLL.lua_type(L, -1) == LuaTypes.LUA_TTABLE)
                        {
                            break;
                        }
                        LuaDLL.lua_settop(L, -2);
                    }
                    LuaDLL.lua_setmetatable(L, -2);
                    break;
            }
        }

        // Numbers come back as double, C# userdata as their object, functions as LuaFunction; tables,
        // threads and foreign userdata as null.
        internal static object ToObject(IntPtr L, int idx)
        {
            switch (LuaDLL.lua_type(L, idx))
            {
                case LuaTypes.LUA_TBOOLEAN:
                    return LuaDLL.lua_toboolean(L, idx);
                case LuaTypes.LUA_TNUMBER:
                    return LuaDLL.lua_tonumber(L, idx);
                case LuaTypes.LUA_TSTRING:
                    return LuaDLL.lua_tostring(L, idx);
                case LuaTypes.LUA_TFUNCTION:
                    LuaDLL.lua_pushvalue(L, idx);
                    return new LuaFunction(LuaState.Get(L), LuaDLL.luaL_ref(L, REG));
                case LuaTypes.LUA_TUSERDATA:
                    if (LuaDLL.lua_getmetatable(L, idx) != 0)
                    {
                        LuaDLL.lua_getfield(L, -1, "__tolua");
                        bool ours = LuaDLL.lua_toboolean(L, -1);
                        LuaDLL.lua_settop(L, -3);
                        if (ours)
                        {
                            return objects[Marshal.ReadInt32(LuaDLL.lua_touserdata(L, idx))];
                        }
                    }
                    break;
            }
            return null;
        }

        internal static LuaException ArgError(IntPtr L, int stackPos, string expected)
        {
            string got = Marshal.PtrToStringAnsi(LuaDLL.lua_typename(L, LuaDLL.lua_type(L, stackPos)));
            return new LuaException($"bad argument #{stackPos} ({expected} expected, got {got})");
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int Collect(IntPtr L)
        {
            objects.Remove(Marshal.ReadInt32(LuaDLL.lua_touserdata(L, 1)));
            return 0;
        }
    }
}
