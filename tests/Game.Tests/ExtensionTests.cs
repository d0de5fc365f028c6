/*
 * Exercises the static GameObject helpers from Extension.GameObjectExtensions against live Unity
 * and NGUI components: transforms, hierarchy, widgets, sprites, atlases from a zipped bundle,
 * labels, inputs, sliders, grids and scroll views. Helpers that raise events receive functions
 * built by Lua, whose only effect is an XDebug.Log line. Callbacks are therefore checked by
 * reading the shared log list in order. Tests that need the Lua state or resource loading call
 * StartApp first; the others only create GameObjects.
 */
using System.IO;
using System.IO.Compression;
using Framework;
using LuaInterface;
using UnityEngine;
using Xunit;
using static Extension.GameObjectExtensions;

namespace Game.Tests
{
    public class ExtensionTests : AppTest
    {
        // A Lua function(go, a, b) that logs the Lua expression.
        internal static LuaFunction Lua(string expr)
        {
            // The expression is pasted into the source verbatim, so it must be valid Lua; a and b
            // are whatever arguments the helper passes after the GameObject.
            return Manager<LuaManager>().DoString<LuaFunction>("return function(go, a, b) XDebug.Log(" + expr + ") end");
        }

        internal static void Near(Vector3 expected, Vector3 actual)
        {
            // The 0.01 tolerance absorbs float error from parent scale and rotation; the failure
            // message prints the actual vector.
            Assert.True((expected - actual).magnitude < 0.01f, $"{actual.x} {actual.y} {actual.z}");
        }

        // Every sprite 200x100.
        internal static UIAtlas Atlas(params string[] sprites)
        {
            // Every name gets a 200x100 entry, so size helpers have a known native size.
            UIAtlas atlas = new GameObject("Atlas").AddComponent<UIAtlas>();
            foreach (string name in sprites)
            {
                atlas.spriteList.Add(new UISpriteData { name = name, width = 200, height = 100 });
            }
            return atlas;
        }

        [Fact]
        public void TransformHelpersMoveTurnScaleCopyHideAndReset()
        {
            // The parent is offset 10 in x and scaled by 2, so a child's world position is 10 +
            // 2·local. Local (5, 6, 3) gives (20, 12, 6), and world x 14 maps back to local 2.
            var table = new GameObject("Table");
            table.transform.localPosition = new Vector3(10, 0, 0);
            table.transform.localScale = new Vector3(2, 2, 2);
            var ball = CreateChild(table, "Ball");
            SetLocalPosition(ball, new Vector3(1, 2, 3));
            SetLocalX(ball, 5);
            SetLocalY(ball, 6);
            Near(new Vector3(20, 12, 6), GetWorldPosition(ball));
            SetWorldPosition(ball, new Vector3(14, 0, 0));
            Near(new Vector3(2, 0, 0), GetLocalPosition(ball));
            // The same mapping is inverted: (16 - 10)/2 = 3 and 2/2 = 1.
            Near(new Vector3(3, 1, 0), TransformPointToLocal(table, new Vector3(16, 2, 0)));
            SetLocalEulerAngles(ball, new Vector3(0, 0, 90));
            SetLocalScale(ball, new Vector3(3, 3, 3));
            var copy = CreateChild(table, "Copy");
            CopyTransformFrom(copy, ball);
            Near(new Vector3(3, 3, 3), GetLocalScale(copy));

            // Visibility is set through z, and the getter reads it back the same way.
            SetVisibleByZ(ball, false);
            Assert.False(IsVisibleByZ(ball));
            SetVisibleByZ(ball, true);
            Assert.True(IsVisibleByZ(ball));
            // Rotating the parent shows that the reset clears only the child's own local rotation
            // and scale.
            table.transform.localEulerAngles = new Vector3(0, 0, 30);
            ResetLocalTransform(ball);
            Near(Vector3.zero, GetLocalEulerAngles(ball));
            Near(Vector3.one, GetLocalScale(ball));
        }

