/*
 * Coordinates a group of UIDragItem children that can be swapped by drag-and-drop or by clicking
 * two cells in turn, and reports each step to a Lua function. Cells are found once in Start, and a
 * cell's slot is its sibling index. The callback receives (0, src, des) while a cell hovers, with
 * des -1 when nothing overlaps; (0, -1, index) when a first cell is clicked; and (1, src, des)
 * after a swap. tmpSrc and tmpDes suppress repeated hover reports. Each swap and SetEnable clears
 * them along with the pending click.
 */
using UnityEngine;
using LuaInterface;

class UIDragSwapItem : MonoBehaviour
{
	private UIDragItem[] cells;
	private UIDragItem tmpCell;
	private LuaFunction _callback;

	public LuaFunction callback { get { return _callback; } set { _callback = value; } }
	
	private int tmpSrc = -1, tmpDes = -1;

	void Start ()
    {
        cells = GetComponentsInChildren<UIDragItem>();
    }

    public void OnDragCell(UIDragItem cell)
    {
        if (!enabled)
            return;
        

        var len = cells.Length;
        UIDragItem tcell = null;
        UIDragItem overlapCell = null;

        for (int i = 0; i < len; ++i)
        {
            tcell = cells[i];
            // The first cell whose box holds the dragged cell's centre wins, and any later
            // overlaps are ignored.
            if (tcell != cell && tcell.Contains(cell))
            {
                overlapCell = tcell;
                break;
            }
        }
        OverlapCell(cell, overlapCell);
    }

    public void OnDropCell(UIDragItem cell)
    {
        if (!enabled)
        {
            cell.Reset();
            return;
        }

        var len = cells.Length;
        var i = 0;
        UIDragItem tcell;
        for(; i< len;++i){
            tcell = cells[i];
            if (tcell != cell && tcell.Contains(cell)) {
                SwapCell(cell, tcell);
                return;
            }
        }

        
        cell.Reset();        
    }   
    
    public void OnClickCell(UIDragItem cell)
    {
        if (!enabled)
            return;

        // A click on a different cell swaps it with the remembered one. Clicking the same cell
        // again only reports it again.
        if(tmpCell != null && tmpCell != cell) {
            SwapCell(cell, tmpCell);
        }else {
            tmpCell = cell;
            var index = tmpCell.transform.GetSiblingIndex();
            if(_callback != null) _callback.Call(0, -1, index);
        }
    }
	
    public void OverlapCell(UIDragItem c1, UIDragItem c2)
    {
        var src = c1.transform.GetSiblingIndex();

        var des = -1;
        if (c2 != null)
            des = c2.transform.GetSiblingIndex();

		if(tmpSrc != src || tmpDes != des){
			tmpSrc = src;
        	tmpDes = des;
			if(_callback != null) _callback.Call(0, src, des);
		}
    }

    public void SwapCell(UIDragItem c1, UIDragItem c2)
    {
        var pos = c1.position;
        c1.MoveTo(c2.position);
        c2.MoveTo(pos);
		
		var src = c1.transform.GetSiblingIndex();
		var des = c2.transform.GetSiblingIndex();
		
		// Both sibling indices are read before either one changes, so each transform takes the
		// other's old index.
		c1.transform.SetSiblingIndex(des);
		c2.transform.SetSiblingIndex(src);		
		
        if(_callback != null) _callback.Call(1, src, des);

        tmpSrc = -1;
        tmpDes = -1;
        tmpCell = null;
    }

    /// <summary>
    /// Performs the same move and reorder as SwapCell but makes no Lua callback.
    /// </summary>
    public void SwapObject(GameObject go1, GameObject go2)
    {
        var c1 = go1.GetComponent<UIDragItem>();
        var c2 = go2.GetComponent<UIDragItem>();
        if (c1 != null && c2 != null) {

            var pos = c1.position;
            c1.MoveTo(c2.position);
            c2.MoveTo(pos);

            var src = c1.transform.GetSiblingIndex();
            var des = c2.transform.GetSiblingIndex();
            c1.transform.SetSiblingIndex(des);
            c2.transform.SetSiblingIndex(src);

            tmpSrc = -1;
            tmpDes = -1;
            tmpCell = null;
        }
    }

    public void SetEnable(bool enable)
    {
        this.enabled = enable;
        tmpSrc = -1;
        tmpDes = -1;
        tmpCell = null;
    }

    private void OnDestroy()
    {
        if(_callback != null){
            _callback.Dispose();
            _callback = null;
        }
    }
}
