// Stand-in for NGUI's tweening and frame animation (UIPlayTween, UITweener, TweenPosition, TweenHeight, UISpriteAnimation), advanced per frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIPlayTween : MonoBehaviour
{
    public int tweenGroup;
    public bool resetOnPlay;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    private int playing;

    // Plays this object's tweeners of tweenGroup; onFinished fires once all of them have finished.
    public void Play(bool forward)
    {
        playing = 0;
        foreach (UITweener tw in gameObject.GetComponents<UITweener>())
        {
            if (tw.tweenGroup != tweenGroup)
            {
                continue;
            }
            tw.Play(forward);
            if (resetOnPlay)
            {
                tw.ResetToBeginning();
            }
            playing++;
            EventDelegate.Remove(tw.onFinished, OnTweenFinished);
            EventDelegate.Add(tw.onFinished, OnTweenFinished, true);
        }
        if (playing == 0)
        {
            EventDelegate.Execute(onFinished);
        }
    }

    private void OnTweenFinished()
    {
        if (--playing == 0)
        {
            EventDelegate.Execute(onFinished);
        }
    }
}

// Moves a factor 0..1 by deltaTime / duration each frame in the play direction; enabled while playing.
public abstract class UITweener : MonoBehaviour
{
    public float duration = 1f;
    public int tweenGroup;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    private float factor;
    private int direction = 1;

    public void Play(bool forward)
    {
        direction = forward ? 1 : -1;
        enabled = true;
    }

    public void ResetToBeginning()
    {
        factor = direction > 0 ? 0f : 1f;
        OnUpdate(factor);
    }

    /// <summary>
    /// A single linear run on Time.deltaTime, with none of the delay, style, animation curve or
    /// ignoreTimeScale that NGUI's UITweener has.
    /// </summary>
    protected void Update()
    {
        float step = duration > 0f ? Time.deltaTime / duration : 1f;
        factor = Math.Max(0f, Math.Min(1f, factor + direction * step));
        OnUpdate(factor);
        if (factor == (direction > 0 ? 1f : 0f))
        {
            enabled = false;
            EventDelegate.Execute(onFinished);
        }
    }

    protected abstract void OnUpdate(float factor);
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void OnUpdate(float factor)
    {
        transform.localPosition = from + (to - from) * factor;
    }
}

public class TweenHeight : UITweener
{
    public int from = 100;
    public int to = 100;

    protected override void OnUpdate(float factor)
    {
        GetComponent<UIWidget>().height = (int)Math.Round(from + (to - from) * factor);
    }
}

// Steps the UISprite through the atlas sprites named namePrefix* (sorted), framesPerSecond frames a second.
public class UISpriteAnimation : MonoBehaviour
{
    public int framesPerSecond = 30;
    public bool loop = true;
    public bool Snap = true;
    public int maxFrame;
    public EventDelegate.Callback OnComplete;

    private string prefix = "";
    private List<string> frames = new List<string>();
    private int index;
    private float elapsed;
    private bool active = true;

    // Changing the prefix rebuilds the frame list.
    public string namePrefix
    {
        get { return prefix; }
        set
        {
            if (prefix != value)
            {
                prefix = value;
                RebuildSpriteList();
            }
        }
    }

    public int Index
    {
        get { return index; }
        set { index = value; }
    }

    // Frames in use: all of them, or the first maxFrame.
    private int FrameCount
    {
        get { return maxFrame > 0 ? Math.Min(maxFrame, frames.Count) : frames.Count; }
    }

    // Plays on from the current frame, which is shown at once.
    public void Play()
    {
        active = true;
        ShowFrame();
    }

    public void ResetToBeginning()
    {
        index = 0;
        elapsed = 0f;
        ShowFrame();
    }

    public void RebuildSpriteList()
    {
        frames.Clear();
        UISprite sprite = GetComponent<UISprite>();
        if (sprite != null && sprite.atlas != null)
        {
            foreach (UISpriteData data in sprite.atlas.spriteList)
            {
                if (data.name.StartsWith(prefix ?? "", StringComparison.Ordinal))
                {
                    frames.Add(data.name);
                }
            }
        }
        frames.Sort(string.CompareOrdinal);
    }

    private void Start()
    {
        RebuildSpriteList();
    }

    // A non-looping run stops after its last frame, rewinds its index to 0 and fires OnComplete.
    private void Update()
    {
        if (!active || FrameCount == 0 || framesPerSecond <= 0)
        {
            return;
        }
        elapsed += Time.deltaTime;
        // Catches up on long frames, where NGUI's UISpriteAnimation moves at most one frame per
        // Update. At 30 frames a second, a 0.12 s deltaTime advances three frames in one Update
        // here.
        while (active && elapsed >= 1f / framesPerSecond)
        {
            elapsed -= 1f / framesPerSecond;
            if (++index < FrameCount)
            {
                ShowFrame();
            }
            else if (loop)
            {
                index = 0;
                ShowFrame();
            }
            else
            {
                index = 0;
                elapsed = 0f;
                active = false;
                if (OnComplete != null)
                {
                    OnComplete();
                }
            }
        }
    }

    private void ShowFrame()
    {
        UISprite sprite = GetComponent<UISprite>();
        if (sprite != null && index < FrameCount)
        {
            sprite.spriteName = frames[index];
            if (Snap)
            {
                sprite.MakePixelPerfect();
            }
        }
    }
}