        [Fact]
        public void HierarchyHelpersFindCreateCopyRelayerAndSwitchComponents()
        {
            var root = new GameObject("Root") { layer = 5 };
            var a = CreateChild(root, "A");
            var b = CreateChild(root, "B");
            var leaf = CreateChild(a, "Leaf");
            // CreateChild gives the child its parent's layer, 5 here.
            Assert.Equal(5, leaf.layer);
            Assert.Equal(2, GetChildCount(root));
            // Names resolve as slash paths relative to the object passed; the sibling lookup
            // searches the object's parent.
            Assert.Same(leaf, FindChildByName(root, "A/Leaf"));
            Assert.Same(b, GetChildByIndex(root, 1));
            Assert.Same(b, FindSiblingByName(a, "B"));
            SetSiblingIndex(b, 0);
            // After B is moved to index 0, A's index is 1.
            Assert.Equal(1, GetSiblingIndex(a, 0));
            SetLocalX(a, 7);
            // The duplicate keeps the parent and the local x of 7 and brings its children along,
            // as its Leaf is found below.
            var twin = DuplicateGameObject(a);
            Assert.Same(root.transform, twin.transform.parent);
            Assert.Equal(7f, twin.transform.localPosition.x);
            // The layer change reaches every descendant, including the duplicate's subtree.
            SetLayerRecursive(root, 8);
            Assert.All(new[] { root, a, b, leaf, twin, FindChildByName(twin, "Leaf") }, g => Assert.Equal(8, g.layer));

            var label = b.AddComponent<UILabel>();
            // Disabling scripts turns off the UILabel; the named variant finds the component by
            // its type name.
            SetScriptEnabled(b, false);
            Assert.False(label.enabled);
            SetNamedScriptEnabled(b, "UILabel", true);
            Assert.True(label.enabled);
            AddBoxCollider(b, new Vector3(4, 4, 1));
            SetBoxColliderEnabled(b, false);
            Assert.False(b.GetComponent<BoxCollider>().enabled);
            RemoveBoxCollider(b);
            // Unity destroys components only at the end of a frame, so the collider stays present
            // until a frame runs.
            EngineLoop.Frame();
            Assert.Null(b.GetComponent<BoxCollider>());
            // Reparenting B under A makes it reachable as A/B.
            SetParentAndNotify(b, a);
            Assert.Same(b, FindChildByName(root, "A/B"));
        }

        [Fact]
        public void WidgetAndSpriteHelpersSizeDepthColourAndSpriteTheWidget()
        {
            var go = new GameObject("Button");
            var sprite = go.AddComponent<UISprite>();
            sprite.atlas = Atlas("btn_ok", "icon");
            SetSize(go, 30, 30);
            // Setting a sprite name resets the widget to the sprite's native 200x100, overriding
            // the earlier 30x30.
            SetSpriteName(go, "btn_ok");
            Assert.Equal(new Vector2(200, 100), GetLocalSize(go));
            SetWidth(go, 10);
            // Fitting to a 50 square keeps the 2:1 ratio, so 200x100 becomes 50x25.
            FitWidgetToSquare(go, 50);
            Assert.Equal(new Vector2(50, 25), GetLocalSize(go));
            // Switching sprite without snapping keeps the width of 50.
            Assert.True(TrySetSpriteWithPerfect(go, "icon", false));
            Assert.Equal(50, sprite.width);

            // The label sits two levels down under a plain object with no widget, yet the
            // recursive add still reaches it: 2 + 10 = 12 for the label and 3 + 10 = 13 for the
            // sprite.
            var inner = CreateChild(CreateChild(go, "Plain"), "Inner").AddComponent<UILabel>();
            inner.depth = 2;
            SetDepth(go, 3);
            AddDepthRecursive(go, 10);
            Assert.Equal(13, GetDepth(go));
            Assert.Equal(12, inner.depth);
            // Hex strings parse to colours; an unparsable string falls back to white.
            SetColorFromHex(go, "ff0000");
            Assert.Equal(Color.red, sprite.color);
            SetColorFromHex(go, "nope");
            Assert.Equal(Color.white, sprite.color);

            var photo = new GameObject("Photo").AddComponent<UITexture>();
            // Bytes 19 and 23 hold the 64 and 32 that the pixel-perfect size reads back below.
            var png = new byte[24];
            new byte[] { 0x89, 80, 78, 71 }.CopyTo(png, 0);
            png[19] = 64;
            png[23] = 32;
            Directory.CreateDirectory(dataPath);
            File.WriteAllBytes(dataPath + "/p.png", png);
            LoadTextureFromFile(photo.gameObject, dataPath + "/p.png");
            MakeTexturePixelPerfect(photo.gameObject);
            Assert.Equal(new Vector2(64, 32), GetLocalSize(photo.gameObject));
        }

