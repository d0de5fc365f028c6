// Stands in for tolua's runtime (LuaState): one Lua 5.1 state with the standard libraries and C# bindings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace LuaInterface
{
    public class LuaState : IDisposable
    {
        // Registry helpers: the error marker, the traceback handler, the wrapper that turns a marker
        // returned by a C# function into error(msg) at the calling Lua code (level 3, past the tail
        // call), and the dotted-name lookup of GetFunction.
        const string Boot = @"
local r, m = debug.getregistry(), {}
local function c(a, ...) if a == m then error((...), 3) end return a, ... end
r.tolua_err, r.tolua_tb = m, debug.traceback
r.tolua_wrap = function(f) return function(...) return c(f(...)) end end
r.tolua_get = function(n) local v = _G for k in n:gmatch('[^.]+') do if type(v) ~= 'table' then return end v = v[k] end return v end";

        const int REG = LuaIndexes.LUA_REGISTRYINDEX;
        IntPtr L;
        // Native code holds pointers to these callbacks, so they must stay reachable.
        readonly List<LuaCSFunction> functions = new List<LuaCSFunction>();
        readonly List<string> searchPaths = new List<string>();
        string libName;

        public LuaState()
        {
            L = LuaDLL.luaL_newstate();
            LuaDLL.luaL_openlibs(L);
            PCall(BeginCall(), Load(Boot, "=tolua"));
            BeginClass(typeof(object), null);
            EndClass();
            ToLua.Push(L, this);
            LuaDLL.lua_setfield(L, REG, "tolua_state");
        }

        IntPtr S => L != IntPtr.Zero ? L : throw new LuaException("the Lua state is disposed");

        // The state owning L (any of its threads), kept in the registry as a C# object.
        internal static LuaState Get(IntPtr L)
        {
            LuaDLL.lua_getfield(L, REG, "tolua_state");
            LuaState state = (LuaState)ToLua.ToObject(L, -1);
            LuaDLL.lua_settop(L, -2);
            return state;
        }

        // Nothing to boot: the state is ready once built.
        public void Start()
        {
        }

        public void OpenLibs(LuaCSFunction open)
        {
            PushFunction(open);
            Check(LuaDLL.lua_pcall(L, 0, 1, 0), LuaDLL.lua_gettop(L) - 1);
        }

        public void LuaSetTop(int newTop) => LuaDLL.lua_settop(S, newTop);

        public void LuaGetField(int idx, string key) => LuaDLL.lua_getfield(S, idx, key);

        public void LuaSetField(int idx, string key) => LuaDLL.lua_setfield(S, idx, key);

        public int LuaGC(LuaGCOptions what, int data = 0) => LuaDLL.lua_gc(S, (int)what, data);

        public void AddSearchPath(string fullPath)
        {
            PCall(BeginCall(), Load("local d = ... package.path = d .. '/?.lua;' .. package.path", "=tolua"), fullPath);
            searchPaths.Insert(0, fullPath);
        }

        public void DoFile(string fileName)
        {
            string file = fileName.EndsWith(".lua") ? fileName : fileName + ".lua";
            string path = searchPaths.Select(d => Path.Combine(d, file)).FirstOrDefault(File.Exists) ?? file;
            PCall(BeginCall(), LuaDLL.luaL_loadfile(L, path));
        }

        public T DoString<T>(string chunk, string chunkName = "LuaState.cs")
        {
            return LuaFunction.First<T>(PCall(BeginCall(), Load(chunk, chunkName)));
        }

        // Null when missing or not a function (silently: callers skip missing functions).
        public LuaFunction GetFunction(string funcName, bool beLogMiss = true)
        {
            int top = BeginCall();
            LuaDLL.lua_getfield(L, REG, "tolua_get");
            return PCall(top, 0, funcName).FirstOrDefault() as LuaFunction;
        }

        public void BeginStaticLibs(string name)
        {
            LuaDLL.lua_createtable(S, 0, 0);
            libName = name;
        }

        public void EndStaticLibs()
        {
            LuaDLL.lua_setfield(S, LuaIndexes.LUA_GLOBALSINDEX, libName);
        }

        // The metatable of the type's userdata, kept in the registry under the type's full name (Push
        // walks the C# base types itself, so baseType needs nothing); returns no reference.
        public int BeginClass(Type t, Type baseType, string name = null)
        {
            LuaDLL.lua_createtable(S, 0, 0);
            LuaDLL.lua_pushvalue(L, -1);
            LuaDLL.lua_setfield(L, REG, t.FullName);
            LuaDLL.lua_pushvalue(L, -1);
            LuaDLL.lua_setfield(L, -2, "__index");
            LuaDLL.lua_pushboolean(L, true);
            LuaDLL.lua_setfield(L, -2, "__tolua");
            PushFunction(ToLua.gc);
            LuaDLL.lua_setfield(L, -2, "__gc");
            return 0;
        }

        public void EndClass() => LuaDLL.lua_settop(S, -2);

        // Sets the C# function, wrapped so that its error marker becomes a Lua error, into the open table.
        public void RegFunction(string name, LuaCSFunction func)
        {
            LuaDLL.lua_getfield(S, REG, "tolua_wrap");
            PushFunction(func);
            LuaDLL.lua_pcall(L, 1, 1, 0);
            LuaDLL.lua_setfield(L, -2, name);
        }

        public void Dispose()
        {
            if (L != IntPtr.Zero)
            {
                LuaDLL.lua_close(L);
                L = IntPtr.Zero;
            }
        }

        void PushFunction(LuaCSFunction func)
        {
            functions.Add(func);
            LuaDLL.lua_pushcclosure(S, Marshal.GetFunctionPointerForDelegate(func), 0);
        }

        int Load(string chunk, string chunkName)
        {
            byte[] b = Encoding.UTF8.GetBytes(chunk);
            return LuaDLL.luaL_loadbuffer(L, b, (IntPtr)b.Length, chunkName);
        }

        void Check(int status, int top)
        {
            if (status != 0)
            {
                string msg = LuaDLL.lua_tostring(L, -1);
                LuaDLL.lua_settop(L, top);
                throw new LuaException(msg);
            }
        }

        internal object[] CallRef(int reference, object[] args)
        {
            int top = BeginCall();
            LuaDLL.lua_rawgeti(L, REG, reference);
            return PCall(top, 0, args);
        }

        internal void Unref(int reference)
        {
            if (L != IntPtr.Zero && reference != 0)
            {
                LuaDLL.luaL_unref(L, REG, reference);
            }
        }

        // Pushes the traceback handler and returns the stack top to restore after the call.
        int BeginCall()
        {
            int top = LuaDLL.lua_gettop(S);
            LuaDLL.lua_getfield(L, REG, "tolua_tb");
            return top;
        }

        // Calls the function loaded above the handler (load status 0) with args; all results, or LuaException.
        object[] PCall(int top, int status, params object[] args)
        {
            if (status == 0)
            {
                foreach (object a in args)
                {
                    ToLua.Push(L, a);
                }
                status = LuaDLL.lua_pcall(L, args.Length, -1, top + 1);
            }
            Check(status, top);
            object[] results = new object[LuaDLL.lua_gettop(L) - top - 1];
            for (int i = 0; i < results.Length; i++)
            {
                results[i] = ToLua.ToObject(L, top + 2 + i);
            }
            LuaDLL.lua_settop(L, top);
            return results;
        }
    }
}
