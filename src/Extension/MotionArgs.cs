using UnityEngine;

namespace Extension
{
    /// <summary>
    /// Arguments of the TweenHelper *WithArgs helpers.
    /// </summary>
    public class MotionArgs
    {
        public Vector3 position;
        public float duration;
        public int ease;
        public float delay;
    }
}