        [Fact]
        public void AtlasHelpersTakeTheAtlasFromItsBundle()
        {
            StartApp();
            // The bundle is a zip under res holding a text atlas with one sprite per line: a name
            // followed by four numbers, the last two being the size applied below.
            using (ZipArchive zip = ZipFile.Open(Path.Combine(dataPath, "res", "ui_shop.ass"), ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("ui_shop.atlas").Open()))
            {
                writer.Write("shop_gem 0 0 64 48\nshop_coin 64 0 32 32\n");
            }
            var go = new GameObject("Gem");
            var sprite = go.AddComponent<UISprite>();
            sprite.atlas = Atlas("icon");

            // Sprite names come back in file order.
            Assert.Equal(new[] { "shop_gem", "shop_coin" }, GetAtlasSpriteNames("ui_shop"));
            // Passing true makes the widget take the sprite's 64x48 size; the sprite's atlas is
            // replaced by the bundle's atlas, which is named after the bundle.
            SetSpriteFromAtlas(go, "ui_shop", "shop_gem", true);
            Assert.Equal("ui_shop", sprite.atlas.name);
            Assert.Equal(new Vector2(64, 48), GetLocalSize(go));
            sprite.atlas = Atlas("icon");
            // The assigned atlas is the same instance the resource manager holds on the bundle's
            // prefab.
            SetAtlasByName(go, "ui_shop");
            Assert.Same(Manager<ResManager>().GetPrefab("ui_shop").GetComponent<UIAtlas>(), sprite.atlas);
        }

        [Fact]
        public void LabelHelpersCutWrappedTextAndSetColours()
        {
            var go = new GameObject("Name");
            var label = go.AddComponent<UILabel>();
            label.width = 80;
            label.height = 32;
            // In an 80x32 label the wrapped text keeps its line break and is cut with an ellipsis
            // where it no longer fits; short text is left whole.
            SetWrappedLabelText(go, "Hello world!");
            Assert.Equal("Hello\n wor...", GetLabelText(go));
            SetWrappedLabelText(go, "Hi");
            Assert.Equal("Hi", GetLabelText(go));
            SetLabelFontSize(go, 10);
            SetLabelText(go, "abc");
            // At font size 10, three characters print 30 wide and 10 tall.
            Assert.Equal(new Vector2(30, 10), GetLabelPrintedSize(go));
            // Colour strings work with or without a leading #; hex 80 gives a channel near 0.5.
            SetGradientColorsFromStrings(go, "#ff0000", "808080");
            Assert.Equal(Color.red, label.gradientTop);
            Assert.Equal(0.5f, label.gradientBottom.g, 2);
        }

        [Fact]
        public void InputProgressAndEventHelpersKeepValuesAndCallLuaUntilRemoved()
        {
            StartApp();
            // Saves the log count so that only lines this test produces are compared at the end.
            int n = logs.Count;
            var go = new GameObject("Account");
            var input = go.AddComponent<UIInput>();
            var changed = Lua("'changed'");
            AddInputChangeListener(go, changed);
            AddInputSubmitListener(go, Lua("'submitted'"));
            SetInputValue(go, "bob");
            Assert.Equal("bob", GetInputValue(go));
            // Once the change listener is removed, the change to "amy" logs nothing, while the
            // submit listener still fires on Execute.
            RemoveInputChangeListener(go, changed);
            SetInputValue(go, "amy");
            EventDelegate.Execute(input.onSubmit);
            // Input type 2 maps to Password.
            SetInputType(go, 2);
            Assert.Equal(UIInput.InputType.Password, input.inputType);

            go.AddComponent<UISlider>();
            var moved = Lua("'moved'");
            AddProgressChangeListener(go, moved);
            // With 5 steps the slider snaps to multiples of 0.25, so 0.3 becomes 0.25. The value 2
            // clamps to 1, and because the listener has been removed by then it logs nothing.
            SetSliderSteps(go, 5);
            SetProgressValue(go, 0.3f);
            Assert.Equal(0.25f, GetProgressValue(go));
            RemoveProgressChangeListener(go, moved);
            SetProgressValue(go, 2f);
            Assert.Equal(1f, GetProgressValue(go));

            AddPressListener(go, Lua("'press ' .. tostring(a)"));
            AddSelectListener(go, Lua("'select ' .. tostring(a)"));
            AddDragOverListener(go, Lua("'over'"));
            AddDragOutListener(go, Lua("'out'"));
            // Each listener gets the event's value as its a argument; after ClearPressListener the
            // second press logs nothing.
            UICamera.Notify(go, "OnPress", true);
            UICamera.Notify(go, "OnSelect", false);
            UICamera.Notify(go, "OnDragOver", go);
            UICamera.Notify(go, "OnDragOut", go);
            ClearPressListener(go);
            UICamera.Notify(go, "OnPress", false);
            // Substring(5) strips the five-character "Log: " prefix.
            Assert.Equal(new[] { "changed", "submitted", "moved", "press true", "select false", "over", "out" },
                logs.GetRange(n, logs.Count - n).ConvertAll(l => l.Substring(5)));
        }

