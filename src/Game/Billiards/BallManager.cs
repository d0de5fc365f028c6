using Game.Engine;
using UnityEngine;

namespace Game.Billiards
{
    /// <summary>
    /// Runs the billiards engine over frames.
    /// </summary>
    public class BallManager : Framework.ManagerBase
    {
        private void Update()
        {
            // The engine's time unit is the second, as Time.deltaTime.
            GameEngine.Running(Time.deltaTime);
        }
    }
}
