/*
 * Starts the app from a fresh data folder, then checks the startup label, the extracted asset list
 * and Lua script, and the logged version line.
 */
using System.IO;
using Xunit;

namespace Game.Tests
{
    public class StartTests : AppTest
    {
        [Fact]
        public void FirstStartExtractsThePackageStartsLuaAndRunsVersion()
        {
            var text = StartApp();
            Assert.Equal("Checking for update...", text.text);
            Assert.True(File.Exists(Path.Combine(dataPath, "assets.txt")));
            Assert.True(File.Exists(Path.Combine(dataPath, "lua", "Version.lua")));
            Assert.True(Logged("Log: Version 1.0.0, support 1.0.0"));
        }
    }
}
