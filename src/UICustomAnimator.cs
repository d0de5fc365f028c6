using UnityEngine;

/// <summary>
/// Plays named frame animations through the object's UISpriteAnimation: the frames of an
/// animation are the sprites whose names start with it.
/// </summary>
public class UICustomAnimator : MonoBehaviour
{
    public void Play(string animation)
    {
        UISpriteAnimation anim = GetComponent<UISpriteAnimation>();
        anim.namePrefix = animation;
        anim.RebuildSpriteList();
        anim.ResetToBeginning();
        anim.enabled = true;
        anim.Play();
    }

    /// <summary>
    /// Back to the first frame, stopped.
    /// </summary>
    public void Reset()
    {
        UISpriteAnimation anim = GetComponent<UISpriteAnimation>();
        anim.ResetToBeginning();
        anim.enabled = false;
    }
}
