using UnityEngine;

/// <summary>
/// 按时间推进的填充进度条
/// </summary>
public class UISpriteFillAmount : MonoBehaviour
{
    private UISprite uiSprite;  //进度条sprite
    private float value;        //填充值
    private float elapsed;      //累计时间
    private float duration = 1; //实际动画播放时间 default:1s
    void Awake()
    {
        uiSprite = GetComponent<UISprite>();
    }

    /// <summary>
    ///  用于 思考时间进度条 的显示
    /// </summary>
    /// <param name="minValue">需要开始播放的当前进度条状态 0未开始</param>
    /// <param name="time">实际动画播放时间</param>
    public void StartFillAmountAnim(float minValue, float time)
    {
        duration = time;
        elapsed = 0;
        //如果当前进度条状态已完成则从头开始
        if (minValue < 1)
            value = minValue;
        else
            value = 0;
    }
    void Update()
    {
        //如果进度条当前进度未完成
        if (value < 1)
        {
            elapsed += Time.deltaTime; //累计时间
            value += Time.deltaTime / duration;    //以时间计数进度条进度
            uiSprite.fillAmount = value;
        }
        else
        {
            uiSprite.fillAmount = 1;
        }
    }
}
