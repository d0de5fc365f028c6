/*
 * Drives a pull-lever sprite. Dragging down steps the UISprite through frames bar_01 to bar_11,
 * one frame per 12 units of downward travel. On release it reports whether the lever reached frame
 * 10 or beyond, then animates back frame by frame to bar_01. Create must run before any drag,
 * because it supplies the sprite and the callback.
 */
using System.Collections;
using UnityEngine;

[RequireComponent (typeof(BoxCollider))]
class UIDragSlotBar : UIBaseDrag
{
	public delegate void OnDragToStart(bool isStart);
	private Vector3 startPos;
	private Vector3 nowPos;
	private UISprite sprite;
	
	private OnDragToStart _callback = null;
	private int spriteIndex = 1;
	private bool isDragging = false;
	
	private const float perOffset = 12f;
	private const int maxFrame = 11;
	
    public static void Create(GameObject go, OnDragToStart callback)
    {
        UIDragSlotBar cmp = go.GetComponent<UIDragSlotBar>();
        if (cmp == null)
            cmp = go.AddComponent<UIDragSlotBar>();

        cmp.sprite = go.GetComponent<UISprite>();
        cmp._callback = callback;
    }
	
	protected override void OnDragStart()
    {
		startPos = transform.localPosition;
		nowPos = startPos;
		isDragging = true;
	}
	
	protected override void OnDrag(Vector2 delta)
    {   
		if(isEnable){
			// The delta is scaled by mRoot.pixelSizeAdjustment before it is accumulated, and the
			// offset is measured from where the drag started.
			nowPos += (Vector3)(delta * mRoot.pixelSizeAdjustment);
			var offset = startPos.y-nowPos.y;

			if(offset >0){
				// For example, 30 units down gives Ceil(30/12) = 3 and frame bar_03, while 140
				// units is clamped to 11. Upward travel leaves the frame unchanged.
				spriteIndex = (int)Mathf.Ceil(offset/perOffset);
				spriteIndex = spriteIndex>maxFrame ?maxFrame :spriteIndex;
				sprite.spriteName = "bar_"+spriteIndex.ToString("D2");
			}
		}else{
			// If the lever is disabled mid-drag, the next drag event ends the drag.
			OnDragEnd();
		}
	}
	
	protected override void OnDragEnd()
    {
        // A drag ends once, whether released or cut short by disabling the lever.
        if(!isDragging){
			return;
		}
		isDragging = false;
        if(spriteIndex>=10){
			_callback(true);
		}else{
			_callback(false);
		}   
		
		StartCoroutine(PlayUISpriteAnim());
	}
	
	IEnumerator PlayUISpriteAnim ()
    {
		while(spriteIndex>1){
			yield return new  WaitForSeconds(0.02f);
			spriteIndex--;
			sprite.spriteName = "bar_"+spriteIndex.ToString("D2");
		}
	}

    private void Destroy(bool destroy)
    {
        _callback = null;
        if (destroy)
            DestroyImmediate(this);
    }
}
