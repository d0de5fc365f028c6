using UnityEngine;

namespace Framework
{
    /// <summary>
    /// Links a view to Lua: calls Awake, Start and OnDestroy of the Lua table named like the
    /// object.
    /// </summary>
    public class LuaBehaviour : MonoBehaviour
    {
        void Awake()
        {
            LuaManager lua = GetLua();
            if (lua != null)
            {
                lua.CallFunction(gameObject.name + ".Awake", gameObject);
            }
        }

        void Start()
        {
            CallLua("Start");
        }

        void OnDestroy()
        {
            CallLua("OnDestroy");
        }

        private void CallLua(string func)
        {
            LuaManager lua = GetLua();
            if (lua != null)
            {
                lua.CallFunction(gameObject.name + "." + func);
            }
        }

        private static LuaManager GetLua()
        {
            return AppSystem.Instance != null ? AppSystem.Instance.GetManager<LuaManager>() : null;
        }
    }
}
