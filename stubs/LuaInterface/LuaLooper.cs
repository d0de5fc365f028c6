// Stands in for tolua's runtime (LuaLooper): calls the Lua globals Update and LateUpdate every frame.
using UnityEngine;

namespace LuaInterface
{
    public class LuaLooper : MonoBehaviour
    {
        public LuaState luaState;

        void Update()
        {
            CallGlobal("Update", Time.deltaTime, Time.unscaledDeltaTime);
        }

        void LateUpdate()
        {
            CallGlobal("LateUpdate");
        }

        // A missing global is skipped; a Lua error is logged and the next frame goes on.
        void CallGlobal(string name, params object[] args)
        {
            LuaFunction func = null;
            try
            {
                func = luaState?.GetFunction(name, false);
                func?.Call(args);
            }
            catch (LuaException e)
            {
                Debug.LogError(e.Message);
            }
            func?.Dispose();
        }

        public void Destroy()
        {
            luaState = null;
            Destroy(this);
        }
    }
}
