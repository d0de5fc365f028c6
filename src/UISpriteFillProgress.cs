/*
 * Adds four timed stages to the countdown fill. After the base update each frame, state advances
 * when fillAmount drops below 0.7, 0.3 and then 0.01; each advance can recolour the sprite and
 * calls the Lua callback with the new stage number. Because the checks form an else-if chain, at
 * most one stage advances per frame. The falling thresholds follow a fill that shrinks over time,
 * as with Backward.
 */
using UnityEngine;
using LuaInterface;

/// <summary>
/// 带阶段回调和变色的倒计时进度条
/// </summary>
public class UISpriteFillProgress : UISpriteFill
{
    /** 通知 */
    private LuaFunction callback = null;
    private int state = 0;

    private Color color1 = new Color(0.1f, 1.0f, 0.0f, 1.0f);
    private Color color2 = new Color(1.0f, 1.0f, 0.0f, 1.0f);
    private Color color3 = new Color(1.0f, 0.1f, 0.0f, 1.0f);
    /// <summary>
    /// The last stage colour has zero alpha, so the sprite turns invisible when it is applied.
    /// </summary>
    private Color color4 = new Color(1.0f, 0.1f, 0.0f, 0.0f);

    public bool changeColorByTime = true;
    public void StartProgress(float duration, LuaFunction func)
    {
        if (duration > 0)
        {
            // The stage is reset only for a positive duration; with zero or less, Play calls Stop
            // and the old stage is kept.
            state = 0;
        }
        callback = func;
        Play(duration);
    }

    /// <summary>
    /// 进度条更新
    /// </summary>
    protected override void Update()
    {
        base.Update();
        //当前计时
        if (curValue >= 0)
        {
            /*
             * state状态说明:
             * 0-3 计时中
             * 4   倒计时最后结束
             */
            if (state == 0 && sprite.fillAmount <= 1)
            {
                // fillAmount <= 1 holds for any fill at or below full, so stage 1 begins on the
                // first update after the reset.
                state = 1;

                if (changeColorByTime)
                    sprite.color = color1;
                
                if (callback != null)
                {
                    callback.Call(state);
                }
            }
            else if (state == 1 && sprite.fillAmount < 0.7f)
            {
                state = 2;
                
                if (changeColorByTime)
                    sprite.color = color2;

                if (callback != null)
                {
                    callback.Call(state);
                }
            }
            else if (state == 2 && sprite.fillAmount < 0.3f)
            {
                state = 3;
                
                if (changeColorByTime)
                    sprite.color = color3;

                if (callback != null)
                {
                    callback.Call(state);
                }
            }
            else if (state == 3 && sprite.fillAmount < 0.01f)
            {
                state = 4;
                
                if (changeColorByTime)
                    sprite.color = color4;

                if (callback != null)
                {
                    callback.Call(state);
                }
            }
        }
    }
}
