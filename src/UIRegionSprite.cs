/*
 * Makes every child widget share this sprite's draw region, copying it to them each time the
 * sprite renders.
 */
using UnityEngine;

public class UIRegionSprite : UISprite
{
    private UIWidget[] widgets;

    protected override void OnEnable()
    {
        base.OnEnable();
        widgets = GetComponentsInChildren<UIWidget>();
        onRender = OnWidgetRender;
    }

    private void OnWidgetRender(Material material)
    {
        foreach (var widget in widgets)
        {
            widget.drawRegion = drawRegion;
        }
    }
}
