// Stands in for tolua's runtime (small types): delegates, attributes, enums, constants and EventObject.
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace LuaInterface
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int LuaCSFunction(IntPtr L);

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type t)
        {
        }
    }

    public class LuaException : Exception
    {
        public LuaException(string message) : base(message)
        {
        }
    }

    public struct LuaByteBuffer
    {
        public byte[] buffer;

        public LuaByteBuffer(byte[] buf)
        {
            buffer = buf;
        }
    }

    public static class LuaIndexes
    {
        public const int LUA_REGISTRYINDEX = -10000;
        public const int LUA_GLOBALSINDEX = -10002;
    }

    static class LuaTypes
    {
        public const int LUA_TNIL = 0;
        public const int LUA_TBOOLEAN = 1;
        public const int LUA_TNUMBER = 3;
        public const int LUA_TSTRING = 4;
        public const int LUA_TTABLE = 5;
        public const int LUA_TFUNCTION = 6;
        public const int LUA_TUSERDATA = 7;
    }

    public enum LuaGCOptions
    {
        LUA_GCCOLLECT = 2,
    }

    public enum EventOp
    {
        None,
        Add,
        Sub,
    }

    // What `event + f` / `event - f` in Lua hands back to C#: the delegate and whether to add or remove it.
    public class EventObject
    {
        public Delegate func;
        public readonly Type type;
        public EventOp op;

        public EventObject(Type t)
        {
            type = t;
        }
    }

    public static class LuaCoroutine
    {
        static MonoBehaviour behaviour;

        // Lua's own coroutines need nothing more here; the behaviour is only kept alive with the state.
        public static void Register(LuaState state, MonoBehaviour behaviour)
        {
            LuaCoroutine.behaviour = behaviour;
        }
    }
}