        [Fact]
        public void GridAndWrapHelpersSortFillThroughLuaAndLayOut()
        {
            StartApp();
            var list = new GameObject("List");
            list.AddComponent<UIPanel>();
            var view = list.AddComponent<UIScrollView>();
            var grid = CreateChild(list, "Grid");
            grid.AddComponent<UIGrid>();
            grid.AddComponent<UIWrapContent>();
            // The children are created out of name order, as c, a, b.
            foreach (string name in new[] { "c", "a", "b" })
            {
                CreateChild(grid, name);
            }
            SetWrapInitializeCallback(grid, Lua("'item ' .. a .. b"));
            view.currentMomentum = Vector3.one;
            // The call also zeroes the scroll view's momentum and runs the callback once per
            // child; the logs show both arguments equal to 0, 1 and 2 in turn.
            SortWrapContentAndReset(grid);
            Assert.Equal(Vector3.zero, view.currentMomentum);
            Assert.Equal(new[] { "Log: item 00", "Log: item 11", "Log: item 22" }, logs.FindAll(l => l.StartsWith("Log: item")));
            // With 50-high cells, children are laid out in name order: b second at -50, and the
            // third at -100.
            SetGridCellHeight(grid, 50);
            RepositionGrid(grid);
            Assert.Equal(-50f, FindChildByName(grid, "b").transform.localPosition.y);
            Assert.Equal(-100f, GetChildByIndex(grid, 2).transform.localPosition.y);
        }

        [Fact]
        public void ScrollAndPanelHelpersResetToEitherEndSpringAndReportOverscroll()
        {
            StartApp();
            var go = new GameObject("Scroll");
            var panel = go.AddComponent<UIPanel>();
            var view = go.AddComponent<UIScrollView>();
            // The clip region is 200x100 and holds an item 300 tall, leaving 200 units to scroll.
            SetPanelClipRegion(go, new Vector4(0, 0, 200, 100));
            Assert.Equal(new Vector2(200, 100), GetPanelViewSize(go));
            CreateChild(go, "Item").AddComponent<UIWidget>().height = 300;
            Assert.True(CanScrollVertically(go));
            Assert.False(IsScrollAtVerticalLimit(go));
            // Bottom sets the clip offset to -100, which counts as the limit; top sets it to +100
            // and sets the content pivot to top left.
            ResetScrollPositionToBottom(go);
            Assert.Equal(-100f, panel.clipOffset.y);
            Assert.True(IsScrollAtVerticalLimit(go));
            ResetScrollPositionToTop(go);
            Assert.Equal(100f, panel.clipOffset.y);
            Assert.Equal(UIWidget.Pivot.TopLeft, view.contentPivot);

            // The refresh callback fires on drag finish only beyond a threshold: an offset of 300
            // does not trigger it, 350 does.
            OnScrollFinishedIfOverHeight(go, Lua("'refresh'"));
            SetPanelClipOffset(go, new Vector2(0, 300));
            view.onDragFinished();
            Assert.False(Logged("refresh"));
            SetPanelClipOffset(go, new Vector2(0, 350));
            view.onDragFinished();
            Assert.True(Logged("refresh"));

            // With strength 20 the spring toward y = 40 is partway after 0.1 and settled to two
            // decimals after another 1.
            SpringMoveTo(go, new Vector3(0, 40, 0), 20);
            EngineLoop.Run(0.1f);
            Assert.InRange(go.transform.localPosition.y, 1f, 39f);
            EngineLoop.Run(1f);
            Assert.Equal(40f, go.transform.localPosition.y, 2);
        }
    }
}
