// Stand-in for DragonBones' Unity armature: records the animation it was told to play and its flips, draws nothing.
using UnityEngine;

namespace DragonBones
{
    public class UnityArmatureComponent : MonoBehaviour
    {
        public readonly Animation animation = new Animation();
        public readonly Armature armature = new Armature();
    }

    public class Animation
    {
        public string lastAnimationName;
        public int playTimes;

        // Plays an animation playTimes times (the game passes -1 to loop); here it is only recorded.
        public void Play(string animationName, int playTimes)
        {
            lastAnimationName = animationName;
            this.playTimes = playTimes;
        }
    }

    public class Armature
    {
        public bool flipX;
        public bool flipY;
    }
}
