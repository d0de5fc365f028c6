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
            // The console opens its day log after the start, whose first-start extraction wipes the persistent folder.
            AppSystem.Start(gameObject);
            if (AppConfig.DebugModel)
            {
                UIDebugView.Create();
            }
        }
    }
}
