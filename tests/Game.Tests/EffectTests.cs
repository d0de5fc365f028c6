/*
 * Checks the NGUI visual-effect components by reading what they hand to the renderer: line points
 * growing over time, the shader properties of a sweeping shine, draw regions passed to child
 * widgets, scrolling UV rects, stepped rotation and a list that recycles its rows. LineRenderer
 * and Material values are read through reflection on their private fields. Dispose fails any test
 * during which a component threw, and each test advances time with the engine loop and checks
 * values at chosen moments.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class EffectTests : AppTest
    {
        // What the stand-ins hold for the engine to draw: a LineRenderer's points, a Material's properties.
        static T Held<T>(object o, string field) => (T)o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        static Vector3[] Points(GameObject go) => Held<Vector3[]>(go.GetComponent<LineRenderer>(), "points");

        /// <summary>
        /// The value is unboxed directly to float, so it must have been stored as a float.
        /// </summary>
        static float Float(Material m, string name) => (float)Held<Dictionary<string, object>>(m, "values")[name];

        public override void Dispose()
        {
            try
            {
                Assert.DoesNotContain(logs, l => l.StartsWith("Exception"));
            }
            finally
            {
                base.Dispose();
            }
        }

        [Fact]
        public void LineDrawerGrowsEachSegmentInItsShareOfTheDurationThenFinishesOnce()
        {
            var go = new GameObject("Path");
            int finished = 0;
            // The two segments are 100 and 50 long, but each gets half of the 1 second duration.
            var drawer = UILineDrawer.Draw(go, new[] { Vector3.zero, new Vector3(100f, 0f, 0f), new Vector3(100f, 50f, 0f) }, 1f, Color.red);
            drawer.onFinished = () => finished++;

            EngineLoop.Run(0.25f);
            Assert.Equal(2, Points(go).Length);
            // At 0.25 seconds the first segment is about halfway, near x 50.
            Assert.InRange(Points(go)[1].x, 40f, 60f);
            EngineLoop.Run(0.5f);
            Assert.Equal(new Vector3(100f, 0f, 0f), Points(go)[1]);
            // At 0.75 seconds the first segment is complete and the second is about halfway, near
            // y 25.
            Assert.InRange(Points(go)[2].y, 15f, 35f);
            EngineLoop.Run(0.5f);
            Assert.Equal(new Vector3(100f, 50f, 0f), Points(go)[2]);
            Assert.Equal(Color.red, go.GetComponent<LineRenderer>().endColor);
            // At 1.25 seconds the line is complete, onFinished has fired only once and the drawer
            // has disabled itself.
            Assert.Equal(1, finished);
            Assert.False(drawer.enabled);
        }

        [Fact]
        public void FlowUVMapsTheShineOntoItsAtlasSpriteSweepsTheOffsetAndLoopsAfterItsInterval()
        {
            var atlas = new GameObject("Atlas").AddComponent<UIAtlas>();
            atlas.spriteMaterial = new Material { mainTexture = new Texture2D(1024, 512) };
            atlas.spriteList.Add(new UISpriteData { name = "btn", x = 128, y = 64, width = 128, height = 64 });
            var go = new GameObject("Button");
            // The object stays inactive while the fields are set, so the component starts with all
            // of them in place.
            go.SetActive(false);
            var sprite = go.AddComponent<UISprite>();
            sprite.atlas = atlas;
            sprite.spriteName = "btn";
            var flow = go.AddComponent<UIFlowUV>();
            flow.flowUVMaterial = new Material();
            flow.angle = 45f;
            flow.uvDuration = 0.5f;
            flow.playInteval = 0.5f;
            int sweeps = 0;
            flow.flowUVCallback = () => sweeps++;
            go.SetActive(true);

            var mat = sprite.material;
            // The sprite draws with a copy of flowUVMaterial, not the material itself.
            Assert.NotSame(flow.flowUVMaterial, mat);
            // With a 1024x512 atlas and a 128x64 sprite at (128,64): 128/1024 = 0.125, 64/512 =
            // 0.125, 128/1024 = 0.125, and the flipped y, 1 - (64+64)/512, is 0.75.
            Assert.Equal(new[] { 0.125f, 0.125f, 0.125f, 0.75f }, new[] { "_WidthRate", "_HeightRate", "_XOffset", "_YOffset" }.Select(k => Float(mat, k)));
            var offsets = new List<float>();
            for (int i = 0; i < 4; i++)
            {
                EngineLoop.Run(0.1f);
                offsets.Add(Float(mat, "_FlowUVOffset"));
            }
            Assert.Equal(offsets.OrderBy(o => o), offsets);
            // The offset rises on every step, starting at least half a unit below where it is 0.4
            // seconds later and no lower than -1.5.
            Assert.InRange(offsets[0], -1.5f, offsets[3] - 0.5f);
            Assert.Equal(1f, Float(mat, "_IsOpenFlowUV"));
            EngineLoop.Run(0.2f);
            // Once the 0.5 second sweep has passed, the shine is switched off and the callback has
            // run once.
            Assert.Equal(new[] { 0f, 1f }, new[] { Float(mat, "_IsOpenFlowUV"), sweeps });
            EngineLoop.Run(0.6f);
            // After the 0.5 second interval the sweep starts again.
            Assert.Equal(1f, Float(mat, "_IsOpenFlowUV"));

            flow.Stop();
            EngineLoop.Frame();
            // Stop switches the shine off at once and also runs the callback; it stays off until
            // Play.
            Assert.Equal(new[] { 0f, 2f }, new[] { Float(mat, "_IsOpenFlowUV"), sweeps });
            EngineLoop.Run(0.6f);
            Assert.Equal(0f, Float(mat, "_IsOpenFlowUV"));
            flow.Play();
            EngineLoop.Run(0.1f);
            Assert.Equal(1f, Float(mat, "_IsOpenFlowUV"));
        }

        [Fact]
        public void RegionSpriteHandsItsDrawRegionToEveryChildWidgetEachRender()
        {
            var go = new GameObject("Mask");
            var icon = new GameObject("Icon");
            icon.transform.SetParent(go.transform);
            var label = new GameObject("Label");
            label.transform.SetParent(icon.transform);
            icon.AddComponent<UISprite>();
            label.AddComponent<UILabel>();
            var region = go.AddComponent<UIRegionSprite>();
            region.drawRegion = new Vector4(0.1f, 0.2f, 0.9f, 0.8f);

            // One render is enough to pass the region to every widget below, including the
            // grandchild label.
            EngineLoop.Frame();
            Assert.Equal(region.drawRegion, icon.GetComponent<UISprite>().drawRegion);
            Assert.Equal(region.drawRegion, label.GetComponent<UILabel>().drawRegion);
        }

        [Fact]
        public void UVRectAnimScrollsTheTextureUVByItsRate()
        {
            var anim = new GameObject("Water").AddComponent<UIUVRectAnim>();
            anim.rate = new Vector2(0.5f, -0.25f);

            EngineLoop.Run(1f);
            Rect uv = anim.GetComponent<UITexture>().uvRect;
            // One second at a rate of (0.5, -0.25) moves the UV origin to (0.5, -0.25) at
            // unchanged size; rounding absorbs the error of summing frame times.
            Assert.Equal(new[] { 0.5f, -0.25f, 1f, 1f }, new[] { uv.x, uv.y, uv.width, uv.height }.Select(v => (float)System.Math.Round(v, 3)));
        }

        [Fact]
        public void FixedRotationStepsFromZeroOncePerIntervalDroppingTheLeftover()
        {
            var go = new GameObject("Spinner");
            go.transform.localEulerAngles = new Vector3(0f, 0f, 45f);
            var spin = go.AddComponent<UITweenFixedRotation>();
            spin.duration = 0.11f;
            spin.perRotation = new Vector3(0f, 0f, 30f);

            var z = new List<float>();
            for (int i = 0; i < 14; i++)
            {
                EngineLoop.Frame();
                z.Add((float)System.Math.Round(go.transform.localEulerAngles.z));
            }
            // Six frames keep the starting 45°, then the first step sets 30°, counting from zero;
            // the next step comes seven frames later at 60°.
            Assert.Equal(Enumerable.Repeat(45f, 6).Concat(Enumerable.Repeat(30f, 7)).Concat(new[] { 60f }), z);
        }

        [Fact]
        public void RollingSwapScrollRecyclesRowsBothWaysAsThePanelMovesAndAutoScrollsOneRowPerTick()
        {
            var go = new GameObject("List");
            for (int i = 0; i < 5; i++)
            {
                var row = new GameObject("row");
                row.transform.SetParent(go.transform);
                // Rows are 30 high, but the checks below expect them 35 apart, so row i sits at y
                // -35i and is named i.
                row.AddComponent<UILabel>().height = 30;
            }
            go.AddComponent<UIPanel>().baseClipRegion = new Vector4(0f, 0f, 200f, 140f);
            var scroll = go.AddComponent<UIRollingSwapScroll>();
            var shown = new Dictionary<GameObject, int>();
            scroll.onInitializeItem = (row, index) => shown[row] = index;
            int[] Rows() => shown.Values.OrderBy(v => v).ToArray();
            bool Placed() => shown.All(r => r.Key.name == r.Value + "" && r.Key.transform.localPosition.y == -35f * r.Value);

            EngineLoop.Frame();
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, Rows());
            // Auto scroll moves by one 35-unit row per tick; after 3.9 seconds the panel has risen
            // three rows, to y 105.
            scroll.DoAutoScroll(1);
            EngineLoop.Run(3.9f);
            Assert.Equal(105f, go.transform.localPosition.y, 1);
            // Row 0 has scrolled out and been reused as row 5, renamed and placed at y -175.
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, Rows());
            Assert.True(Placed());

            scroll.enabled = false;
            // With the scroll disabled, springing the panel back to 0 still recycles the rows in
            // the other direction, into negative indices -2 to 2.
            SpringPanel.Begin(go, Vector3.zero, 10f, null);
            EngineLoop.Run(2f);
            Assert.Equal(0f, go.transform.localPosition.y, 1);
            Assert.Equal(new[] { -2, -1, 0, 1, 2 }, Rows());
            Assert.True(Placed());
        }
    }
}
