using UnityEngine;

namespace Framework
{
    /// <summary>
    /// Start class, on the first scene's root object.
    /// </summary>
    public class Main : MonoBehaviour
    {
        void Awake()
        {
            if (AppConfig.DebugModel)
            {
                UIDebugView.Create();
            }
            AppSystem.Start(gameObject);
        }
    }
}
