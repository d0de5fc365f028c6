/*
 * Adds a sweeping highlight to an NGUI sprite or texture. It copies flowUVMaterial, gives the copy
 * the flow texture and settings, and animates _FlowUVOffset each time the widget renders. For a
 * UISprite, Awake also passes the sprite's rectangle within its atlas as width and height rates
 * and offsets; a UITexture uses the whole texture. Play starts a sweep, and UpdateMaterial
 * advances it along animationCurve over uvDuration seconds. It then switches the effect off, fires
 * flowUVCallback and, when looping, schedules the next Play after playInteval seconds.
 */
using UnityEngine;

[ExecuteAlways]
public class UIFlowUV : MonoBehaviour
{

    public delegate void FlowUVCallback();
    public Material flowUVMaterial;
    public Texture flowUVTexture;
    public FlowUVCallback flowUVCallback;
    private float uvOffset;
    private float uvStart;
    private float uvEnd = 1f;
    public float flowUVProportion = 0.5f;
    public float playInteval = 3;
    public Color uvColor = new Color(1, 1, 1, 1);
    [Range(-89, 89)]
    public float angle = 20;
    public float uvPower = 1f;
    public bool isLoop = true;
    public bool isAdditive = true;
    public float uvDuration = 1.5f;
    public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0, 0, 0, 1), new Keyframe(1, 1, 1, 0));
    /// <summary>
    /// A value of -1 means no sweep is running; Play sets it to the sweep's start time.
    /// </summary>
    private float nowTime = -1;
    private UIBasicSprite uiBasicSprite;

    void Awake()
    {
        // Each instance gets its own material copy, so setting shader values here does not change
        // other widgets that share flowUVMaterial.
        var mat = new Material(flowUVMaterial);
        var sprite = gameObject.GetComponent<UISprite>();
        if (sprite != null)
        {
            mat.mainTexture = sprite.mainTexture;
            mat.SetTexture("_FlowUVTex", flowUVTexture);
            sprite.material = mat;
            sprite.onRender += UpdateMaterial;

            float widthRate = sprite.GetAtlasSprite().width * 1f / sprite.atlas.spriteMaterial.mainTexture.width;
            float heightRate = sprite.GetAtlasSprite().height * 1f / sprite.atlas.spriteMaterial.mainTexture.height;

            var xOffset = sprite.GetAtlasSprite().x*1f/sprite.atlas.spriteMaterial.mainTexture.width;
            // The sprite's y is measured from the top and turned into a bottom-up offset here: a
            // sprite 64 high at y 0 in a 512 texture gives (512 - 64) / 512 = 0.875.
            var yOffset = (sprite.atlas.spriteMaterial.mainTexture.height - (sprite.GetAtlasSprite().y +sprite.GetAtlasSprite().height)) *1f/ sprite.atlas.spriteMaterial.mainTexture.height;
            

            sprite.material.SetFloat("_WidthRate", widthRate);
            sprite.material.SetFloat("_HeightRate", heightRate);
            sprite.material.SetFloat("_XOffset", xOffset);
            sprite.material.SetFloat("_YOffset", yOffset);

            sprite.material.SetFloat("_FlowUVProportion", flowUVProportion);
            sprite.material.SetColor("_FlowUVColor", uvColor);
            sprite.material.SetFloat("_FlowUVPower", uvPower);
            sprite.material.SetFloat("_IsAdditive", isAdditive ? 1 : 0);
            sprite.material.SetFloat("_Angle", angle);
            sprite.material.SetFloat("_IsOpenFlowUV", 0f);

            uiBasicSprite = sprite;
        }
        else
        {
            var tex = gameObject.GetComponent<UITexture>();
            if (tex != null)
            {
                mat.mainTexture = tex.mainTexture;
                mat.SetTexture("_FlowUVTex", flowUVTexture);
                tex.onRender += UpdateMaterial;
                tex.material = mat;
                tex.material.SetFloat("_WidthRate", 1f);
                tex.material.SetFloat("_HeightRate", 1f);
                tex.material.SetFloat("_XOffset", 0f);
                tex.material.SetFloat("_YOffset", 0f);
                tex.material.SetFloat("_FlowUVProportion", flowUVProportion);
                tex.material.SetColor("_FlowUVColor", uvColor);
                tex.material.SetFloat("_FlowUVPower", uvPower);
                tex.material.SetFloat("_IsAdditive", isAdditive ? 1 : 0);
                tex.material.SetFloat("_Angle", angle);
                tex.material.SetFloat("_IsOpenFlowUV", 0f);

                uiBasicSprite = tex;
            }
        }


    }

    void OnEnable()
    {
        Play();
    }

    private void UpdateMaterial(Material mat)
    {
        if (nowTime == -1 || uvDuration < 0f)
            return;
        var nowDelta = Time.time - nowTime;
        // When playInteval is at or below zero and isLoop is set, the sweep never ends, and the
        // modulo below wraps the curve input every uvDuration seconds.
        if (nowDelta < uvDuration || (playInteval <= 0f && isLoop))
        {
            
            // For example, nowDelta 2.25 with uvDuration 1.5 gives 1.5 % 1 = 0.5.
            var curveValue = animationCurve.Evaluate(nowDelta / uvDuration % 1f);

            uvOffset = uvStart + curveValue * (uvEnd - uvStart);
            mat.SetFloat("_FlowUVOffset", uvOffset);


            mat.SetFloat("_IsOpenFlowUV", 1);


        }
        else
        {
            mat.SetFloat("_IsOpenFlowUV", 0f);
            nowTime = -1;

            if (flowUVCallback != null)
                flowUVCallback();

            // A stopped sweep's endless elapsed time queues no next loop.
            if (isLoop && !float.IsPositiveInfinity(nowDelta))
                Invoke("Play", playInteval);
        }
    }

    public void Play()
    {
        if (angle >= 0)
        {
            // The start is pushed back by the band width plus the tangent of the tilt, so the
            // sweep begins before the visible range. With proportion 0.5 and angle 20, tan is
            // about 0.364, so uvStart is about -0.864.
            uvStart = -flowUVProportion - Mathf.Tan(Mathf.Deg2Rad * angle);
            uvEnd = 1;
        }
        else
        {
            uvStart = -flowUVProportion;
            // For negative angles the tangent is negative, so the end is pushed past 1 instead.
            uvEnd = 1 - Mathf.Tan(Mathf.Deg2Rad * angle);
        }
        nowTime = Time.time;
        // Cancelling a queued Play keeps a pending loop restart from cutting into this sweep.
        CancelInvoke("Play");
    }

    public void Stop()
    {
        // An endless elapsed time makes the next render end the sweep and fire the callback
        // without looping; the duration stays for the next Play.
        nowTime = float.NegativeInfinity;
        CancelInvoke("Play");
    }

    private void OnDestroy()
    {
        if(uiBasicSprite != null)
            uiBasicSprite.onRender -= UpdateMaterial;
    }
}
