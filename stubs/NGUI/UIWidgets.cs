// Stand-in for NGUI's widgets (UIRect, UIWidget, UISprite, UITexture, UILabel, UIAtlas): plain state holders that draw nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    public float alpha = 1f;

    public void ParentHasChanged()
    {
    }
}

public class UIWidget : UIRect
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    public delegate void OnRenderCallback(Material mat);

    public OnRenderCallback onRender;
    public Vector4 drawRegion;
    public Color color = Color.white;
    public int depth;
    public int width = 100;
    public int height = 100;

    public virtual Material material { get; set; }

    public virtual Texture mainTexture { get; set; }

    public Vector2 localSize
    {
        get { return new Vector2(width, height); }
    }

    // Native size: the sprite's atlas rect or the texture's pixels.
    public virtual void MakePixelPerfect()
    {
    }

    // Stands for NGUI's draw call: onRender runs once a frame with the widget's material.
    protected void Update()
    {
        if (onRender != null)
        {
            onRender(material);
        }
    }
}

public abstract class UIBasicSprite : UIWidget
{
    public enum Flip { Nothing, Horizontally, Vertically, Both }

    public float fillAmount = 1f;
    public Flip flip;
    public Color gradientTop = Color.white;
    public Color gradientBottom = Color.white;
}

public class UISprite : UIBasicSprite
{
    public INGUIAtlas atlas;
    public string spriteName;

    public override Texture mainTexture
    {
        get
        {
            Material mat = atlas != null ? atlas.spriteMaterial : null;
            return mat != null ? mat.mainTexture : null;
        }
    }

    public UISpriteData GetAtlasSprite()
    {
        return atlas != null ? atlas.GetSprite(spriteName) : null;
    }

    public override void MakePixelPerfect()
    {
        UISpriteData data = GetAtlasSprite();
        if (data != null)
        {
            width = data.width;
            height = data.height;
        }
    }

    protected virtual void OnEnable()
    {
    }
}

public class UITexture : UIBasicSprite
{
    public Rect uvRect = new Rect(0f, 0f, 1f, 1f);

    public override void MakePixelPerfect()
    {
        Texture tex = mainTexture;
        if (tex != null)
        {
            width = tex.width;
            height = tex.height;
        }
    }
}

public static class NGUIText
{
    public enum Alignment { Automatic, Left, Center, Right, Justified }
}

// Text layout here is a fixed grid: every character is fontSize wide and every line fontSize high.
public class UILabel : UIWidget
{
    public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }

    public string text = "";
    public Color effectColor;
    public Color gradientTop = Color.white;
    public Color gradientBottom = Color.white;
    public FontStyle fontStyle;
    public int fontSize = 16;
    public Overflow overflowMethod;
    public NGUIText.Alignment alignment;

    public Vector2 printedSize
    {
        get
        {
            List<string> lines = Lines(text);
            int longest = 0;
            foreach (string line in lines)
            {
                longest = Math.Max(longest, line.Length);
            }
            return new Vector2(longest * fontSize, lines.Count * fontSize);
        }
    }

    // Keeps the lines that fit in height (height / fontSize of them); false when some were cut.
    public bool Wrap(string text, out string final, int height)
    {
        List<string> lines = Lines(text);
        int fit = Math.Min(lines.Count, height / Math.Max(1, fontSize));
        final = string.Join("\n", lines.GetRange(0, fit).ToArray());
        return fit == lines.Count;
    }

    // Called after a language switch; with no localisation here the text already shown stays.
    public void UpdateText()
    {
    }

    // Splits on '\n' and wraps long lines at width / fontSize characters.
    private List<string> Lines(string value)
    {
        int perLine = Math.Max(1, width / Math.Max(1, fontSize));
        List<string> lines = new List<string>();
        foreach (string line in (value ?? "").Split('\n'))
        {
            for (int i = 0; i == 0 || i < line.Length; i += perLine)
            {
                lines.Add(line.Substring(i, Math.Min(perLine, line.Length - i)));
            }
        }
        return lines;
    }
}

public class UISpriteData
{
    public string name;
    public int x;
    public int y;
    public int width;
    public int height;
}

public interface INGUIAtlas
{
    string name { get; }

    Material spriteMaterial { get; }

    List<UISpriteData> spriteList { get; }

    UISpriteData GetSprite(string name);
}

public class UIAtlas : MonoBehaviour, INGUIAtlas
{
    public Material spriteMaterial { get; set; }

    public List<UISpriteData> spriteList { get; set; } = new List<UISpriteData>();

    public UISpriteData GetSprite(string name)
    {
        return spriteList.Find(s => s.name == name);
    }
}
