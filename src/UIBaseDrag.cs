using UnityEngine;

/// <summary>
/// Base of the drag components: receives NGUI's touch events and moves dragGo by the drag delta
/// while isEnable is set.
/// </summary>
public class UIBaseDrag : MonoBehaviour
{
    public GameObject dragGo;
    public bool isEnable = true;

    protected BoxCollider mCollider;
    protected UIRoot mRoot;

    protected virtual void Start()
    {
        if (dragGo == null)
        {
            dragGo = gameObject;
        }
        mCollider = GetComponent<BoxCollider>();
        mRoot = GetComponentInParent<UIRoot>();
    }

    protected virtual void OnDragStart()
    {
    }

    /// <summary>
    /// The screen delta is scaled to UI units by the UIRoot, 1:1 without one.
    /// </summary>
    protected virtual void OnDrag(Vector2 delta)
    {
        if (isEnable)
        {
            float scale = mRoot != null ? mRoot.pixelSizeAdjustment : 1f;
            dragGo.transform.localPosition += (Vector3)(delta * scale);
        }
    }

    protected virtual void OnDragEnd()
    {
    }

    protected virtual void OnClick()
    {
    }
}
