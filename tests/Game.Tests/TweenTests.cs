/*
 * Drives the static TweenHelper methods over simulated frames and checks positions, scales,
 * rotations, alphas and sprite names at chosen times, along with how many times each Lua callback
 * logs. Time advances through EngineLoop.Run or single Frame calls. Mid-tween values are only
 * bounded by ranges, and Peak samples every frame to catch the extreme of a motion. StartApp is
 * called only in tests that need Lua callbacks. Sprite animations are built with Animated at 10
 * frames per second, so frame timings are multiples of 0.1s.
 */
using System;
using System.IO.Compression;
using DG.Tweening;
using DragonBones;
using Extension;
using LuaInterface;
using UnityEngine;
using Xunit;
using static Extension.TweenHelper;
using static Game.Tests.ExtensionTests;

namespace Game.Tests
{
    public class TweenTests : AppTest
    {
        [Fact]
        public void MoveLocalToWithArgsWaitsItsDelayMovesOverFramesAndCallsLuaOnce()
        {
            StartApp();
            var done = Manager<Framework.LuaManager>().DoString<LuaFunction>("return function() XDebug.Log('moved') end");
            var go = new GameObject("Ball");
            var args = new MotionArgs { position = new Vector3(100, 0, 0), duration = 0.5f, ease = 1, delay = 0.25f };

            // At 0.2s the 0.25s delay has not elapsed, so x is still 0. At 0.5s the 0.5s tween is
            // partway through. By 1.0s it has ended exactly at 100, with one callback.
            TweenHelper.MoveLocalToWithArgs(go, args, done);
            EngineLoop.Run(0.2f);
            Assert.Equal(0f, go.transform.localPosition.x);
            EngineLoop.Run(0.3f);
            Assert.InRange(go.transform.localPosition.x, 10f, 90f);
            Assert.False(Logged("moved"));
            EngineLoop.Run(0.5f);
            Assert.Equal(100f, go.transform.localPosition.x);
            Assert.Single(logs.FindAll(l => l == "Log: moved"));
        }

        // Runs frames for the given seconds; the largest value seen.
        static float Peak(float seconds, Func<float> value)
        {
            // Starts at MinValue so the first sample always wins. Callers negate the value to find
            // a minimum instead.
            float peak = float.MinValue;
            // Steps by the loop's fixed frame time, so it runs seconds divided by frameTime
            // frames, rounded up.
            for (float t = 0; t < seconds; t += EngineLoop.frameTime)
            {
                EngineLoop.Frame();
                peak = Math.Max(peak, value());
            }
            return peak;
        }

        /// <summary>
        /// At framesPerSecond 10 each sprite frame lasts 0.1s, and the animation tests' timings
        /// depend on that.
        /// </summary>
        static GameObject Animated(string name, INGUIAtlas atlas)
        {
            var go = new GameObject(name);
            go.AddComponent<UISprite>().atlas = atlas;
            go.AddComponent<UISpriteAnimation>().framesPerSecond = 10;
            return go;
        }

        [Fact]
        public void PlayTweenGroupPlaysItsTweenersOverFramesAndCallsLuaOnce()
        {
            StartApp();
            var go = new GameObject("Panel");
            go.AddComponent<UIWidget>();
            var move = go.AddComponent<TweenPosition>();
            // Both tweeners start disabled so nothing moves until the group plays. Only the
            // position tweener joins group 1; the height tweener keeps its default group, so its
            // 10..50 range never applies and the widget keeps height 100 below.
            go.AddComponent<TweenHeight>().enabled = move.enabled = false;
            move.tweenGroup = 1;
            SetTweenPositionRange(go, Vector3.zero, new Vector3(0, 80, 0));
            SetTweenHeightRange(go, 10, 50);
            // Passing true plays the group forward, from 0 up to 80 on y.
            PlayTweenGroupWithCallback(go, 1, true, Lua("'played'"));
            EngineLoop.Run(0.5f);
            Assert.InRange(go.transform.localPosition.y, 20f, 60f);
            EngineLoop.Run(0.6f);
            Assert.Equal(80f, go.transform.localPosition.y);
            Assert.Equal(100, go.GetComponent<UIWidget>().height);
            // Disabling all tweeners also puts the position back at the range start of 0.
            DisableAllTweeners(go);
            Assert.Equal(0f, go.transform.localPosition.y);
            // Replaying without a callback leaves a single 'played' log in total.
            PlayTweenGroup(go, 1);
            EngineLoop.Run(1.1f);
            Assert.Single(logs, "Log: played");
        }

