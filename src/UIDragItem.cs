/*
 * Makes a draggable cell that reports drag, drop and click to a parent UIDragSwapItem and tweens
 * back home or to a new slot over 0.3 seconds. Start records the cell's home local position and
 * caches every child UIWidget. Dragging raises their depth by 10 so the cell draws above its
 * neighbours, and dropping lowers it by the same 10.
 */
using UnityEngine;
using DG.Tweening;

[ExecuteAlways]
class UIDragItem : UIBaseDrag
{
    public UIDragSwapItem swapView;

	private UIWidget[] _widgets;
    private Vector3 _position;

    public Vector3 position { get { return _position; } }
	
	protected override void Start ()
    {
        base.Start();
		if(swapView == null) swapView = GetComponentInParent<UIDragSwapItem>();
        _position = transform.localPosition;
		_widgets = GetComponentsInChildren<UIWidget>();
	}
    
    protected override void OnDragStart()
    {
        base.OnDragStart();
		SetDepth(10);
    }
	
	protected override void OnDrag(Vector2 delta)
    {
        base.OnDrag(delta);
        if (swapView != null) swapView.OnDragCell(this);
    }

    protected override void OnDragEnd()
    {
        base.OnDragEnd();
        SetDepth(-10);
        if (swapView != null) swapView.OnDropCell(this);
    }

	protected override void OnClick()
    {
        base.OnClick();
        if (swapView != null) swapView.OnClickCell(this);
    }

    public void Reset()
    {
        transform.DOLocalMove(_position, 0.3f);
    }

    public void MoveTo(Vector3 to)
    {
        transform.DOLocalMove(to, 0.3f);
        // The home position changes at once, before the tween finishes, so a later Reset or swap
        // targets the new slot.
        _position = to;
    }

    public bool Contains(UIDragItem cell)
    {
        // The overlap test passes when the other cell's centre lies inside this cell's collider
        // box; a collider 100 wide accepts an x distance below 50.
        var pos = cell.transform.localPosition - transform.localPosition;
        return (Mathf.Abs(pos.x * 2f) < mCollider.size.x && Mathf.Abs(pos.y * 2f) < mCollider.size.y);
    }
	
	public void SetDepth(int value)
	{
		int wgtLen = _widgets.Length;
		for (int i=0; i<wgtLen; ++i) 
		{
			_widgets[i].depth += value;
		}
	}
}
