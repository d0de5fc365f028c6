/*
 * Checks the NGUI drag components: a UIDragSwapItem grid reporting selection, hover and swaps to a
 * Lua callback, UIDragPoker reporting drag states and moving its target, and UIDragSlotBar mapping
 * pull distance to sprite frames. Touches are simulated by sending NGUI event names through
 * UICamera.Notify in the order a real touch produces them, with a frame after each drag move so
 * per-frame logic sees every step. Dispose fails any test during which a component threw.
 */
using System.Collections.Generic;
using System.Linq;
using LuaInterface;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class DragTests : AppTest
    {
        // A touch that moves: NGUI's press, drag start, one drag per frame, drag end and release.
        static void Drag(GameObject go, params Vector2[] moves)
        {
            UICamera.Notify(go, "OnPress", true);
            UICamera.Notify(go, "OnDragStart", null);
            foreach (var move in moves)
            {
                UICamera.Notify(go, "OnDrag", move);
                // One frame per move lets per-frame logic such as hover checks run between moves.
                EngineLoop.Frame();
            }
            UICamera.Notify(go, "OnDragEnd", null);
            UICamera.Notify(go, "OnPress", false);
        }

        static void Click(GameObject go)
        {
            // A click is a press and release followed by OnClick, with no frame in between.
            UICamera.Notify(go, "OnPress", true);
            UICamera.Notify(go, "OnPress", false);
            UICamera.Notify(go, "OnClick", null);
        }

        /// <summary>
        /// Creates a child at x on the parent's local axis, with y and z at 0.
        /// </summary>
        static GameObject Child(GameObject parent, string name, float x = 0f)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            go.transform.localPosition = new Vector3(x, 0f, 0f);
            return go;
        }

        // The screen's grid: UI Root / Grid (UIDragSwapItem) / Cell0..2, each a 100x100 collider with a sprite.
        UIDragSwapItem Grid(out GameObject[] cells)
        {
            StartApp();
            // Cells sit at x 0, 100 and 200, each 100 wide, so a drag of 100 along x moves a cell
            // onto its neighbour.
            var grid = Child(new GameObject("UI Root").AddComponent<UIRoot>().gameObject, "Grid");
            var swap = grid.AddComponent<UIDragSwapItem>();
            // The Lua callback logs each report as "swap" followed by its three arguments, which
            // Count matches exactly.
            swap.callback = Manager<Framework.LuaManager>().DoString<LuaFunction>(
                "return function(k, s, d) XDebug.Log('swap '..k..' '..s..' '..d) end");
            cells = new GameObject[3];
            for (int i = 0; i < 3; i++)
            {
                cells[i] = Child(grid, "Cell" + i, 100f * i);
                cells[i].AddComponent<BoxCollider>().size = new Vector3(100f, 100f, 0f);
                cells[i].AddComponent<UISprite>();
                cells[i].AddComponent<UIDragItem>();
            }
            // One frame lets the components initialise before the first touch.
            EngineLoop.Frame();
            return swap;
        }

        // Touch events reach the components through SendMessage, which logs what they throw.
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

        /// <summary>
        /// Counts log lines equal to "Log: swap" plus the given arguments.
        /// </summary>
        int Count(string report) => logs.FindAll(l => l == "Log: swap " + report).Count;

        [Fact]
        public void SwapGridReportsHoverOncePerChangeSwapsOnDropAndTweensBackFromNowhere()
        {
            Grid(out GameObject[] cells);

            // Moves of 40, 40 and 5 carry cell 0 85 units to the right, over cell 1; the test
            // expects the "0 0 -1" and "0 0 1" lines and the swap "1 0 1" each exactly once.
            Drag(cells[0], new Vector2(40f, 0f), new Vector2(40f, 0f), new Vector2(5f, 0f));
            Assert.Equal(new[] { 1, 1, 1 }, new[] { Count("0 0 -1"), Count("0 0 1"), Count("1 0 1") });
            EngineLoop.Run(0.4f);
            // After the 0.4 second tween the two cells have traded places and sibling order.
            Assert.Equal(new Vector3(100f, 0f, 0f), cells[0].transform.localPosition);
            Assert.Equal(Vector3.zero, cells[1].transform.localPosition);
            Assert.Equal(new[] { 1, 0 }, new[] { cells[0].transform.GetSiblingIndex(), cells[1].transform.GetSiblingIndex() });

            // A 200-unit upward drag ends over no cell: one "0 2 -1" report, and the cell tweens
            // back to x 200.
            Drag(cells[2], new Vector2(0f, 200f));
            Assert.Equal(1, Count("0 2 -1"));
            EngineLoop.Run(0.4f);
            Assert.Equal(new Vector3(200f, 0f, 0f), cells[2].transform.localPosition);
            Assert.Equal(4, logs.FindAll(l => l.StartsWith("Log: swap")).Count);
        }

        [Fact]
        public void ClickSelectsThenSwapsSwapObjectIsSilentAndDisableDropsSelectionAndSwaps()
        {
            var swap = Grid(out GameObject[] cells);

            Click(cells[0]);
            Click(cells[2]);
            // The first click logs "0 -1 0" and the second swaps cells 2 and 0 with "1 2 0".
            Assert.Equal(new[] { 1, 1 }, new[] { Count("0 -1 0"), Count("1 2 0") });
            // SwapObject logs nothing; after the tweens cell 0 is at 200, cell 2 moves from 0 to
            // 100 and cell 1 to 0.
            swap.SwapObject(cells[2], cells[1]);
            EngineLoop.Run(0.4f);
            Assert.Equal(new[] { 200f, 0f, 100f }, new[] { cells[0], cells[1], cells[2] }.Select(c => c.transform.localPosition.x));
            Assert.Equal(new[] { 2, 0, 1 }, new[] { cells[0], cells[1], cells[2] }.Select(c => c.transform.GetSiblingIndex()));

            Click(cells[0]);
            // Disabling drops the selection made by clicking cell 0, and the click and drag on
            // cell 1 are ignored.
            swap.SetEnable(false);
            Click(cells[1]);
            Drag(cells[1], new Vector2(100f, 0f));
            swap.SetEnable(true);
            Click(cells[2]);
            // Clicking cell 2, now at sibling index 1, logs a fresh selection, "0 -1 1", instead
            // of a swap with cell 0.
            Assert.Equal(1, Count("0 -1 1"));
            EngineLoop.Run(0.4f);
            Assert.Equal(0f, cells[1].transform.localPosition.x);
            Assert.Equal(4, logs.FindAll(l => l.StartsWith("Log: swap")).Count);
        }

        [Fact]
        public void PokerReportsStartDragingEndMovesItsTargetAndStopsOnDestroy()
        {
            var root = new GameObject("UI Root").AddComponent<UIRoot>();
            // A pixel adjustment of 2 doubles every drag delta before it moves the target.
            root.pixelSizeAdjustment = 2f;
            var hand = Child(root.gameObject, "Hand");
            var card = Child(hand, "Card");
            card.AddComponent<BoxCollider>();
            var states = new List<int>();
            UIDragPoker.Create(card, hand, states.Add);
            // The second Create on the same card, with no target or callback, adds no reports: the
            // states stay at four.
            UIDragPoker.Create(card, null, null);
            EngineLoop.Frame();

            Drag(card, new Vector2(10f, 5f), new Vector2(10f, 0f));
            // 0 at drag start, 1 for each of the two moves, 2 at drag end; the deltas (10,5) and
            // (10,0) sum to (20,5), doubled to (40,10).
            Assert.Equal(new[] { 0, 1, 1, 2 }, states);
            Assert.Equal(new Vector3(40f, 10f, 0f), hand.transform.localPosition);

            // Destroy(false) keeps the component but disables the collider and stops further
            // reports.
            card.GetComponent<UIDragPoker>().Destroy(false);
            Drag(card, new Vector2(10f, 0f));
            Assert.Equal(4, states.Count);
            Assert.False(card.GetComponent<BoxCollider>().enabled);
            Assert.NotNull(card.GetComponent<UIDragPoker>());
        }

        [Fact]
        public void SlotBarShowsFramesByPullReportsFullPullFromFrameTenAndSpringsBack()
        {
            var root = new GameObject("UI Root").AddComponent<UIRoot>();
            // With the adjustment of 2, the pulls of 15, 55 and 65 units become 30, 110 and 130.
            root.pixelSizeAdjustment = 2f;
            var lever = Child(root.gameObject, "Lever");
            var sprite = lever.AddComponent<UISprite>();
            var pulls = new List<bool>();
            UIDragSlotBar.Create(lever, pulls.Add);
            EngineLoop.Frame();

            var shown = new List<string>();
            UICamera.Notify(lever, "OnDragStart", null);
            foreach (var dy in new[] { -15f, -40f, -10f })
            {
                UICamera.Notify(lever, "OnDrag", new Vector2(0f, dy));
                shown.Add(sprite.spriteName);
            }
            // Each drag frame shows the frame for the total pull so far.
            Assert.Equal(new[] { "bar_03", "bar_10", "bar_11" }, shown);
            UICamera.Notify(lever, "OnDragEnd", null);
            // Ending the drag springs the lever back to bar_01 within 0.4 seconds.
            EngineLoop.Run(0.4f);
            Assert.Equal("bar_01", sprite.spriteName);

            Drag(lever, new Vector2(0f, -54f));
            Assert.Equal("bar_09", sprite.spriteName);
            // A pull of 55 reached bar_10 and reported true; 54 stops at bar_09 and reports false.
            Assert.Equal(new[] { true, false }, pulls);

            // A drag on a disabled lever ends once, however many drag frames follow.
            lever.GetComponent<UIDragSlotBar>().isEnable = false;
            Drag(lever, new Vector2(0f, -30f), new Vector2(0f, -30f));
            Assert.Equal(new[] { true, false, false }, pulls);
        }
    }
}
