// Stand-in for NGUI's events and controls (EventDelegate, UIEventListener, UICamera, UIInput, UIProgressBar, UISlider, UIGrid, UIWrapContent, UIRoot).
using System;
using System.Collections.Generic;
using UnityEngine;

public class EventDelegate
{
    public delegate void Callback();

    private Callback callback;
    private bool oneShot;

    /// <summary>
    /// This always appends, so the same callback can be listed twice, where NGUI's Add returns the
    /// entry already holding that callback.
    /// </summary>
    public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot = false)
    {
        EventDelegate del = new EventDelegate { callback = callback, oneShot = oneShot };
        list.Add(del);
        return del;
    }

    public static bool Remove(List<EventDelegate> list, Callback callback)
    {
        // This removes every entry with this callback, where NGUI removes only the first match.
        return list.RemoveAll(d => d.callback == callback) > 0;
    }

    // Fires the list in order; one-shot entries are dropped before they run.
    public static void Execute(List<EventDelegate> list)
    {
        // Runs over a copy, so entries that a callback adds wait for the next Execute, where
        // NGUI's loop over the live list reaches them in the same pass.
        foreach (EventDelegate del in list.ToArray())
        {
            if (del.oneShot)
            {
                list.Remove(del);
            }
            del.callback();
        }
    }
}

internal static class NGUITools
{
    internal static T AddMissingComponent<T>(GameObject go) where T : Component
    {
        T comp = go.GetComponent<T>();
        return comp != null ? comp : go.AddComponent<T>();
    }
}

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);

    public delegate void BoolDelegate(GameObject go, bool state);

    public VoidDelegate onDragOver;
    public VoidDelegate onDragOut;
    public BoolDelegate onPress;
    public BoolDelegate onSelect;

    public static UIEventListener Get(GameObject go)
    {
        return NGUITools.AddMissingComponent<UIEventListener>(go);
    }

    private void OnPress(bool isPressed)
    {
        if (onPress != null)
        {
            onPress(gameObject, isPressed);
        }
    }

    private void OnSelect(bool selected)
    {
        if (onSelect != null)
        {
            onSelect(gameObject, selected);
        }
    }

    private void OnDragOver(GameObject go)
    {
        if (onDragOver != null)
        {
            onDragOver(gameObject);
        }
    }

    private void OnDragOut(GameObject go)
    {
        if (onDragOut != null)
        {
            onDragOut(gameObject);
        }
    }
}

public class UICamera : MonoBehaviour
{
    public LayerMask eventReceiverMask = -1;

    // Sends an NGUI event message ("OnPress", "OnDrag", ...) to the object, as NGUI's touch handling does.
    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (go != null && go.activeInHierarchy)
        {
            go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
        }
    }
}

public class UIRoot : MonoBehaviour
{
    public float pixelSizeAdjustment = 1f;
}

public class UIInput : MonoBehaviour
{
    public enum InputType { Standard, AutoCorrect, Password }

    public enum Validation { None, Integer, Float, Alphanumeric, Username, Name, Filename }

    public string defaultText = "";
    public InputType inputType;
    public Validation validation;
    public int characterLimit;
    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    public List<EventDelegate> onChange = new List<EventDelegate>();

    private string mValue = "";

    public string value
    {
        get { return mValue; }
        set
        {
            if (mValue != value)
            {
                mValue = value;
                EventDelegate.Execute(onChange);
            }
        }
    }

    /// <summary>
    /// Empty here, so no label is refreshed, where NGUI's UpdateLabel redraws the input's label.
    /// </summary>
    public void UpdateLabel()
    {
    }
}

public class UIProgressBar : MonoBehaviour
{
    public List<EventDelegate> onChange = new List<EventDelegate>();
    public int numberOfSteps;

    private float mValue = 1f;

    // Clamped to 0..1, snapped to the nearest step when there is more than one, then limited by subclasses.
    public float value
    {
        get { return mValue; }
        set
        {
            float v = Math.Max(0f, Math.Min(1f, value));
            if (numberOfSteps > 1)
            {
                v = (float)Math.Round(v * (numberOfSteps - 1)) / (numberOfSteps - 1);
            }
            v = Limit(v);
            if (mValue != v)
            {
                mValue = v;
                EventDelegate.Execute(onChange);
            }
        }
    }

    protected virtual float Limit(float v)
    {
        return v;
    }
}

public class UISlider : UIProgressBar
{
    public float maxValue = 1f;

    protected override float Limit(float v)
    {
        return Math.Min(v, maxValue);
    }
}

public class UIGrid : MonoBehaviour
{
    public float cellWidth = 200f;
    public float cellHeight = 200f;

    // Lays the active children out in one column, child i at (0, -i * cellHeight).
    public void Reposition()
    {
        // cellWidth is unused and children stack only down y, where NGUI's default horizontal
        // arrangement spaces them along x by cellWidth.
        int row = 0;
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (child.gameObject.activeInHierarchy)
            {
                child.localPosition = new Vector3(0f, -cellHeight * row++, child.localPosition.z);
            }
        }
    }
}

public class UIWrapContent : MonoBehaviour
{
    public delegate void OnInitializeItem(GameObject go, int wrapIndex, int realIndex);

    public OnInitializeItem onInitializeItem;
    public int minIndex;
    public int maxIndex;

    // Orders the children by name and initialises each one (wrap index = real index = its place).
    public void SortAlphabetically()
    {
        List<Transform> children = new List<Transform>();
        for (int i = 0; i < transform.childCount; i++)
        {
            children.Add(transform.GetChild(i));
        }
        children.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
        for (int i = 0; i < children.Count; i++)
        {
            children[i].SetSiblingIndex(i);
            if (onInitializeItem != null)
            {
                onInitializeItem(children[i].gameObject, i, i);
            }
        }
    }
}
