/*
 * Drives a UIBasicSprite's fillAmount from a countdown. Play stores the total and remaining
 * seconds, and each frame Update subtracts the elapsed time and redraws. Forward fills from 0 to 1
 * as time runs out; Backward empties from 1 to 0. Stop and any duration of zero or less set the
 * remaining time to 0, which Update treats as idle.
 */
using UnityEngine;

/// <summary>
/// 添加根据倒计时进度播放的动画效果
/// </summary>
[RequireComponent(typeof(UIBasicSprite))]
public class UISpriteFill : MonoBehaviour
{
    public enum FillType
    {
        Forward,
        Backward,
    }
    [SerializeField]
    protected FillType type = FillType.Forward;     //进度条方向

    protected UIBasicSprite sprite;
    protected float maxValue;           //总数
    protected float curValue;           //当前剩余值

    public float playDurationOnAwake;   //唤醒时播放动画时长
    public bool playOnAwake;            //唤醒时是否播放

    void Awake()
    {
        sprite = GetComponent<UIBasicSprite>();
    }

    void OnEnable()
    {
        if (playOnAwake)
            Play(playDurationOnAwake);
    }

    /// <summary>
    ///  开始进度条
    /// </summary>
    /// <param name="duration">倒计时</param>
    public virtual void Play(float duration)
    {
        if (duration > 0)
        {
            maxValue = duration;
            curValue = duration;
            // Draws at once, so the first frame shows the full remaining time.
            UpdateView();
        }
        else
        {
            Stop();
        }
    }

    /// <summary>
    ///  结束播放
    /// </summary>
    public virtual void Stop()
    {
        // A maxValue of 1 keeps UpdateView from dividing by zero while the remaining time is 0.
        maxValue = 1.0f;
        curValue = 0.0f;
        UpdateView();
    }

    /// <summary>
    /// 更新
    /// </summary>
    protected virtual void Update()
    {
        //不在计时状态
        if (curValue == 0)
        {
            return;
        }
        //在进度条计时进度内
        if (curValue > 0)
        {
            // The last tick can drop below zero; the next frame clamps it to 0, after which Update
            // returns early.
            curValue -= Time.deltaTime; //减去自上次帧执行后经过的秒数
            UpdateView();
        }
        else
        {
            curValue = 0.0f;
            UpdateView();
        }
    }

    /// <summary>
    /// 更新进度条显示填充范围
    /// </summary>
    private void UpdateView()
    {
        switch (type)
        {
            case FillType.Forward:
                sprite.fillAmount = 1.0f - curValue / maxValue;
                break;
            case FillType.Backward:
                sprite.fillAmount = curValue / maxValue;
                break;
            default:
                break;
        }
    }
}
