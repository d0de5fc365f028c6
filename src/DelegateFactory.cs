using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using LuaInterface;

// Builds C# delegates that call Lua functions (used by ToLua.CheckDelegate).
public static class DelegateFactory
{
    // Delegates are built on demand for any delegate type, so there is nothing to register.
    public static void Init()
    {
    }

    // A delegate of type t that calls func with its arguments and returns func's first result.
    public static Delegate CreateDelegate(Type t, LuaFunction func)
    {
        MethodInfo invoke = t.GetMethod("Invoke");
        ParameterExpression[] ps = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
        Expression body = Expression.Call(Expression.Constant(func), typeof(LuaFunction).GetMethod("Call", new[] { typeof(object[]) }),
            Expression.NewArrayInit(typeof(object), ps.Select(p => Expression.Convert(p, typeof(object)))));
        if (invoke.ReturnType != typeof(void))
        {
            body = Expression.Call(typeof(LuaFunction).GetMethod("First", BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(invoke.ReturnType), body);
        }
        return Expression.Lambda(t, body, ps).Compile();
    }
}
