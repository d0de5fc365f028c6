// Stands in for tolua's runtime (LuaDLL): the Lua 5.1 C API of Debian's liblua5.1 and its native libraries.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace LuaInterface
{
    public static class LuaDLL
    {
        const string LUA = "liblua5.1.so.0";

        [DllImport(LUA)] public static extern IntPtr luaL_newstate();
        [DllImport(LUA)] public static extern void luaL_openlibs(IntPtr L);
        [DllImport(LUA)] public static extern void lua_close(IntPtr L);
        [DllImport(LUA)] public static extern int lua_gettop(IntPtr L);
        [DllImport(LUA)] public static extern void lua_settop(IntPtr L, int idx);
        [DllImport(LUA)] public static extern void lua_pushvalue(IntPtr L, int idx);
        [DllImport(LUA)] public static extern int lua_type(IntPtr L, int idx);
        [DllImport(LUA)] public static extern IntPtr lua_typename(IntPtr L, int tp);
        [DllImport(LUA)] public static extern double lua_tonumber(IntPtr L, int idx);
        [DllImport(LUA)] public static extern bool lua_toboolean(IntPtr L, int idx);
        [DllImport(LUA)] public static extern IntPtr lua_tolstring(IntPtr L, int idx, out IntPtr len);
        [DllImport(LUA)] public static extern IntPtr lua_touserdata(IntPtr L, int idx);
        [DllImport(LUA)] public static extern void lua_pushnil(IntPtr L);
        [DllImport(LUA)] public static extern void lua_pushnumber(IntPtr L, double n);
        [DllImport(LUA)] public static extern void lua_pushlstring(IntPtr L, byte[] s, IntPtr len);
        [DllImport(LUA)] public static extern void lua_pushboolean(IntPtr L, bool b);
        [DllImport(LUA)] public static extern void lua_pushcclosure(IntPtr L, IntPtr fn, int n);
        [DllImport(LUA)] public static extern void lua_getfield(IntPtr L, int idx, string k);
        [DllImport(LUA)] public static extern void lua_setfield(IntPtr L, int idx, string k);
        [DllImport(LUA)] public static extern void lua_rawgeti(IntPtr L, int idx, int n);
        [DllImport(LUA)] public static extern void lua_createtable(IntPtr L, int narr, int nrec);
        [DllImport(LUA)] public static extern IntPtr lua_newuserdata(IntPtr L, IntPtr size);
        [DllImport(LUA)] public static extern int lua_getmetatable(IntPtr L, int idx);
        [DllImport(LUA)] public static extern int lua_setmetatable(IntPtr L, int idx);
        [DllImport(LUA)] public static extern int lua_pcall(IntPtr L, int nargs, int nresults, int errfunc);
        [DllImport(LUA)] public static extern int lua_gc(IntPtr L, int what, int data);
        [DllImport(LUA)] public static extern int luaL_loadbuffer(IntPtr L, byte[] buff, IntPtr size, string name);
        [DllImport(LUA)] public static extern int luaL_loadfile(IntPtr L, string filename);
        [DllImport(LUA)] public static extern int luaL_ref(IntPtr L, int t);
        [DllImport(LUA)] public static extern void luaL_unref(IntPtr L, int t, int reference);

        [DllImport("liblua5.1-cjson.so.0")] public static extern int luaopen_cjson(IntPtr L);
        [DllImport("liblua5.1-cjson.so.0")] public static extern int luaopen_cjson_safe(IntPtr L);
        [DllImport("liblua5.1-lpeg.so.2")] public static extern int luaopen_lpeg(IntPtr L);
        [DllImport("liblua5.1-bitop.so.0")] public static extern int luaopen_bit(IntPtr L);
        [DllImport("liblua5.1-socket.so.2", EntryPoint = "luaopen_socket_core")] static extern int socket_core(IntPtr L);

        // Debian's luasocket only returns its table: also put in _LOADED so that require "socket.core" finds it.
        public static int luaopen_socket_core(IntPtr L)
        {
            socket_core(L);
            return Loaded(L, "socket.core");
        }

        // No lua-protobuf here: an empty pb table, also put in _LOADED so that require "pb" finds it.
        public static int luaopen_pb(IntPtr L)
        {
            lua_createtable(L, 0, 0);
            return Loaded(L, "pb");
        }

        static int Loaded(IntPtr L, string name)
        {
            // Expects the module table on top of the stack. It stores that table as _LOADED[name],
            // pops _LOADED and returns 1, so the table stays as the opener's one result.
            lua_getfield(L, LuaIndexes.LUA_REGISTRYINDEX, "_LOADED");
            lua_pushvalue(L, -2);
            lua_setfield(L, -2, name);
            lua_settop(L, -2);
            return 1;
        }

        public static void lua_pushstring(IntPtr L, string str)
        {
            if (str == null)
            {
                lua_pushnil(L);
                return;
            }
            byte[] b = Encoding.UTF8.GetBytes(str);
            lua_pushlstring(L, b, (IntPtr)b.Length);
        }

        public static void lua_pushinteger(IntPtr L, long n)
        {
            lua_pushnumber(L, n);
        }

        public static string lua_tostring(IntPtr L, int idx)
        {
            IntPtr p = lua_tolstring(L, idx, out IntPtr len);
            if (p == IntPtr.Zero)
            {
                return null;
            }
            byte[] b = new byte[(int)len];
            Marshal.Copy(p, b, 0, b.Length);
            return Encoding.UTF8.GetString(b);
        }

        /// <summary>
        /// A non-boolean here throws a C# LuaException built by ToLua.ArgError, where tolua's
        /// luaL_checkboolean raises a Lua type error instead.
        /// </summary>
        public static bool luaL_checkboolean(IntPtr L, int stackPos)
        {
            if (lua_type(L, stackPos) != LuaTypes.LUA_TBOOLEAN)
            {
                throw ToLua.ArgError(L, stackPos, "boolean");
            }
            return lua_toboolean(L, stackPos);
        }

        // Never raises here (a Lua error must not jump over C# frames): pushes the error marker and the
        // message; the Lua wrapper RegFunction puts around every C# function turns them into error(msg).
        public static int luaL_throw(IntPtr L, string message)
        {
            lua_getfield(L, LuaIndexes.LUA_REGISTRYINDEX, "tolua_err");
            lua_pushstring(L, message);
            return 2;
        }

        public static int toluaL_exception(IntPtr L, Exception e, object o = null, string msg = null)
        {
            return luaL_throw(L, msg ?? e.Message);
        }
    }
}
