/*
 * Hosts one Lua VM for the framework and gives C# code entry points into it. Awake creates the
 * LuaState, opens native libraries into it, clears the stack and runs binder, delegate and
 * coroutine registration. StartLua must follow: it adds the content search path, starts the state
 * and attaches a LuaLooper component that is given the state. Most call helpers look up a global
 * Lua function by name, run it and dispose the handle, doing nothing or returning the default when
 * the function is absent. ReleaseLua tears down the looper and the state and nulls both fields.
 */
using UnityEngine;
using LuaInterface;

namespace Framework
{
    public class LuaManager : ManagerBase
    {
        /// <summary>
        /// Set by StartLooper; null until StartLua has run and again after ReleaseLua.
        /// </summary>
        private LuaLooper _luaLooper;
        private LuaState _luaState;

        public LuaManager()
        {

        }

        // Use this for initialization
        public void Awake()
        {
            // Every later step in Awake works on this state, so it must exist before libraries are
            // opened or bindings added.
            _luaState = new LuaState();

            LuaStatePackage();
            // Empties the Lua stack, which includes the _LOADED table that OpenCjsonLibs pushes
            // and never pops.
            _luaState.LuaSetTop(0);
            LuaBinder.Bind(_luaState);
            DelegateFactory.Init();
            // Register receives this component along with the state.
            LuaCoroutine.Register(_luaState, this);
        }

        public void StartLua()
        {
            // ResetPath runs before Start, so the lua folder is already on the search path when
            // the state starts.
            ResetPath();
            _luaState.Start();
            StartLooper();
        }

        private void StartLooper()
        {
            // Adds the looper to this manager's GameObject and hands it the state through its
            // luaState field.
            _luaLooper = gameObject.AddComponent<LuaLooper>();
            _luaLooper.luaState = _luaState;
        }

        protected void OpenCjsonLibs()
        {
            // Pushes the registry's _LOADED table, Lua's table of loaded modules, so that require
            // finds each cjson variant; it stays at index -2 while each opened module sits on top.
            _luaState.LuaGetField(LuaIndexes.LUA_REGISTRYINDEX, "_LOADED");
            _luaState.OpenLibs(LuaDLL.luaopen_cjson);
            // Pops the cjson table into _LOADED["cjson"], leaving _LOADED on top again for the
            // safe variant.
            _luaState.LuaSetField(-2, "cjson");
            _luaState.OpenLibs(LuaDLL.luaopen_cjson_safe);
            _luaState.LuaSetField(-2, "cjson.safe");
        }

        private void LuaStatePackage()
        {
            _luaState.OpenLibs(LuaDLL.luaopen_pb);
            _luaState.OpenLibs(LuaDLL.luaopen_lpeg);
            _luaState.OpenLibs(LuaDLL.luaopen_bit);
            _luaState.OpenLibs(LuaDLL.luaopen_socket_core);
            OpenCjsonLibs();
        }

        private void ResetPath()
        {
            // Joined with no separator, so any trailing slash has to come from AppContentPath.
            _luaState.AddSearchPath(Extension.NumberFormatter.AppContentPath() + "lua");
        }

        // 执行Lua文件
        public void RunFile(string filename)
        {
            _luaState.DoFile(filename);
        }

        // 执行无返回值的函数
        public void CallFunction(string funcName)
        {
            // A null result means no global function of that name, and the call is skipped without
            // error.
            LuaFunction func = _luaState.GetFunction(funcName);
            if (func != null)
            {
                func.Call();
                // The handle is released after each call, so every call repeats the lookup.
                func.Dispose();
            }
        }

        // 执行有1个参数的函数
        public void CallFunction<T>(string funcName, T args)
        {
            LuaFunction func = _luaState.GetFunction(funcName);
            if (func != null)
            {
                func.Call(args);
                func.Dispose();
            }
        }

        // 执行有2个参数的函数
        public void CallFunction<T1, T2>(string funcName, T1 args1, T2 args2)
        {
            LuaFunction func = _luaState.GetFunction(funcName);
            if (func != null)
            {
                func.Call(args1, args2);
                func.Dispose();
            }
        }

        // 执行有1个返回值的函数
        public R1 InvokeFunction<R1>(string funcName)
        {
            // Stays default(R1), e.g. 0 for int or null for a class, when the function isn't
            // found.
            R1 result = default(R1);
            LuaFunction func = _luaState.GetFunction(funcName);
            if (func != null)
            {
                result = func.Invoke<R1>();
                func.Dispose();
            }
            return result;
        }

        // 执行lua脚本字符串
        public R1 DoString<R1>(string luaString)
        {
            R1 result = default(R1);
            // Null or empty script text is not run and yields default(R1).
            if (!string.IsNullOrEmpty(luaString))
            {
                result = this._luaState.DoString<R1>(luaString, "LuaState.cs");
            }
            return result;
        }

        // 执行多返回值的函数
        public object[] CallFunctionReturnValues(string funcName, params object[] args)
        {
            LuaFunction func = _luaState.GetFunction(funcName);
            if (func != null)
            {
                // Null here means the function wasn't found, not that it returned nothing.
                return func.Call(args);
            }
            return null;
        }

        // 强制垃圾回收
        public void LuaGarbageCollect()
        {
            // Runs a full Lua garbage collection cycle.
            _luaState.LuaGC(LuaGCOptions.LUA_GCCOLLECT);
        }

        public void ReleaseLua()
        {
            // The null check makes a second call, or one made before Awake, do nothing.
            if (_luaState != null)
            {
                if (_luaLooper != null)
                {
                    // The looper is destroyed first, while the state it was given still exists.
                    _luaLooper.Destroy();
                    _luaLooper = null;
                }

                _luaState.Dispose();
                _luaState = null;
            }
        }
    }
}
