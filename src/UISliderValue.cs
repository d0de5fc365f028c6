/*
 * Turns a UISlider position into an amount using one of two step rules, chosen by the type passed
 * to SetRange. Type 0 steps by min; any other type uses at most 20 steps, each a whole multiple of
 * 500. SetRange sets the slider's maxValue to the share of min to max that range covers; for
 * example, min 1000, max 11000 and range 6000 give 0.5. Each change redraws the label and the max
 * marker. The Lua callback is called only while the slider is exactly 1, and it is passed whether
 * the amount has reached range.
 */
using System;
using UnityEngine;
using LuaInterface;
using Extension;

/// <summary>
/// 加上数值显示的slider
/// </summary>
[RequireComponent(typeof(UISlider))]
public class UISliderValue : MonoBehaviour
{
	/** 数值显示 */
	public UILabel lbValue = null;
	/** 数值背景 */
	public GameObject goValue = null;
	/** 最大金额 */
	public GameObject goMax = null;

	/** 最小值 */
	private long min = 0;
	/** 最大值 */
	private long max = 1;
	/** 实际滑动区域 */
	private long range = 1;

	/** type:0-买入 1-下注 */
	private int _type = 0;

	/** 小值 */
	private const long min_per_money = 500;
	/** 设置滑块分割值 */
	private const long max_per_scale = 20;

	/** 值变化后回调 */
	private LuaFunction func = null;

	/** 滑块 */
	private UISlider slider;

	void Awake()
	{
		slider = GetComponent<UISlider>();
		EventDelegate.Add(slider.onChange, OnValueChanged);
	}

	/**
	 * 设置回调
	 */
	public void SetLuaFunCall(LuaFunction func)
	{
		this.func = func;
	}

	public void ClearLuaFun()
	{
		if(func != null)
		{
			func.Dispose();
			func = null;
		}
	}

	/**
	 * 设置滑块区间
	 */
	public void SetRange(long minValue, long maxValue, long rangeValue, int type)
	{
		min = minValue;
		max = maxValue;
		range = rangeValue;
		_type = type;
		
		slider.maxValue = ((float)(range - min)) / (max - min);
		// Starting just above 0 sends GetValue through the step formula instead of the end cases.
		// For type 0 that is one step above min: min 1000, max 11000 and range 6000 show 2000.
		slider.value = 0.00001f;
		
		UpdateView();
	}

	public void SetValue(long value)
	{
		slider.value = ((float)(value - min)) / (max - min);
		UpdateView();
	}
	
	public long GetValue()
	{
		float v = Mathf.Min(slider.value, 1);
		if(_type == 0)
		{
			return GetBuyingValue(min, max, v, range);
		}
		else
		{
			return GetBettingValue(min, max, v);
		}
	}

	public void OnValueChanged()
	{
		// Slider changes are ignored until SetRange has stored a positive min; min starts at 0.
		if(min <= 0)
		{
			return;
		}

		UpdateView();
	}

	/**
	 * 更新UI
	 */
	private void UpdateView()
	{
		long money = GetValue();
		lbValue.text = NumberFormatter.FormatMoney(money);

		if(money < range)
		{
			if(goValue != null)
			{
				GameObjectExtensions.SetVisibleByZ(goValue, true);
			}
			if(goMax != null)
			{
				goMax.SetActive(false);
			}
		}
		else
		{
			if(goValue != null)
			{
				GameObjectExtensions.SetVisibleByZ(goValue, false);
			}
			if(goMax != null)
			{
				goMax.SetActive(true);
			}
		}
		// Only the exact top of the slider fires the callback, with true once the amount is at
		// least range.
		if(func != null && slider.value == 1)
		{
			func.Call(money >= range);
		}
	}

	private long GetBettingValue(long min_money, long max_money, double scale_value)
	{
		if(scale_value >= 1)
		{
			return max_money;
		}
		else if(scale_value <= 0)
		{
			return min_money;
		}

		// For example, min 1000 and max 11000 give 20 slices of 500. Slider 0.33 gives
		// (long)(0.33/0.05) = 6, so 6*500+1000 = 4000. A span of 7300 gives 14 slices; 521 per
		// slice is floored to 500.
		long slice_count = Math.Min((max_money - min_money) / min_per_money, max_per_scale);
		long scale_money = min_per_money;
		if(slice_count > 0)
		{
			scale_money = (max_money - min_money) / slice_count;
		}
		// 处理数据
		scale_money = scale_money / min_per_money * min_per_money;
		slice_count = (max_money - min_money) / scale_money;

		double slice_width = 1.0 / slice_count;
		long sel_scale = (long)(scale_value / slice_width);
		long value = sel_scale * scale_money + min_money;

		return Math.Min(value, max_money);
	}

	private long GetBuyingValue(long min_money, long max_money, double scale_value, long user_max_money)
	{
		if(scale_value >= 1)
		{
			return Math.Min(user_max_money, max_money);
		}
		else if(scale_value <= 0)
		{
			return Math.Min(min_money, user_max_money);
		}
		// Each slice is min wide, and the +1 means any position above zero already adds one min.
		// For example, min 1000 and max 5000 give 4 slices; slider 0.3 gives (long)1.2+1 = 2, so
		// 3000, capped by max and range.
		long slice_count = (max_money - min_money) / min_money;
		long scale_money = min_money;

		double slice_width = 1.0 / slice_count;
		long sel_scale = (long)(scale_value / slice_width) + 1;
		long value = sel_scale * scale_money + min_money;

		return Math.Min(Math.Min(value, max_money), user_max_money);
	}

	void OnDestroy()
	{
		ClearLuaFun();
	}
}