        [Fact]
        public void ScaleTweensWaitGrowPulseBackAndCallLuaOnce()
        {
            StartApp();
            var go = new GameObject("Chip");
            // Scale stays at one while the delay runs, then grows to 2 on every axis, with one
            // 'scaled' log.
            ScaleToDelayed(go, 0.5f, 0.25f, 2f, Lua("'scaled'"));
            EngineLoop.Run(0.2f);
            Near(Vector3.one, go.transform.localScale);
            EngineLoop.Run(0.6f);
            // ScaleYTo changes only y, to 3, leaving x and z at 2.
            ScaleYTo(go, 0.25f, 3f, null);
            EngineLoop.Run(0.3f);
            PulseScale(go, 0.25f);
            // The negated peak is the smallest y during the pulse: 1.2 to two decimals. Afterwards
            // y returns to 3.
            Assert.Equal(-1.2f, Peak(0.5f, () => -go.transform.localScale.y), 2);
            EngineLoop.Run(0.6f);
            Near(new Vector3(2, 3, 2), go.transform.localScale);
            Assert.Single(logs, "Log: scaled");
        }

        [Fact]
        public void RotateTweensTurnToAndByTheirAnglesAndCallLuaOnce()
        {
            StartApp();
            int n = logs.Count;
            var go = new GameObject("Cue");
            RotateLocalToWithCallback(go, 0.5f, new Vector3(0, 0, 90), Lua("'turned'"));
            EngineLoop.Run(0.6f);
            // Turning to (0, 0, 90) ends at exactly 90 on z.
            Assert.Equal(90f, go.transform.localEulerAngles.z, 2);
            // RotateLocalZTo adds 45 to the current 90 rather than turning to 45, as the 135 below
            // shows.
            RotateLocalZTo(go, 0.5f, 45, Lua("'spun'"));
            EngineLoop.Run(0.6f);
            Assert.Equal(135f, go.transform.localEulerAngles.z, 2);
            // Compares only the logs added since n, in order, so each callback logged once and in
            // sequence.
            Assert.Equal(new[] { "Log: turned", "Log: spun" }, logs.GetRange(n, logs.Count - n));
        }

        [Fact]
        public void FadesAndPopsHideShowOvershootAndCallLuaOnce()
        {
            StartApp();
            var go = new GameObject("Popup");
            var panel = go.AddComponent<UIPanel>();
            var back = go.AddComponent<UISprite>();
            // Tints the back sprite red before hiding. The hide leaves that colour as it is and
            // changes only scale, alpha and visibility.
            TweenWidgetColor(go, 0.5f, Color.red);
            HideWithPop(go, 0.5f, Lua("'hidden'"));
            // Two runs totalling 0.55s outlast the 0.5s hide.
            EngineLoop.Run(0.25f);
            EngineLoop.Run(0.3f);
            Assert.False(GameObjectExtensions.IsVisibleByZ(go));
            // Hiding shrinks the popup to 0.3, drops the panel alpha to 0 and makes it invisible
            // by z.
            Near(new Vector3(0.3f, 0.3f, 0.3f), go.transform.localScale);
            Assert.Equal(0f, panel.alpha);
            Assert.Equal(Color.red, back.color);
            Assert.Single(logs, "Log: hidden");

            ShowWithPop(go, 0.5f, Lua("'shown'"));
            // Showing overshoots: the largest x scale during the pop lies between 1.02 and 1.2,
            // and then settles at exactly 1.
            Assert.InRange(Peak(0.6f, () => go.transform.localScale.x), 1.02f, 1.2f);
            Assert.Equal(1f, panel.alpha);
            Near(Vector3.one, go.transform.localScale);
            Assert.True(GameObjectExtensions.IsVisibleByZ(go));
            // Reuses the 'shown' tag, so two such logs are expected below.
            FadeWidgetAlphaWithCallback(go, 0.5f, 0.5f, Lua("'shown'"));
            EngineLoop.Run(0.6f);
            Assert.Equal(0.5f, panel.alpha);
            Assert.Equal(2, logs.FindAll(l => l == "Log: shown").Count);
        }

