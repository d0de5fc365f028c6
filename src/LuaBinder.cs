using LuaInterface;

// Registers into Lua every C# binding the project holds.
public static class LuaBinder
{
    public static void Bind(LuaState L)
    {
        LuaInterface_EventObjectWrap.Register(L);
        DebugLibrary.RegisterLibrary(L);
        DeviceLibrary.RegisterLibrary(L);
    }
}
