/*
 * Reports each drag phase to one callback as the integer value of DragState: 0 at start, 1 for
 * each drag step while isEnable holds, and 2 at the end. Create reuses an existing component on
 * the object and replaces dragGo and the callback only when the arguments are non-null.
 */
using UnityEngine;

class UIDragPoker : UIBaseDrag
{
	public delegate void OnDragState(int state);
	private OnDragState _callback = null;
	
	public enum DragState
    {
        Start,
        Draging,
        End,
    }

    public static void Create(GameObject go, GameObject dragGo, OnDragState callback)
    {
        UIDragPoker cmp = go.GetComponent<UIDragPoker>();
        if (cmp == null) cmp = go.AddComponent<UIDragPoker>();
		if (dragGo != null) cmp.dragGo = dragGo;
        if (callback != null) cmp._callback = callback;
	}

    protected void UpdateState(DragState state)
    {
        if (_callback != null)
            _callback((int)state);
    }

    protected override void OnDragStart()
    {
        base.OnDragStart();

        UpdateState(DragState.Start);
    }

    protected override void OnDrag(Vector2 delta)
    {
        base.OnDrag(delta);
        if (isEnable)
            UpdateState(DragState.Draging);
    }

    protected override void OnDragEnd()
    {
        base.OnDragEnd();

        UpdateState(DragState.End);
    }

    public void Destroy(bool destroy)
	{
		_callback = null;
        mCollider.enabled = false;
        if (destroy)
            DestroyImmediate(this);
	}
}