        [Fact]
        public void ShakesEndWhereTheyStartedOrLevelAndKillCompletes()
        {
            var go = new GameObject("Table");
            go.transform.localPosition = new Vector3(5, 5, 0);
            // The shake moves the position mid-run and restores exactly (5, 5, 0) when it ends.
            ShakePositionReset(go, 0.5f, new Vector3(20, 20, 0));
            EngineLoop.Run(0.25f);
            Assert.NotEqual(5f, go.transform.localPosition.x);
            EngineLoop.Run(0.3f);
            Assert.Equal(new Vector3(5, 5, 0), go.transform.localPosition);
            go.transform.localEulerAngles = new Vector3(0, 0, 10);
            // The rotation shake ends level at zero, not at the 10 degrees set before it.
            ShakeRotationReset(go, 0.5f);
            EngineLoop.Run(0.6f);
            Near(Vector3.zero, go.transform.eulerAngles);
            // Passing true to KillTweens completes the running scale tween, so the object jumps to
            // its target of 2 instead of stopping at the value after one frame, and nothing is
            // tweening afterwards.
            ScaleTo(go, 3f, 2f);
            EngineLoop.Frame();
            KillTweens(go, true);
            Near(new Vector3(2, 2, 2), go.transform.localScale);
            Assert.False(DOTween.IsTweening(go.transform));
        }

        [Fact]
        public void BounceHopsWobblesAndLandsIgnoringCallsMeanwhileAndCallsLuaOnce()
        {
            StartApp();
            var go = new GameObject("Ball");
            go.transform.localPosition = new Vector3(0, 10, 0);
            // The second BounceUp, made while the first bounce is still running, is ignored. The
            // peak therefore rises only 15 above the start of 10, and only one log appears.
            BounceUpWithCallback(go, Lua("'bounced'"));
            EngineLoop.Run(0.1f);
            BounceUp(go);
            Assert.Equal(25f, Peak(0.5f, () => go.transform.localPosition.y), 2);
            EngineLoop.Run(1f);
            // The hop lands back at its start, with the wobble rotation undone.
            Near(new Vector3(0, 10, 0), go.transform.localPosition);
            Near(Vector3.zero, go.transform.localEulerAngles);
            Assert.Single(logs, "Log: bounced");
        }

        [Fact]
        public void ArcMovesBulgeHalfTheirCurveToTheSideAndLandOnTheTarget()
        {
            StartApp();
            var go = new GameObject("Coin");
            // On a 200-unit flight along x, the highest y of the arc falls between 175 and 190,
            // and the coin lands on its target.
            ArcMoveLocal(go, Vector3.zero, new Vector3(200, 0, 0), 1f, Lua("'landed'"));
            Assert.InRange(Peak(1.1f, () => go.transform.localPosition.y), 175f, 190f);
            Near(new Vector3(200, 0, 0), go.transform.localPosition);
            Assert.Single(logs, "Log: landed");
            // A curve of -180 bends the other way: y goes negative, reaching between 85 and 100
            // below the line before landing at the origin.
            ArcMoveLocalWithCurve(go, new Vector3(200, 0, 0), Vector3.zero, 1f, -180);
            Assert.InRange(Peak(1.1f, () => -go.transform.localPosition.y), 85f, 100f);
            Near(Vector3.zero, go.transform.localPosition);
        }

