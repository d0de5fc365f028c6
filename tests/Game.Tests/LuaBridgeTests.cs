/*
 * Checks the bridge between C# and Lua: script files from the data folder, global and dotted
 * function paths, forced garbage collection, the per-frame Update loop, native libraries, and the
 * XDebug, XDevice and EventObject bindings. Every test starts the app and uses its LuaManager.
 * PCall wraps a snippet in pcall so an error comes back as text instead of a thrown exception.
 */
using System;
using System.IO;
using Framework;
using LuaInterface;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LuaBridgeTests : AppTest
    {
        LuaManager StartLua()
        {
            StartApp();
            return Manager<LuaManager>();
        }

        string PCall(LuaManager lua, string code)
        {
            // Returns "true: value" or "false: error". Errors carry the LuaState.cs chunk name as
            // a prefix, as the expected messages show.
            return lua.DoString<string>("local ok, e = pcall(function() " + code + " end) return tostring(ok) .. ': ' .. tostring(e)");
        }

        [Fact]
        public void LuaManagerRunsFilesAndCallsFunctions()
        {
            var lua = StartLua();
            // RunFile below takes only the name and finds this file under dataPath/lua.
            File.WriteAllText(Path.Combine(dataPath, "lua", "Probe.lua"),
                "Probe = { seen = {} }\n" +
                "function Probe.Zero() table.insert(Probe.seen, 'zero') end\n" +
                "function Probe.One(a) table.insert(Probe.seen, 'one ' .. a) end\n" +
                "function Probe.Two(a, b) table.insert(Probe.seen, 'two ' .. a .. ' ' .. b) end\n" +
                "function Probe.Seen() return table.concat(Probe.seen, ', ') end\n" +
                "function Probe.Many(a, b) return a * 2, b .. '!', true end\n");

            lua.RunFile("Probe");
            lua.CallFunction("Probe.Zero");
            lua.CallFunction("Probe.One", 5);
            lua.CallFunction("Probe.Two", "x", 7);
            // Calls to missing functions or tables are absorbed without an exception and leave
            // nothing in Probe.seen.
            lua.CallFunction("Probe.Missing");
            lua.CallFunction("Missing.One", 1);
            lua.CallFunction("Missing", 1, 2);

            Assert.Equal("zero, one 5, two x 7", lua.InvokeFunction<string>("Probe.Seen"));
            // Missing functions give null. Numbers come back as double, so 3 * 2 arrives as 6.0.
            Assert.Null(lua.InvokeFunction<string>("Probe.Missing"));
            Assert.Equal(42, lua.DoString<int>("return 6 * 7"));
            Assert.Equal(new object[] { 6.0, "b!", true }, lua.CallFunctionReturnValues("Probe.Many", 3, "b"));
            Assert.Null(lua.CallFunctionReturnValues("Probe.Missing"));
        }

        [Fact]
        public void LuaGarbageCollectCollectsUnreachableTables()
        {
            var lua = StartLua();
            // With the collector stopped, the weakly keyed empty table survives until
            // LuaGarbageCollect forces a cycle. This shows the call collects by itself rather than
            // relying on the automatic collector.
            lua.DoString<object>("collectgarbage('stop') weak = setmetatable({}, { __mode = 'k' }) weak[{}] = true");
            Assert.True(lua.DoString<bool>("return next(weak) ~= nil"));

            lua.LuaGarbageCollect();

            // Restarting the collector restores normal collection for the rest of this state.
            Assert.True(lua.DoString<bool>("collectgarbage('restart') return next(weak) == nil"));
        }

        [Fact]
        public void LooperCallsUpdateEachFrameUntilReleaseLua()
        {
            var lua = StartLua();
            // Defining a global Update is enough for the looper to call it once per frame.
            lua.DoString<object>("frames = 0 function Update(dt) frames = frames + 1 end");
            EngineLoop.Frame();
            EngineLoop.Frame();
            EngineLoop.Frame();
            Assert.Equal(3, lua.DoString<int>("return frames"));

            // A second ReleaseLua must not fail; afterward the looper component is gone and
            // running frames logs no error.
            lua.ReleaseLua();
            lua.ReleaseLua();
            EngineLoop.Run(0.1f);

            Assert.Null(lua.gameObject.GetComponent<LuaLooper>());
            Assert.False(Logged("Error:"));
        }

        [Fact]
        public void NativeLibrariesAreUsableFromLua()
        {
            var lua = StartLua();
            // With package.cpath cleared there is no C search path, so these modules cannot load
            // from library files on disk. safe.decode returns nil on bad input instead of raising.
            string result = lua.DoString<string>(
                "package.cpath = ''\n" +
                "local cjson, safe = require 'cjson', require 'cjson.safe'\n" +
                "local lpeg, bit, socket = require 'lpeg', require 'bit', require 'socket.core'\n" +
                "return table.concat({ cjson.encode({ 1, 'a' }), cjson.decode('{\"k\":5}').k, tostring(safe.decode('{')),\n" +
                "    lpeg.match(lpeg.C(lpeg.R('az') ^ 1), 'abc1'), bit.band(0xff, 0x0f), bit.lshift(1, 4),\n" +
                "    type(socket.gettime()), type(socket.tcp) }, ' ')");
            Assert.Equal("[1,\"a\"] 5 nil abc 15 16 number function", result);
        }

        [Fact]
        public void XDebugLogsThroughTheLogger()
        {
            var lua = StartLua();
            lua.DoString<object>("XDebug.Log('from lua') XDebug.LogError('failed in lua') XDebug.Log(12) XDebug.Break()");

            Assert.True(Logged("Log: from lua"));
            Assert.True(Logged("Error: failed in lua"));
            Assert.True(Logged("Log: 12"));
        }

        [Theory]
        [InlineData("XDebug.Log('a', 'b')", "no overload for method takes '2' arguments (1 expected)")]
        [InlineData("XDebug.Log({})", "bad argument #1 (string expected, got table)")]
        [InlineData("XDevice.SetScreenOrientation(1)", "bad argument #1 (boolean expected, got number)")]
        [InlineData("XDevice.SetScreenOrientation(true, false)", "invalid arguments to method: Extension.XDevice.SetScreenOrientation")]
        public void WrongArgumentsRaiseALuaErrorThatPcallCatches(string call, string message)
        {
            var lua = StartLua();
            // A known orientation lets the test see that the rejected SetScreenOrientation call
            // changed nothing.
            Screen.orientation = ScreenOrientation.LandscapeLeft;

            Assert.Equal("false: [string \"LuaState.cs\"]:1: " + message, PCall(lua, call));

            // After an error a frame still runs, and the state keeps serving later calls.
            EngineLoop.Frame();
            Assert.Equal(ScreenOrientation.LandscapeLeft, Screen.orientation);
            Assert.Equal("true: nil", PCall(lua, "XDebug.Log('goes on')"));
            Assert.True(Logged("Log: goes on"));
        }

        [Fact]
        public void XDeviceAnswersFromDeviceInfo()
        {
            var lua = StartLua();
            Func<string, object> call = name => lua.DoString<object>("return XDevice." + name + "()");

            // The UUID is the Unity device id. The UDID is 32 characters and stable between calls,
            // IMSI and push token are empty, and sizes reach Lua as doubles.
            Assert.Equal(SystemInfo.deviceUniqueIdentifier, call("GetUUID"));
            Assert.Equal(call("GetUUID"), call("GetUUID"));
            string udid = (string)call("GetUDID");
            Assert.Equal(32, udid.Length);
            Assert.Equal(udid, call("GetUDID"));
            Assert.Equal("", call("GetIMSI"));
            Assert.Equal("", call("GetPushToken"));
            Assert.Equal(SystemInfo.deviceModel, call("GetDeviceName"));
            Assert.Equal(SystemInfo.operatingSystem, call("GetOSVersion"));
            Assert.Equal(new object[] { 1280.0, 720.0, 1280.0, 720.0 },
                new[] { call("GetScreenWidth"), call("GetScreenHeight"), call("GetNativeWidth"), call("GetNativeHeight") });
            Assert.Equal((double)NetworkReachability.ReachableViaLocalAreaNetwork, call("GetNetworkType"));
            Assert.Equal(true, call("IsWifi"));
            Assert.Equal(Extension.DeviceInfo.GetLanguageCode(), call("GetLanguageName"));
            Assert.Equal((double)Application.systemLanguage, call("GetLanguageCode"));

            // The cache stores values as strings in PlayerPrefs; after deletion GetCache returns
            // an empty string.
            lua.DoString<object>("XDevice.SetCache('level', 12)");
            Assert.Equal("12", PlayerPrefs.GetString("level"));
            Assert.Equal("12", lua.DoString<string>("return XDevice.GetCache('level')"));
            lua.DoString<object>("XDevice.DeleteKey('level')");
            Assert.False(PlayerPrefs.HasKey("level"));
            Assert.Equal("", lua.DoString<string>("return XDevice.GetCache('level')"));

            // true selects landscape, reported as 3, and no argument selects portrait, reported as
            // 1; true followed by false also ends in portrait.
            lua.DoString<object>("XDevice.SetScreenOrientation(true)");
            Assert.Equal(ScreenOrientation.LandscapeLeft, Screen.orientation);
            Assert.Equal(3.0, call("GetScreenOrientation"));
            lua.DoString<object>("XDevice.SetScreenOrientation()");
            Assert.Equal(ScreenOrientation.Portrait, Screen.orientation);
            Assert.Equal(1.0, call("GetScreenOrientation"));
            lua.DoString<object>("XDevice.SetScreenOrientation(true) XDevice.SetScreenOrientation(false)");
            Assert.Equal(1.0, call("GetScreenOrientation"));
        }

        [Fact]
        public void EventObjectAddAndSubGiveADelegateThatCallsTheLuaFunction()
        {
            var lua = StartLua();
            // Add and Sub apply Lua's + and - to the event object. The result is that same object,
            // now marking the operation and holding a C# delegate that calls f.
            lua.DoString<object>(
                "calls = 0 function f() calls = calls + 1 end\n" +
                "function Add(ev) ev = ev + f kept = ev text = tostring(ev) end\n" +
                "function Sub(ev) ev = ev - f kept = ev end");
            var ev = new EventObject(typeof(Action));

            lua.CallFunction("Add", ev);
            Assert.Equal(EventOp.Add, ev.op);
            Assert.Same(ev, lua.DoString<object>("return kept"));
            Assert.Equal(ev.ToString(), lua.DoString<string>("return text"));
            // The delegate is an Action that calls f under either operation, so calls reaches 1
            // and then 2.
            Assert.IsType<Action>(ev.func).Invoke();
            Assert.Equal(1, lua.DoString<int>("return calls"));

            lua.CallFunction("Sub", ev);
            Assert.Equal(EventOp.Sub, ev.op);
            Assert.IsType<Action>(ev.func).Invoke();
            Assert.Equal(2, lua.DoString<int>("return calls"));
            // Adding a number instead of a function fails the check on argument #2.
            Assert.Equal("false: [string \"LuaState.cs\"]:1: bad argument #2 (Action expected, got number)", PCall(lua, "return kept + 1"));
        }
    }
}
