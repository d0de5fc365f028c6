using UnityEngine;

namespace Extension
{
    /// <summary>
    /// Arguments of the TweenHelper *WithArgs helpers.
    /// </summary>
    public class MotionArgs
    {
        public Vector3 IsPDrQwcE;
        public float viVguyGrM;
        public int ShJDAuaBTKkg;
        public float HFwrkWdbB;
    }
}
