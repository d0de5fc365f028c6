// Stand-in for NGUI's clipping and scrolling (UIPanel, UIScrollView, SpringPanel): panel-local geometry, no drawing.
using System;
using UnityEngine;

// The clip area in the panel's local space is centred on baseClipRegion.xy + clipOffset, sized baseClipRegion.zw.
public class UIPanel : UIRect
{
    public delegate void OnClippingMoved(UIPanel panel);

    public OnClippingMoved onClipMove;
    public int depth;
    public Texture2D clipTexture;
    public Vector2 clipOffset;
    public Vector4 baseClipRegion;

    public Vector2 GetViewSize()
    {
        return new Vector2(baseClipRegion.z, baseClipRegion.w);
    }

    // Offset that moves the bounds (panel-local) back inside the clip area, or over it when larger.
    public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
    {
        float x = baseClipRegion.x + clipOffset.x;
        float y = baseClipRegion.y + clipOffset.y;
        float w = baseClipRegion.z * 0.5f;
        float h = baseClipRegion.w * 0.5f;
        return new Vector3(Constrain(min.x, max.x, x - w, x + w), Constrain(min.y, max.y, y - h, y + h), 0f);
    }

    // Moves the content by delta while the clip area stays where it is on screen.
    internal void Move(Vector3 delta)
    {
        transform.localPosition += delta;
        clipOffset = new Vector2(clipOffset.x - delta.x, clipOffset.y - delta.y);
        if (onClipMove != null)
        {
            onClipMove(this);
        }
    }

    private static float Constrain(float min, float max, float areaMin, float areaMax)
    {
        if (min < areaMin && max < areaMax)
        {
            return Math.Min(areaMin - min, areaMax - max);
        }
        if (min > areaMin && max > areaMax)
        {
            return -Math.Min(min - areaMin, max - areaMax);
        }
        return 0f;
    }
}

// Vertical scrolling over the UIPanel on the same object.
public class UIScrollView : MonoBehaviour
{
    public delegate void OnDragNotification();

    public OnDragNotification onDragStarted;
    public OnDragNotification onDragFinished;
    public OnDragNotification onMomentumMove;
    public OnDragNotification onStoppedMoving;
    public Vector3 currentMomentum;
    public UIWidget.Pivot contentPivot;
    public bool disableDragIfFits;

    public UIPanel panel
    {
        get { return GetComponent<UIPanel>(); }
    }

    // The child widgets' rectangles (centred on their positions) in this object's local space.
    public Bounds bounds
    {
        get
        {
            float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
            foreach (UIWidget w in GetComponentsInChildren<UIWidget>())
            {
                Vector3 c = transform.InverseTransformPoint(w.transform.position);
                x0 = Math.Min(x0, c.x - w.width * 0.5f);
                x1 = Math.Max(x1, c.x + w.width * 0.5f);
                y0 = Math.Min(y0, c.y - w.height * 0.5f);
                y1 = Math.Max(y1, c.y + w.height * 0.5f);
            }
            if (x0 > x1)
            {
                return new Bounds(Vector3.zero, Vector3.zero);
            }
            return new Bounds(new Vector3((x0 + x1) * 0.5f, (y0 + y1) * 0.5f, 0f), new Vector3(x1 - x0, y1 - y0, 0f));
        }
    }

    public bool shouldMoveVertically
    {
        get
        {
            Bounds b = bounds;
            return b.max.y - b.min.y > panel.GetViewSize().y;
        }
    }

    // Lines the content's contentPivot row (top, middle or bottom) up with the same row of the clip area.
    public void ResetPosition()
    {
        currentMomentum = Vector3.zero;
        UIPanel p = panel;
        Bounds b = bounds;
        float row = 1f - (int)contentPivot / 3 * 0.5f;
        float areaMin = p.baseClipRegion.y + p.clipOffset.y - p.baseClipRegion.w * 0.5f;
        float delta = areaMin + p.baseClipRegion.w * row - (b.min.y + (b.max.y - b.min.y) * row);
        p.Move(new Vector3(0f, delta, 0f));
    }

    public void UpdateScrollbars()
    {
    }
}

public class SpringPanel : MonoBehaviour
{
    public delegate void OnFinished();

    public Vector3 target;
    public float strength = 10f;
    public OnFinished onFinished;

    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength, OnFinished onFinished)
    {
        SpringPanel sp = NGUITools.AddMissingComponent<SpringPanel>(go);
        sp.target = pos;
        sp.strength = strength;
        sp.onFinished = onFinished;
        sp.enabled = true;
        return sp;
    }

    // Exponential approach: each frame covers 1 - e^(-strength * deltaTime) of the remaining way.
    private void Update()
    {
        Vector3 rest = target - transform.localPosition;
        float k = 1f - (float)Math.Exp(-strength * Time.deltaTime);
        bool arrived = Math.Sqrt(rest.x * rest.x + rest.y * rest.y + rest.z * rest.z) * (1f - k) < 0.01;
        Vector3 delta = arrived ? rest : rest * k;
        UIPanel panel = GetComponent<UIPanel>();
        if (panel != null)
        {
            panel.Move(delta);
        }
        else
        {
            transform.localPosition += delta;
        }
        if (arrived)
        {
            enabled = false;
            if (onFinished != null)
            {
                onFinished();
            }
        }
    }
}
