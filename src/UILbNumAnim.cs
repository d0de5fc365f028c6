/*
 * Animates a UILabel from its current number toward targetNumber. Each frame it closes part of the
 * remaining gap over the remaining duration, then formats the result by numberType. Callers set
 * targetNumber and duration; Reset zeroes all of it and shows 0.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class UILbNumAnim : MonoBehaviour
{
    public double targetNumber;
    public double nowNumber;
    public float duration;
    private UILabel label;

    public bool isFloat;
    public enum NumberType
    {
        Default,        //直接显示对应类型
        ByComma,        //以千分位的形式显示
        FixedTwelveDigits,
        Placeholder, // placeholder替换.保留placeholder前部,末尾由数字替换
        Prefix, // placeholder内前缀
    }
    public string placeholder;
    public NumberType numberType = NumberType.ByComma;
    void Awake()
    {
        label = GetComponent<UILabel>();
        Reset();
    }

    void Update()
    {
        if (nowNumber == targetNumber) return;

        duration -= Time.deltaTime;
        // Each frame covers deltaTime/duration of the remaining gap, so the count eases out, and
        // it snaps to the target once less than a frame remains. With a gap of 100, a duration of
        // 1 and a 0.1 frame, duration drops to 0.9 and the step is 100 * 0.1 / 0.9 ≈ 11.1.
        if (duration > Time.deltaTime && nowNumber != targetNumber)
        {           
            nowNumber += (targetNumber - nowNumber) * Time.deltaTime / duration;
        }
        else
        {
            duration = 0;   
            nowNumber = targetNumber;
        }

        if (numberType == NumberType.ByComma)
        {
            label.text = isFloat ? nowNumber.ToCurrencyString() : ((long)nowNumber).ToCurrencyString();
        }
        else if (numberType == NumberType.Placeholder && !string.IsNullOrEmpty(placeholder))
        {
            var str = isFloat ? nowNumber.ToCurrencyString() : ((long)nowNumber).ToCurrencyString();
            // The number overwrites the tail of placeholder: a six-character placeholder with a
            // four-character number string keeps the first two placeholder characters.
            label.text = placeholder.Substring(0, Mathf.Max(0, placeholder.Length - str.Length)) + str;
        }
        else if(numberType == NumberType.Prefix)
        {
            var str = isFloat ? nowNumber.ToCurrencyString() : ((long)nowNumber).ToCurrencyString();
            label.text = (placeholder ?? string.Empty)+ str;
        }
        else
        {
            label.text = isFloat ? nowNumber.ToString("0.00") : ((long)nowNumber).ToString();
        }
    }

    public void Reset()
    {
        nowNumber = 0;
        targetNumber = 0;
        duration = 0;
        if (this.label != null)
            this.label.text = "0";
    }
}
