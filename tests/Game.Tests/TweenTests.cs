using Extension;
using LuaInterface;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class TweenTests : AppTest
    {
        [Fact]
        public void MoveLocalToWithArgsWaitsItsDelayMovesOverFramesAndCallsLuaOnce()
        {
            StartApp();
            var done = Manager<Framework.LuaManager>().DoString<LuaFunction>("return function() XDebug.Log('moved') end");
            var go = new GameObject("Ball");
            var args = new MotionArgs { IsPDrQwcE = new Vector3(100, 0, 0), viVguyGrM = 0.5f, ShJDAuaBTKkg = 1, HFwrkWdbB = 0.25f };

            TweenHelper.MoveLocalToWithArgs(go, args, done);
            EngineLoop.Run(0.2f);
            Assert.Equal(0f, go.transform.localPosition.x);
            EngineLoop.Run(0.3f);
            Assert.InRange(go.transform.localPosition.x, 10f, 90f);
            Assert.False(Logged("moved"));
            EngineLoop.Run(0.5f);
            Assert.Equal(100f, go.transform.localPosition.x);
            Assert.Single(logs.FindAll(l => l == "Log: moved"));
        }
    }
}
