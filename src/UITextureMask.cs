/*
 * Builds an ARGB32 texture of the configured width and height, uses it as the UIPanel's clip
 * texture, and lets callers switch the alpha of grid cells on or off. The grid has rowNum rows and
 * columnNum columns, both numbered from 1, with row 1 at the top of the image. Reset makes every
 * pixel opaque again, but only when a change has been recorded since the last reset.
 */
using UnityEngine;

/// <summary>
/// 带纹理的遮罩组件
/// </summary>
[RequireComponent(typeof(UIPanel))]
public class UITextureMask : MonoBehaviour
{

    public int rowNum;                  //行数
    public int columnNum;               //列数
    public int width;                   //贴图宽度
    public int height;                  //贴图高度

    private bool isChanged;             //是否有改动
    private Texture2D maskTexture;      //纹理
    private UIPanel panel;              //render目标

    void Awake()
    {
        panel = GetComponent<UIPanel>();
        maskTexture = new Texture2D(width, height, TextureFormat.ARGB32, false);
        panel.clipTexture = maskTexture;
        // Setting isChanged first makes Reset run once, so every pixel starts fully opaque.
        isChanged = true;
        Reset();
    }

    /**
     * 更新指定行列部分的遮罩
     */
    public void UpdateMaskTexture(int row, int column, bool isShow)
    {
        // Rows and columns are 1-based; anything outside 1 to rowNum or 1 to columnNum is logged
        // and ignored.
        if (row <= 0 || column <= 0 || row > rowNum || column > columnNum)
        {
            Debug.LogError("Illegal row or column");
            return;
        }
        //行数：贴图高度 * (总行数 - 当前行) / 总行数
        //以像素为单位得出范围行区间
        int blockHeight_u = (int)(((float)(rowNum - row)) / rowNum * height);
        // For example, with rowNum 4 and height 200, row 1 covers pixels 150 to 199; with
        // columnNum 5 and width 500, column 2 covers pixels 100 to 199.
        int blockHeight_d = (int)(((float)(rowNum - row + 1)) / rowNum * height);

        //列数：贴图宽度 * 当前列数( -1 ) / 总列数 （当前列数-1：方便计算区间）
        //以像素为单位得出范围列区间
        int blockWidth_Left = (int)(((float)(column - 1)) / columnNum * width);
        int blockWidth_Right = (int)(((float)(column)) / columnNum * width);

        for (int j = blockWidth_Left; j < blockWidth_Right; j++)
        {
            for (int h = blockHeight_u; h < blockHeight_d; h++)
            {
                Color c = maskTexture.GetPixel(j, h);

                // 直接调整透明度
                if (isShow)
                {
                    // Only alpha changes; RGB is kept, and pixels already at the target are not
                    // written.
                    if (c.a != 1)
                    {
                        c.a = 1;
                        maskTexture.SetPixel(j, h, c);
                    }
                }
                else
                {
                    if (c.a != 0)
                    {
                        c.a = 0;
                        maskTexture.SetPixel(j, h, c);
                    }
                }
            }
        }
        isChanged = true;
        // Apply uploads the SetPixel changes; until it runs, the panel still sees the old texture.
        maskTexture.Apply();
    }

    /**
     * 重置全部的颜色
     * 
     */
    public void Reset()
    {
        if (!isChanged)
        {
            return;
        }
        for (int j = 0; j < width; j++)
        {
            for (int h = 0; h < height; h++)
            {
                Color c = maskTexture.GetPixel(j, h);
                if (c.a != 1)
                {
                    c.a = 1;
                    maskTexture.SetPixel(j, h, c);
                }
            }
        }
        isChanged = false;
        maskTexture.Apply();
    }

    void OnDestroy()
    {
        if (maskTexture != null)
        {
            // The texture was created here at runtime, so it is destroyed with the component.
            Destroy(maskTexture);
        }
    }
}
