// Stands in for tolua's runtime (LuaFunction): a registry reference to a Lua function, called under lua_pcall.
using System;
using System.Globalization;

namespace LuaInterface
{
    public class LuaFunction : IDisposable
    {
        readonly LuaState state;
        internal int reference;

        internal LuaFunction(LuaState state, int reference)
        {
            this.state = state;
            this.reference = reference;
        }

        public void Call() => Call(new object[0]);

        public void Call<T1>(T1 arg1) => Call(new object[] { arg1 });

        public void Call<T1, T2>(T1 arg1, T2 arg2) => Call(new object[] { arg1, arg2 });

        public void Call<T1, T2, T3>(T1 arg1, T2 arg2, T3 arg3) => Call(new object[] { arg1, arg2, arg3 });

        // All results; a Lua error becomes a LuaException with Lua's message and traceback.
        public object[] Call(params object[] args)
        {
            if (reference == 0)
            {
                throw new LuaException("the Lua function is disposed");
            }
            return state.CallRef(reference, args);
        }

        public R Invoke<R>() => First<R>(Call(new object[0]));

        public void CallOnce()
        {
            Call();
            Dispose();
        }

        public void Dispose()
        {
            state.Unref(reference);
            reference = 0;
        }

        internal static R First<R>(object[] results)
        {
            object o = results.Length > 0 ? results[0] : null;
            return o == null ? default : o is R r ? r : (R)Convert.ChangeType(o, typeof(R), CultureInfo.InvariantCulture);
        }
    }
}
