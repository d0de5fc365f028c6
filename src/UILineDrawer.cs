/*
 * Animates a LineRenderer along a polyline one segment at a time, giving each segment the duration
 * divided by the segment count. Draw adds or reuses the component, resets it and starts drawing.
 * Update then slides the line's last point from one vertex toward the next and appends a new point
 * when a segment completes. After the last vertex it calls onFinished and disables itself.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class UILineDrawer : MonoBehaviour
{
    public delegate void OnFinished();

    private Vector3[] lineVertexs;
    private float perLineDuration = 1f;
    private float delta = 0f;
    private int nowDrawLine = 1;
    private int lineNum = 0;
    private bool isDraw;

    private LineRenderer lineRenderer;

    public OnFinished onFinished;

    private void InitLineRenderer(Vector3[] lineVertexs, float duration, Color color)
    {
        lineRenderer = gameObject.GetComponent<LineRenderer>();
        lineRenderer.startColor = color;
        lineRenderer.endColor = color;

        this.lineVertexs = lineVertexs;

        // Both points start on the first vertex, so the line begins with zero length.
        lineRenderer.positionCount = 2;
        for (int i = 0; i < 2; ++i)
            lineRenderer.SetPosition(i, lineVertexs[0]);

        this.lineNum = lineVertexs.Length -1;
        // For example, 4 vertices give 3 segments, so a 3-second duration allows 1 second for
        // each.
        perLineDuration = duration / lineNum;

        delta = 0f;
        nowDrawLine = 1;
    }

    void Update()
    {
        if (isDraw) DrawLine();
    }

    protected void DrawLine()
    {
        if (nowDrawLine <= lineNum)
        {
            delta += Time.deltaTime;

            if (delta >= perLineDuration)
            {

                lineRenderer.SetPosition(nowDrawLine, lineVertexs[nowDrawLine]);
                nowDrawLine++;
                if (nowDrawLine <= this.lineNum){
                    lineRenderer.positionCount = nowDrawLine+1;
                    // The new trailing point starts on the vertex just reached, so the next
                    // segment grows from there.
                    lineRenderer.SetPosition(nowDrawLine, lineVertexs[nowDrawLine-1]);
                    delta = 0f;
                }
            }
            else
            {
                var pos = Vector3.Lerp(this.lineVertexs[nowDrawLine - 1], this.lineVertexs[nowDrawLine], (delta / perLineDuration));
                lineRenderer.SetPosition(nowDrawLine, pos);
            }
        }
        else
        {
            if (onFinished != null)
                onFinished();
            isDraw = false;
            enabled = false;
        }
    }

    public static UILineDrawer Draw(GameObject go, Vector3[] lineVertexs, float duration, Color color)
    {
        var cmp = go.GetComponent<UILineDrawer>();
        if (cmp == null)
            cmp = go.AddComponent<UILineDrawer>();

        cmp.InitLineRenderer(lineVertexs, duration, color);

        cmp.enabled = true;
        cmp.isDraw = true;
        return cmp;
    }
}