        [Fact]
        public void SpriteAnimationsStepFramesByPrefixAndCallLuaOnceAtTheEnd()
        {
            StartApp();
            // Prefix matching picks fire_01 to fire_03 and ignores the smoke frames.
            var atlas = Atlas("fire_01", "fire_02", "fire_03", "smoke_01", "smoke_02");
            var go = Animated("Fire", atlas);
            var sprite = go.GetComponent<UISprite>();
            var anim = go.GetComponent<UISpriteAnimation>();
            anim.loop = false;
            PlaySpriteAnimationWithPrefix(go, "fire", Lua("'burnt'"));
            // The first frame shows at once. After 0.15s at 10 fps the animation has moved on to
            // fire_02.
            Assert.Equal("fire_01", sprite.spriteName);
            EngineLoop.Run(0.15f);
            Assert.Equal("fire_02", sprite.spriteName);
            EngineLoop.Run(0.3f);
            // Calling PlaySpriteAnimation again on the one-shot animation still yields a single
            // 'burnt' log.
            PlaySpriteAnimation(go);
            EngineLoop.Run(0.4f);
            Assert.Single(logs, "Log: burnt");

            var copy = Animated("Copy", atlas);
            copy.GetComponent<UISpriteAnimation>().loop = false;
            // The source is left showing fire_03, yet the copy starts at fire_01, so the copy
            // takes the frame set rather than the current frame.
            sprite.spriteName = "fire_03";
            CopySpriteAnimation(copy, go, Lua("'copied'"));
            Assert.Equal("fire_01", copy.GetComponent<UISprite>().spriteName);
            EngineLoop.Run(0.4f);
            Assert.Single(logs, "Log: copied");

            go.AddComponent<UICustomAnimator>();
            // The custom animator plays the smoke frames. StopSpriteAnimation then rewinds to
            // smoke_01 and disables the sprite animation.
            PlayCustomAnimator(go, "smoke");
            EngineLoop.Run(0.1f);
            Assert.Equal("smoke_02", sprite.spriteName);
            StopSpriteAnimation(go);
            Assert.Equal("smoke_01", sprite.spriteName);
            Assert.False(anim.enabled);
        }

        [Fact]
        public void NumberAnimationCountsToItsTargetOverTheDurationAndResets()
        {
            var go = new GameObject("Coins");
            var label = go.AddComponent<UILbNumAnim>().GetComponent<UILabel>();
            // Counts from 1000 to 1234 over 0.5s. Halfway, the comma-formatted text parses to a
            // value between 1050 and 1200.
            SetNumberAnimFrom(go, 1000, 1234, 0.5f);
            EngineLoop.Run(0.25f);
            Assert.InRange(long.Parse(label.text.Replace(",", "")), 1050, 1200);
            EngineLoop.Run(0.3f);
            Assert.Equal("1,234", label.text);
            ResetNumberAnim(go);
            // Reset shows 0, not the 1000 the count started from.
            Assert.Equal("0", label.text);
        }

