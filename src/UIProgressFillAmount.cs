/*
 * Tweens a UIProgressBar's value linearly to a target clamped to 0..1, and keeps the component
 * enabled only while a tween runs. Play sets up the tween and Update interpolates it each frame.
 * At the end it snaps to the target, calls the optional Lua function and disables itself.
 */
using LuaInterface;
using UnityEngine;

[RequireComponent(typeof(UIProgressBar))]
public class UIProgressFillAmount : MonoBehaviour
{
    public bool isAlwaysForward = false; // 如果总是向前移动 则是fromValue和toValue各围绕边缘各走一半

    private float elapsed = 1f;
    private float duration = 0f;
    private float toValue;
    private float fromValue;
    private UIProgressBar progress;
    private LuaFunction func;

    void Awake()
    {
        progress = GetComponent<UIProgressBar>();
        enabled = false;
    }

    public void Play(float time,float toValue, bool isBegin)
    {
        enabled = true;
        elapsed = 0;
        duration = time;
        // Without isBegin the tween continues from the bar's current value.
        if(isBegin)
            fromValue = 0f;
        else
            fromValue = progress.value;
        this.toValue = Mathf.Clamp(toValue, 0f, 1f);
    }

    public void SetLuaFunc(LuaFunction func)
    {
        this.func = func;
    }

    public void Stop()
    {
        fromValue = 0f;
        toValue = 0f;
        duration = 0f;
        elapsed = 0f;
        func = null;
    }

    public float GetFillAmount()
    {
        return progress.value;
    }

    void Update()
    {
        elapsed += Time.deltaTime;
        if (elapsed < duration && fromValue != toValue)
        {
            if (isAlwaysForward && toValue < fromValue)
            {
                // When moving forward to a smaller target, the value wraps past 1. From 0.8 to 0.2
                // it covers 0.4, so halfway gives (0.4 * 0.5 + 0.8) % 1 = 0.
                progress.value = (((1f - fromValue) + toValue) * (elapsed / duration) + fromValue) % 1F;
            }
            else
            {
                progress.value = ((toValue - fromValue) * (elapsed / duration) + fromValue);
            }
        }
        else
        {
            fromValue = toValue;
            progress.value = fromValue;
            elapsed = 0;

            if(func != null)
                func.Call();

            // The Lua function stays set, so it runs again at the end of each later tween until
            // Stop clears it.
            enabled = false;
        }
    }

    private void OnDestroy()
    {
        if(func != null)
        {
            func.Dispose();
            func = null;
        }
    }
}
