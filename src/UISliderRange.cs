/*
 * Turns a UISlider position into a money amount between a minimum and a maximum. It shows the
 * amount on a label, switches to a max marker at the top, and lights a row of chip transforms up
 * to the handle. SetRange needs the slider that Awake fetched; it resets the slider to 0 and
 * redraws. Each later slider change goes through the onChange hook into UpdateView, which reads
 * GetValue, refreshes the label, the max marker and the chips, then calls the Lua callback.
 * GetValue picks one of three step layouts, depending on how many minPerMoney units fit in the
 * range.
 */
using System;
using UnityEngine;
using LuaInterface;
using Extension;

/// <summary>
/// 加上数值显示的slider
/// </summary>
[RequireComponent(typeof(UISlider))]
public class UISliderRange : MonoBehaviour
{
    /** 数值显示 */
    public UILabel lbValue = null;
    /** 最大金额 */
    public GameObject goMax = null;

    /** 数值背景 */
    private GameObject goValue = null;
    /** 筹码 */
	public Transform[] transChips;

    /** 播放筹码滑动动画的gameObject */
    private GameObject playFrameGo;

    /** 最小值 */
    private long minValue = 0;
    /** 最大值 */
    private long maxValue = 1;
    /** 最小金额 */
    private long minPerMoney = 0;
    /** 数值区间内的筹码值*/
    private long rangeValue = 0;
    /** 已选中筹码显示的图片名 */
    public string frameName = "sliderchip_12";
    /** 分割区间大小 */
    private int[] SplitScale = new int[] { 50, 90 };
    /** 最大滑块步数 */
    private const int MaxScale = 51;

    /** 值变化后回调 */
    private LuaFunction func = null;

    /** 滑块 */
    private UISlider slider;

    /** 最大加注动画 */
    public bool bPlayingMaxAnima = true;

    void Awake()
    {
        // goValue is the label's own object, so the amount and its background hide together; with
        // no label it stays null and the visibility toggles are skipped.
        if (lbValue != null)
        {
            goValue = lbValue.gameObject;
        }

        slider = GetComponent<UISlider>();
        // Every change of the slider, by drag or by setting slider.value, redraws and fires the
        // Lua callback.
        EventDelegate.Add(slider.onChange, OnValueChanged);
    }

    /**
     * 设置滑块区间
     */
    public void SetRange(long minValue, long maxValue, long minPerMoney, LuaFunction func)
    {
        this.minValue = minValue;
        this.maxValue = maxValue;
        this.minPerMoney = minPerMoney;
        // The earlier Lua callback is released before it is replaced, so its reference is not
        // kept.
        if (this.func != null)
        {
            this.func.Dispose();
        }
        this.func = func;

        rangeValue = maxValue - minValue;
        // One step per minPerMoney plus the end point, capped at 51. For example, range 2000 with
        // minPerMoney 100 gives ceil(20)+1 = 21 steps, while range 10000 gives 101, capped to 51.
        // A minPerMoney of zero makes the float division infinite or NaN, and either way the
        // result is 51.
        slider.numberOfSteps = (int)Mathf.Min(
                Mathf.Ceil((((float)rangeValue) / minPerMoney) + 1),
                MaxScale);

        // 使用区间内返回值从0开始
        slider.value = 0;
        // Redraws at once, so the new callback is called with the slider at the minimum.
        UpdateView();
    }

    public void OnValueChanged()
    {
        UpdateView();
    }

    /**
     * 更新UI
     */
    private void UpdateView()
    {
        long money = GetValue();
        // Any amount below maxValue shows as formatted text; reaching maxValue hides the amount
        // and shows goMax instead.
        if (money < maxValue)
        {
            if (lbValue != null)
            {
                lbValue.text = NumberFormatter.FormatMoney(money);
            }
            if (goValue != null)
            {
                GameObjectExtensions.SetVisibleByZ(goValue, true);
            }
            if (goMax != null)
            {
                goMax.SetActive(false);
            }
        }
        else
        {
            if (goValue != null)
            {
                GameObjectExtensions.SetVisibleByZ(goValue, false);
            }
            if (goMax != null)
            {
                goMax.SetActive(true);
                if (bPlayingMaxAnima)
                {
                    // The animation restarts on every update that lands at the maximum, not only
                    // the first, while bPlayingMaxAnima is set.
                    TweenHelper.PlayAnimator(goMax, "Ani_allin");
                }
            }
        }

        UpdateChipsView();

        if (func != null)
        {
            // The callback gets no arguments, so the current amount has to be read back through
            // GetValue.
            func.Call();
        }
    }

