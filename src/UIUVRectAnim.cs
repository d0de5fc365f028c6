/*
 * Scrolls a UITexture's UV rectangle each frame by rate units per second, starting from the rect
 * it had at Awake.
 */
using UnityEngine;

/// <summary>
/// 添加对应节点贴图的UVRect动画
/// </summary>
[RequireComponent(typeof(UITexture))]
public class UIUVRectAnim : MonoBehaviour
{
    /** 对应节点贴图 */
    private UITexture tex;
    /** 贴图的rect范围 */
    private Rect uvRect;
    /** 速率 */
    public Vector2 rate;

    void Awake()
    {
        tex = GetComponent<UITexture>();
        uvRect = tex.uvRect;
    }

    void Update()
    {
        // The stored copy keeps accumulating, so any outside change to tex.uvRect is overwritten
        // on the next frame.
        uvRect.position += Time.deltaTime * rate;
        tex.uvRect = uvRect;
    }
}
