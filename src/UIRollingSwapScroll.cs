/*
 * Recycles a fixed set of child rows in a vertical UIScrollView so they look like an endless list,
 * and can auto-scroll one row at a time. Each child's name holds its current logical index.
 * SetItemPosition places a row rowSpacing lower per index and asks onInitializeItem to fill it.
 * When the panel's clipping moves, rows that drift more than half the list height away are shifted
 * by childCount rows to the other end. Auto-scroll springs the panel one row every delay seconds
 * and pauses while disabled; ResetChildPositions stops it.
 */
using System.Collections.Generic;
using UnityEngine;


[RequireComponent(typeof(UIScrollView))]
public class UIRollingSwapScroll : MonoBehaviour
{
    public delegate void OnInitializeItem(GameObject go, int realIndex);
    public int rowSpacing = 35;
    private int delay = 2;
    private int index = 0;
    private int childCount;
    private List<Transform> mChildren = new List<Transform>();
    public OnInitializeItem onInitializeItem;
    private bool bIsAuto = false;    
    private UIPanel mPanel;
    private UIScrollView mScroll;    
    private float extents;
    private Vector3 firstItemPos; 

    private void Awake()
    {
        childCount = transform.childCount;
        for (int i = 0; i < childCount; i++)
        {
            mChildren.Add(transform.GetChild(i));
        }

        mPanel = GetComponent<UIPanel>();
        mScroll = GetComponent<UIScrollView>();
        // Awake needs at least one child row, because it reads the first child's position.
        firstItemPos = mChildren[0].localPosition;
        // extents is half the list height: 6 rows at spacing 35 give 105.
        extents = rowSpacing * childCount * 0.5f;
    }

    void Start()
    {
        index = 0;
        ResetChildPositions();
        mPanel.onClipMove += OnMove;
    }

    public void DoAutoScroll(int gaptime)
    {
        delay = gaptime;
        if (!bIsAuto)
        {
            bIsAuto = true;
            this.CancelInvoke("DoScrollMove");
            DoScrollMove();
        }
    }

    private void DoScrollMove()
    {
        // Each step targets a position rowSpacing higher than the one before, starting from index
        // 0.
        Vector3 to = new Vector3(firstItemPos.x, firstItemPos.y + index * rowSpacing, firstItemPos.z);
        index++;
        SpringPanel.Begin(gameObject, to, 10f,null);
        this.Invoke("DoScrollMove", delay);
    }
	//重置节点信息
    public void ResetChildPositions()
    {
        bIsAuto = false;
        this.CancelInvoke("DoScrollMove");
        index = 0;
        for (int i = 0; i < childCount; i++)
        {
            Transform t = mChildren[i];
            SetItemPosition(t, i);
        }
        mScroll.currentMomentum = Vector3.zero;
        mScroll.ResetPosition();
    }
	/// 更新节点信息
    public void UpdateItems()
    {
        int itemIndex;
        for (int i = 0; i < childCount; i++)
        {
            Transform t = mChildren[i];
            if (int.TryParse(t.name, out itemIndex))
            {
                UpdateItem(t, itemIndex);
            }
        }
    }

    private void OnMove(UIPanel panel)
    {
		int itemIndex ;
        for (int i = 0; i < childCount; i++)
        {
            Transform t = mChildren[i];
            var position = t.localPosition.y + transform.localPosition.y;
            // For example, with 6 rows at spacing 35, row 8 falling below -105 becomes row 2 and
            // is placed 210 higher.
            if (position < -extents) // 往上滑动
            {
                // The names parse as integers because ResetChildPositions in Start renames every
                // row through SetItemPosition.
                itemIndex = int.Parse(t.name) - childCount;
                SetItemPosition(t, itemIndex);
            }
            else if (position > extents) // 往下滑动
            {
                itemIndex = int.Parse(t.name) + childCount;
                SetItemPosition(t, itemIndex);
            }
        }
    }

    private void SetItemPosition(Transform t, int i)
    {
        t.localPosition = new Vector3(firstItemPos.x, firstItemPos.y - i * rowSpacing, 0);
        t.name = i + "";
        UpdateItem(t, i);
    }
	
    // 更新每一个Item内的内容
    private void UpdateItem(Transform item, int realIndex)
    {
        if (onInitializeItem != null)
        {
            onInitializeItem(item.gameObject, realIndex);
        }
    }

    private void OnEnable()
    {
        if (bIsAuto)
            this.Invoke("DoScrollMove", delay);
    }

    private void OnDisable()
    {
        this.CancelInvoke("DoScrollMove");
    }

    private void OnDestroy()
    {
        index = 0;
        bIsAuto = false;
        this.CancelInvoke("DoScrollMove");
        onInitializeItem = null;
        mPanel.onClipMove -= OnMove;
    }
}