    private void UpdateChipsView()
    {
        if (transChips == null || transChips.Length == 0)
        {
            return;
        }

        // Index of the chip under the handle, truncated. For example, 10 chips at value 0.5 give
        // (int)(0.5*9) = 4, so chips 0 to 4 are lit and 5 to 9 are parked.
        int play_index = (int)(slider.value * (transChips.Length - 1));

        for (int i = 0; i < transChips.Length; i++)
        {
            // A local z of 100000 marks a chip as parked; the loop tests z >= 10000 for parked and
            // uses z 0 for shown.
            Vector3 temp_pos = transChips[i].localPosition;
            if (i <= play_index)
            {
                TweenHelper.StopSpriteAnimation(transChips[i].gameObject, true);
                if (i == play_index)
                {
                    // The chip under the handle is parked with a random x jitter, and PlayFrame
                    // brings it back 0.1 s later. CancelInvoke keeps only the latest pending call,
                    // so fast drags do not stack them.
                    playFrameGo = transChips[i].gameObject;
                    temp_pos.x = UnityEngine.Random.Range(-5, 5);
                    temp_pos.z = 100000;
                    transChips[i].localPosition = temp_pos;

                    CancelInvoke("PlayFrame");
                    Invoke("PlayFrame", 0.1f);
                }
                else
                {
                    // Chips below the handle get the selected sprite, and they are moved only when
                    // parked, so shown chips keep their jitter.
                    GameObjectExtensions.SetSpriteName(transChips[i].gameObject, frameName);
                    if(temp_pos.z >= 10000)
                    {
                        temp_pos.x = UnityEngine.Random.Range(-5, 5);
                        temp_pos.z = 0;
                        transChips[i].localPosition = temp_pos;
                    }
                }
            }
            else
            {
                // Chips past the handle are parked unless they already are.
                if (i > play_index && temp_pos.z < 10000)
                {
                    temp_pos.z = 100000;
                    transChips[i].localPosition = temp_pos;
                }
            }
        }
    }

    public long GetValue()
    {
        float scaleValue = slider.value; 
        // The ends are exact: 1 returns maxValue and 0 returns minValue, whatever the step
        // rounding would give.
        if (scaleValue >= 1)
        {
            return maxValue;
        }
        else if (scaleValue <= 0)
        {
            return minValue;
        }

        // 目前从0的位置开始
        int index = (int)Mathf.Ceil(scaleValue * (slider.numberOfSteps - 1));

        // 区间内的值小于配置
        if (this.rangeValue <= this.minPerMoney * SplitScale[0])
        {
            // The step index is slider.value*(numberOfSteps-1) rounded up. When the range holds at
            // most 50 units, each step adds one minPerMoney; for example, minValue 100,
            // minPerMoney 100 and index 7 give 800.
            long value = index * minPerMoney + minValue;
            return value;
        }
        // 区间内的数值小于第二个配置
        else if (this.rangeValue <= this.minPerMoney * SplitScale[1])
        {
            // Here the range is over 50 units, so numberOfSteps is capped at 51 and the index runs
            // from 0 to 50. A zero minPerMoney never reaches this branch.
            long value;
            // 首10个，每个为最小值
            if (index <= 10)
            {
                value = index * minPerMoney + minValue;
            }
            // 除了首尾剩下的区间总数 / 剩下的区间步长 = 每个区间的大小 
            else
            {
                // After index 10, the range left beyond 10 units is cut into 40 equal slices. For
                // example, minValue 0, minPerMoney 100, range 6000 and index 20 give
                // ceil(5000/40*10) + 1000 = 2250.
                value = (long)(Mathf.Ceil( ((((float)(rangeValue - 10 * minPerMoney))) / 40) * (index - 10) ) + 10 * minPerMoney + minValue);
                // Snaps to the nearest multiple of minPerMoney counted from zero, with halves
                // going up: 2250 has remainder 50, so it becomes 2300.
                long remainder = value % minPerMoney;
                value -= remainder;
                if(remainder >= minPerMoney / 2)
                {
                    value += minPerMoney;
                }
            }
            return value;
        }
        // 三段取值
        else
        {
            long value;
            // 首10个，每个为最小值
            if (index <= 10)
            {
                value = index * minPerMoney + minValue;
            }
            // 10-20下标，每个为两倍最小值
            else if(index <= 20)
            {
                // Steps 11 to 20 add two units each, so index 20 is 30 units above minValue; for
                // example, minPerMoney 100 and index 15 give 2000.
                value = minPerMoney * 2 * (index - 10) + 10 * minPerMoney + minValue;
            }
            // 20下标之后，平分剩余区间
            else
            {
                // The range left beyond 30 units is split into 30 slices, so index 50 reaches
                // maxValue before snapping. For example, range 10000 and minPerMoney 100 at index
                // 25 give ceil(7000/30*5) + 3000 = 4167, which snaps to 4200.
                value = (long)(Mathf.Ceil((((float)(rangeValue - 30 * minPerMoney))) / 30 * (index - 20)) + 30 * minPerMoney + minValue);
                // With a zero minPerMoney there is no multiple to snap to.
                if (minPerMoney > 0)
                {
                    long remainder = value % minPerMoney;
                    value -= remainder;
                    if (remainder >= minPerMoney / 2)
                    {
                        value += minPerMoney;
                    }
                }
            }
            return value;
        }
    }

    /**
     * 播放拖拽的筹码圈圈动画
     */
    private void PlayFrame()
    {
        // Invoked by UpdateChipsView: returns the parked chip to z 0 and starts its sprite
        // animation.
        if (playFrameGo != null)
        {
            Vector3 temPos = playFrameGo.transform.localPosition;
            temPos.z = 0;
            playFrameGo.transform.localPosition = temPos;
            TweenHelper.PlaySpriteAnimation(playFrameGo);
        }
    }

    void OnDestroy()
    {
        // Releases the Lua reference when the component goes away.
        if (func != null)
        {
            func.Dispose();
            func = null;
        }
    }
}