        [Fact]
        public void LineParticlesAnimatorAndDragonBonesHelpersDriveTheirComponents()
        {
            var go = new GameObject("Effects");
            // Draws three points over 0.5s. Only two positions exist at first, all three exist
            // after the run, and the drawer has then disabled itself.
            DrawLine(go, 0.5f, new[] { Vector3.zero, Vector3.one, Vector3.zero }, Color.red);
            var line = go.GetComponent<LineRenderer>();
            SetLineSortOrder(go, 7);
            Assert.Equal(7, line.sortingOrder);
            Assert.Equal(Color.red, line.startColor);
            Assert.Equal(2, line.positionCount);
            EngineLoop.Run(0.6f);
            Assert.Equal(3, line.positionCount);
            Assert.False(go.GetComponent<UILineDrawer>().enabled);

            PlayParticlesIfStopped(go.AddComponent<ParticleSystem>().gameObject);
            Assert.True(go.GetComponent<ParticleSystem>().isPlaying);
            var animator = go.AddComponent<Animator>();
            PlayAnimator(go, "Win");
            // Animator and DragonBones fields read back what the helpers set; the DragonBones
            // animation is played with playTimes -1 and flipped on x only.
            Assert.Equal("Win", animator.playedState);
            var dragon = go.AddComponent<UnityArmatureComponent>();
            PlayDragonBonesAnimation(go, "idle");
            SetDragonBonesFlip(go, true, false);
            Assert.Equal("idle", dragon.animation.lastAnimationName);
            Assert.Equal(-1, dragon.animation.playTimes);
            Assert.True(dragon.armature.flipX);
        }

        [Fact]
        public void PropThrowsAndTheRocketFlyPlayTheirSoundAndFramesThenCallLuaOnce()
        {
            StartApp();
            foreach (string sound in new[] { "snd_prop_egg", "snd_prop_rocket" })
            {
                // Writes a zip holding one empty entry named after each prop sound into the res
                // folder, so the sounds can load and the played clip names can be checked.
                using (var zip = ZipFile.Open(dataPath + "/res/" + sound + ".ass", ZipArchiveMode.Create))
                {
                    zip.CreateEntry(sound);
                }
            }
            var atlas = Atlas("prop_egg", "egg_01", "egg_02", "anim01", "anim02", "rocket_01", "rocket_02");
            var source = new GameObject("Shop");
            source.AddComponent<UISprite>().atlas = atlas;
            source.GetComponent<UISprite>().spriteName = "prop_egg";
            var egg = Animated("Egg", atlas);
            ThrowSpriteToTarget(egg, source, Vector3.zero, Vector3.one, Lua("'splat'"));
            EngineLoop.Run(0.5f);
            // A second throw completes the first at once and starts at its own 'from'.
            ThrowSpriteToTarget(egg, source, new Vector3(-1, 0, 0), Vector3.one, Lua("'splat again'"));
            EngineLoop.Frame();
            Assert.InRange(egg.transform.position.x, -1f, -0.9f);
            EngineLoop.Run(1.5f);
            Near(Vector3.one, egg.transform.position);
            // Each throw played the egg sound once, and each callback logged once.
            Assert.Equal(new[] { "snd_prop_egg", "snd_prop_egg" }, EngineLoop.playedClips);
            Assert.Single(logs, "Log: splat");
            Assert.Single(logs, "Log: splat again");

            var rocket = Animated("Rocket", atlas);
            var low = new Vector3(1, -1, 0);
            AimRocketAnimation(rocket, source, Vector3.zero, low);
            // Aiming from the origin toward (1, -1, 0) ends with the rocket at 225 degrees on z.
            EngineLoop.Run(1.3f);
            Assert.Equal(225f, rocket.transform.eulerAngles.z, 2);
            FlyRocketTo(rocket, low, Lua("'boom'"));
            EngineLoop.Run(0.65f);
            // Near the end of the flight the rocket is just short of the target, back at unit
            // scale and zero rotation. The boom log and the rocket sound follow.
            Near(new Vector3(1, -0.93f, 0), rocket.transform.position);
            Near(Vector3.one, rocket.transform.localScale);
            Near(Vector3.zero, rocket.transform.eulerAngles);
            EngineLoop.Run(0.3f);
            Assert.Single(logs, "Log: boom");
            // Index 2 comes after the two egg sounds.
            Assert.Equal("snd_prop_rocket", EngineLoop.playedClips[2]);
        }
    }
}
