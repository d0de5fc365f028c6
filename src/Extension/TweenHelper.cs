/*
 * Provides static animation helpers for scene objects, with optional Lua callbacks. Most methods
 * start a DOTween tween on the object's transform or on a widget property, sometimes with a delay
 * or ease, and hand the Lua function's CallOnce to the tween's OnComplete; DOTween runs each tween
 * without further calls. Other methods set up or trigger components already on the object: NGUI
 * UIPlayTween and UITweener, UISpriteAnimation, UILbNumAnim, DragonBones armatures, Animator,
 * LineRenderer and ParticleSystem. The prop methods chain these steps: copy a sprite, move or spin
 * it, then on arrival play a sound and a sprite animation before calling back. Between calls, the
 * only state kept is what these methods write onto the components.
 */
using System;
using UnityEngine;
using DG.Tweening;
using LuaInterface;

namespace Extension
{
    public static class TweenHelper
    {
        #region UIPlayTween
        /// <summary>
        /// Adds a UIPlayTween if the object has none, so callers need not set one up first, then
        /// plays forward. Group, resetOnPlay or callbacks set by earlier calls remain on the
        /// component and apply again here.
        /// </summary>
        public static void PlayTween(GameObject go)
        {
            UIPlayTween play = go.GetComponent<UIPlayTween>();
            if (play == null)
            {
                play = go.AddComponent<UIPlayTween>();
            }
            play.Play(true);
        }

        /// <summary>
        /// Same lazy setup as PlayTween; forward false plays the tweens in reverse.
        /// </summary>
        public static void PlayTweenForward(GameObject go, bool forward)
        {
            UIPlayTween play = go.GetComponent<UIPlayTween>();
            if (play == null)
            {
                play = go.AddComponent<UIPlayTween>();
            }
            play.Play(forward);
        }

        /// <summary>
        /// The Lua callback is added to the component's onFinished list with EventDelegate's
        /// oneShot flag set. It is added before Play so that a tween that finishes immediately
        /// still raises it. A null func only plays.
        /// </summary>
        public static void PlayTweenWithCallback(GameObject go, bool forward, LuaInterface.LuaFunction func)
        {
            UIPlayTween play = go.GetComponent<UIPlayTween>();
            if (play == null)
            {
                play = go.AddComponent<UIPlayTween>();
            }
            if (func != null)
            {
                EventDelegate.Add(play.onFinished, new EventDelegate.Callback(func.CallOnce), true);
            }
            play.Play(forward);
        }

        /// <summary>
        /// The group number is written onto the component before playing, so only tweeners with
        /// that group react. It stays set for later calls on the same object that don't change it.
        /// </summary>
        public static void PlayTweenGroup(GameObject go, int group)
        {
            UIPlayTween play = go.GetComponent<UIPlayTween>();
            if (play == null)
            {
                play = go.AddComponent<UIPlayTween>();
            }
            play.tweenGroup = group;
            play.Play(true);
        }

        public static void PlayTweenGroupForward(GameObject go, int group, bool forward)
        {
            UIPlayTween play = go.GetComponent<UIPlayTween>();
            if (play == null)
            {
                play = go.AddComponent<UIPlayTween>();
            }
            play.tweenGroup = group;
            play.Play(forward);
        }

        /// <summary>
        /// Combines the group selection with a one-shot onFinished callback. The group is set
        /// before the callback is added and before Play.
        /// </summary>
        public static void PlayTweenGroupWithCallback(GameObject go, int group, bool forward, LuaInterface.LuaFunction func)
        {
            UIPlayTween play = go.GetComponent<UIPlayTween>();
            if (play == null)
            {
                play = go.AddComponent<UIPlayTween>();
            }
            play.tweenGroup = group;
            if (func != null)
            {
                EventDelegate.Add(play.onFinished, new EventDelegate.Callback(func.CallOnce), true);
            }
            play.Play(forward);
        }

        /// <summary>
        /// Also writes resetOnPlay onto the component. Like the group, this value persists for
        /// later PlayTween calls that don't set it.
        /// </summary>
        public static void PlayTweenGroupResettable(GameObject go, int group, bool forward, bool resetOnPlay, LuaInterface.LuaFunction func)
        {
            UIPlayTween play = go.GetComponent<UIPlayTween>();
            if (play == null)
            {
                play = go.AddComponent<UIPlayTween>();
            }
            play.tweenGroup = group;
            play.resetOnPlay = resetOnPlay;
            if (func != null)
            {
                EventDelegate.Add(play.onFinished, new EventDelegate.Callback(func.CallOnce), true);
            }
            play.Play(forward);
        }

        /// <summary>
        /// Only changes the range of an existing TweenHeight and does not start it. If the object
        /// has no TweenHeight, nothing happens.
        /// </summary>
        public static void SetTweenHeightRange(GameObject go, int from, int to)
        {
            TweenHeight play = go.GetComponent<TweenHeight>();
            if (play != null)
            {
                play.from = from;
                play.to = to;
            }
        }

        /// <summary>
        /// Same as SetTweenHeightRange but for an existing TweenPosition. Missing component means
        /// no change.
        /// </summary>
        public static void SetTweenPositionRange(GameObject go, Vector3 from, Vector3 to)
        {
            TweenPosition play = go.GetComponent<TweenPosition>();
            if (play != null)
            {
                play.from = from;
                play.to = to;
            }
        }

        /// <summary>
        /// Resets every UITweener on the object before disabling it, so the next play starts from
        /// its beginning values rather than where it stopped. An object without tweeners loops zero
        /// times.
        /// </summary>
        public static void DisableAllTweeners(GameObject go)
        {
            UITweener[] _tweens = go.GetComponents<UITweener>();
            for (int i = 0; i < _tweens.Length; i++)
            {
                _tweens[i].ResetToBeginning();
                _tweens[i].enabled = false;
            }
        }
        #endregion

        #region move
        /// <summary>
        /// Fire-and-forget local move. The tween starts on its own and nothing is returned to stop
        /// it; use KillTweens for that.
        /// </summary>
        public static void MoveLocalTo(GameObject go, float duration, Vector3 pos)
        {
            go.transform.DOLocalMove(pos, duration);
        }

        public static void MoveLocalToWithCallback(GameObject go, float duration, Vector3 pos, LuaInterface.LuaFunction func)
        {
            Tweener tween = go.transform.DOLocalMove(pos, duration);
            if (func != null)
            {
                tween.OnComplete(func.CallOnce);
            }
        }

        /// <summary>
        /// The delay only postpones the start of the tween. The callback fires after delay plus
        /// duration, e.g. delay 0.5 and duration 1 gives about 1.5 seconds.
        /// </summary>
        public static void MoveLocalToDelayed(GameObject go, float duration, float delay, Vector3 pos, LuaInterface.LuaFunction func)
        {
            Tweener tween = go.transform.DOLocalMove(pos, duration);
            tween.SetDelay(delay);
            if (func != null)
            {
                tween.OnComplete(func.CallOnce);
            }
        }

        /// <summary>
        /// The ease comes from MotionArgs as a number and is cast to DOTween's Ease enum, so it
        /// must be a valid member index. The callback is attached last, after ease and delay are
        /// set.
        /// </summary>
        public static void MoveLocalToWithArgs(GameObject go, MotionArgs args, LuaInterface.LuaFunction func)
        {
            Tweener tween = go.transform.DOLocalMove(args.position, args.duration);
            tween.SetEase((Ease)args.ease);
            tween.SetDelay(args.delay);
            if (func != null)
            {
                tween.OnComplete(func.CallOnce);
            }
        }

        /// <summary>
        /// Moves through the local path points with straight segments between them
        /// (PathType.Linear) over the whole duration, then calls back.
        /// </summary>
        public static void FollowLocalPath(GameObject go, Vector3[] path, float duration, LuaInterface.LuaFunction func)
        {
            Tweener tween = go.transform.DOLocalPath(path, duration, PathType.Linear);
            if (func != null)
            {
                tween.OnComplete(func.CallOnce);
            }
        }

        /// <summary>
        /// Same linear path; the integer ease is cast to DOTween's Ease enum.
        /// </summary>
        public static void FollowLocalPathWithEase(GameObject go, Vector3[] path, float duration, int ease, LuaInterface.LuaFunction func)
        {
            Tweener tween = go.transform.DOLocalPath(path, duration, PathType.Linear);
            tween.SetEase((Ease)ease);
            if (func != null)
            {
                tween.OnComplete(func.CallOnce);
            }
        }
        #endregion

        #region scale
        /// <summary>
        /// Uniform scale: the float is applied to all three axes.
        /// </summary>
        public static void ScaleTo(GameObject go, float duration, float scale)
        {
            go.transform.DOScale(scale, duration);
        }

        public static void ScaleToVector(GameObject go, float duration, Vector3 scale)
        {
            go.transform.DOScale(scale, duration);
        }

        /// <summary>
        /// Callback fires after delay plus duration.
        /// </summary>
        public static void ScaleToVectorDelayed(GameObject go, float duration, float delay, Vector3 scale, LuaInterface.LuaFunction func)
        {
            Tweener tween = go.transform.DOScale(scale, duration);
            tween.SetDelay(delay);
            if (func != null)
            {
                tween.OnComplete(func.CallOnce);
            }
        }

        public static void ScaleToVectorWithCallback(GameObject go, float duration, Vector3 scale, LuaInterface.LuaFunction func)
        {
            Tweener tween = go.transform.DOScale(scale, duration);
            if (func != null)
            {
                tween.OnComplete(func.CallOnce);
            }
        }

        public static void ScaleToDelayed(GameObject go, float duration, float delay, float scale, LuaInterface.LuaFunction func)
        {
            Tweener tween = go.transform.DOScale(scale, duration);
            tween.SetDelay(delay);
            if (func != null)
            {
                tween.OnComplete(func.CallOnce);
            }
        }

        /// <summary>
        /// Vector scale target with duration, ease and delay taken from MotionArgs; position in
        /// args is not used here.
        /// </summary>
        public static void ScaleToWithVectorArgs(GameObject go, Vector3 scale, MotionArgs args, LuaInterface.LuaFunction func)
        {
            Tweener tween = go.transform.DOScale(scale, args.duration);
            tween.SetEase((Ease)args.ease);
            tween.SetDelay(args.delay);
            if (func != null)
            {
                tween.OnComplete(func.CallOnce);
            }
        }

        /// <summary>
        /// Uniform float variant of ScaleToWithVectorArgs.
        /// </summary>
        public static void ScaleToWithArgs(GameObject go, float scale, MotionArgs args, LuaInterface.LuaFunction func)
        {
            Tweener tween = go.transform.DOScale(scale, args.duration);
            tween.SetEase((Ease)args.ease);
            tween.SetDelay(args.delay);
            if (func != null)
            {
                tween.OnComplete(func.CallOnce);
            }
        }

        /// <summary>
        /// Tweens only the Y scale; X and Z keep their current values.
        /// </summary>
        public static void ScaleYTo(GameObject go, float duration, float scale, LuaInterface.LuaFunction func)
        {
            Tweener tween = go.transform.DOScaleY(scale, duration);
            if (func != null)
            {
                tween.OnComplete(func.CallOnce);
            }
        }

        /// <summary>
        /// Forces scale to zero first so the tween always grows from nothing. With Ease.OutBack the
        /// scale briefly passes 1 before settling at 1.
        /// </summary>
        public static void PopInFromZero(GameObject go, float duration)
        {
            go.transform.localScale = Vector3.zero;
            Tweener tween = go.transform.DOScale(1, duration);
            tween.SetEase(Ease.OutBack);
        }

        /// <summary>
        /// Unlike PopInFromZero it starts from the current scale; OutBack still overshoots the
        /// target before settling.
        /// </summary>
        public static void PopInToScale(GameObject go, float duration, float scale, LuaInterface.LuaFunction func)
        {
            Tweener tween = go.transform.DOScale(scale, duration);
            tween.SetEase(Ease.OutBack);
            if (func != null)
            {
                tween.OnComplete(func.CallOnce);
            }
        }
        #endregion

        #region widgets
        /// <summary>
        /// Tweens through a getter/setter pair on the object's UIWidget, so the object must have
        /// one. The tween's target is the lambdas, not the transform.
        /// </summary>
        public static void TweenWidgetColor(GameObject go, float duration, Color color)
        {
            var widget = go.GetComponent<UIWidget>();
            DOTween.To(() => widget.color, a => widget.color = a, color, duration);
        }

        /// <summary>
        /// Uses UIRect rather than UIWidget, so it works for any NGUI rect that exposes alpha. The
        /// lambdas capture the component found at call time.
        /// </summary>
        public static void FadeWidgetAlpha(GameObject go, float duration, float alpha)
        {
            var widget = go.GetComponent<UIRect>();
            DOTween.To(() => widget.alpha, a => widget.alpha = a, alpha, duration);
        }

        public static void FadeWidgetAlphaWithCallback(GameObject go, float duration, float alpha, LuaInterface.LuaFunction func)
        {
            var widget = go.GetComponent<UIRect>();
            Tweener tween = DOTween.To(() => widget.alpha, a => widget.alpha = a, alpha, duration);
            if (func != null)
            {
                tween.OnComplete(func.CallOnce);
            }
        }

        /// <summary>
        /// Alpha reaches its value after delay plus duration; the callback fires then.
        /// </summary>
        public static void FadeWidgetAlphaDelayed(GameObject go, float duration, float alpha, float delay, LuaInterface.LuaFunction func)
        {
            var widget = go.GetComponent<UIRect>();
            Tweener tween = DOTween.To(() => widget.alpha, a => widget.alpha = a, alpha, duration);
            tween.SetDelay(delay);
            if (func != null)
            {
                tween.OnComplete(func.CallOnce);
            }
        }
        #endregion

        #region rotate
        public static void RotateLocalTo(GameObject go, float duration, Vector3 angle)
        {
            go.transform.DOLocalRotate(angle, duration);
        }

        /// <summary>
        /// Absolute local rotation to the given Euler angles, then calls back.
        /// </summary>
        public static void RotateLocalToWithCallback(GameObject go, float duration, Vector3 angle, LuaInterface.LuaFunction func)
        {
            Tweener tween = go.transform.DOLocalRotate(angle, duration);
            if (func != null)
            {
                tween.OnComplete(func.CallOnce);
            }
        }

        /// <summary>
        /// Builds the vector from the transform's world eulerAngles with z replaced by the
        /// argument. It is passed with RotateMode.LocalAxisAdd, which makes DOTween add it as a
        /// relative rotation around the local axes instead of using it as a final angle.
        /// </summary>
        public static void RotateLocalZTo(GameObject go, float duration, float z, LuaInterface.LuaFunction func)
        {
            var angle = go.transform.eulerAngles;
            angle.z = z;
            Tweener tween = go.transform.DOLocalRotate(angle, duration, RotateMode.LocalAxisAdd);
            if (func != null)
            {
                tween.OnComplete(func.CallOnce);
            }
        }
        #endregion

        #region ui effects
        /// <summary>
        /// Returns at once for a null object. DOKill without completing stops any running transform
        /// tween, such as a hide in progress, so its OnComplete (which would hide the object) never
        /// runs. The object is then made visible and fades to alpha 1 while scaling to 1 with an
        /// OutBack overshoot. The Lua callback is tied to the scale tween.
        /// </summary>
        public static void ShowWithPop(GameObject go, float duration, LuaInterface.LuaFunction func = null)
        {
            if (go == null)
            {
                return;
            }
            go.transform.DOKill();
            GameObjectExtensions.SetVisibleByZ(go, true);
            FadeWidgetAlpha(go, duration, 1f);
            Tweener tween = go.transform.DOScale(1f, duration);
            tween.SetEase(Ease.OutBack);
            if (func != null)
            {
                tween.OnComplete(func.CallOnce);
            }
        }

        /// <summary>
        /// Fades alpha to 0 and shrinks to 0.3 with InBack. OnComplete is always attached, even
        /// without func, because visibility is switched off only after the tween ends; func runs
        /// after that. A later ShowWithPop kills this tween first, so the object is not hidden
        /// after being shown again.
        /// </summary>
        public static void HideWithPop(GameObject go, float duration, LuaInterface.LuaFunction func = null)
        {
            if (go == null)
            {
                return;
            }
            go.transform.DOKill();
            FadeWidgetAlpha(go, duration, 0f);
            Tweener tween = go.transform.DOScale(0.3f, duration);
            tween.SetEase(Ease.InBack);
            tween.OnComplete(() =>
            {
                GameObjectExtensions.SetVisibleByZ(go, false);
                if (func != null)
                {
                    func.CallOnce();
                }
            });
        }

        /// <summary>
        /// Shakes around Z only (strength 30, vibrato 100), then sets the world rotation to zero.
        /// This returns to zero whatever rotation the shake ends on, and also discards any rotation
        /// the object had before.
        /// </summary>
        public static void ShakeRotationReset(GameObject go, float duration)
        {
            Tweener tween = go.transform.DOShakeRotation(duration, new Vector3(0,0,30), 100);
            tween.OnComplete(() =>
            {
                go.transform.eulerAngles = Vector3.zero;
            });
        }

        /// <summary>
        /// Saves the local position before shaking and restores it on completion. With fadeOut
        /// false the shake does not settle at its start point, so this restore is what puts the
        /// object back.
        /// </summary>
        public static void ShakePositionReset(GameObject go, float duration, Vector3 strength)
        {
            var pos = go.transform.localPosition;
            Tweener tween = go.transform.DOShakePosition(duration, strength, 100, snapping: false, fadeOut: false);
            tween.OnComplete(() =>
            {
                go.transform.localPosition = pos;
            });
        }

        /// <summary>
        /// Fixed 5×5 shake in X and Y with fade-out. The saved position is still restored at the
        /// end so the object lands exactly where it began.
        /// </summary>
        public static void ShakePositionSnapBack(GameObject go, float duration)
        {
            var pos = go.transform.localPosition;
            Tweener tween = go.transform.DOShakePosition(duration, new Vector3(5,5,0), 100 , fadeOut: true);
            tween.OnComplete(() =>
            {
                go.transform.localPosition = pos;
            });
        }

        /// <summary>
        /// Four Yoyo loops go up to 1.2, back, up, back, so the object ends at its starting scale.
        /// An odd loop count would leave it at 1.2.
        /// </summary>
        public static void PulseScale(GameObject go, float duration)
        {
            Tweener tween = go.transform.DOScale(1.2f, duration);
            tween.SetEase(Ease.Linear);
            tween.SetLoops(4, LoopType.Yoyo);
        }

        /// <summary>
        /// Kills all tweens whose target is this transform; complete true snaps them to their end
        /// values first. Tweens on widget lambdas, such as the alpha fades, are not targeted by
        /// this.
        /// </summary>
        public static void KillTweens(GameObject go, bool complete)
        {
            go.transform.DOKill(complete);
        }
        #endregion

        #region UIDragon
        /// <summary>
        /// Does nothing without a UnityArmatureComponent. Passes -1 as the play count to the
        /// armature's animation player.
        /// </summary>
        public static void PlayDragonBonesAnimation(GameObject go, string animation)
        {
            var dragon = go.GetComponent<DragonBones.UnityArmatureComponent>();
            if(dragon != null)
            {
                dragon.animation.Play(animation, -1);
            }
        }

        /// <summary>
        /// Sets both flip flags on the armature together, so passing false for one axis clears any
        /// earlier flip on that axis.
        /// </summary>
        public static void SetDragonBonesFlip(GameObject go, bool x, bool y)
        {
            var dragon = go.GetComponent<DragonBones.UnityArmatureComponent>();
            if (dragon != null)
            {
                dragon.armature.flipX = x;
                dragon.armature.flipY = y;
            }
        }
        #endregion

        #region UILbNumAnim
        /// <summary>
        /// Only sets target and duration on an existing UILbNumAnim; the current value is left as
        /// is. A missing component means no effect.
        /// </summary>
        public static void SetNumberAnim(GameObject go, long targetNum, float duration)
        {
            var anim = go.GetComponent<UILbNumAnim>();
            if (anim != null)
            {
                anim.targetNumber = targetNum;
                anim.duration = duration;
            }
        }

        /// <summary>
        /// Also sets the starting number, so the animation runs from nowNum to targetNum.
        /// </summary>
        public static void SetNumberAnimFrom(GameObject go, long nowNum, long targetNum, float duration)
        {
            var anim = go.GetComponent<UILbNumAnim>();
            if (anim != null)
            {
                anim.nowNumber = nowNum;
                anim.targetNumber = targetNum;
                anim.duration = duration;
            }
        }

        /// <summary>
        /// Double overload of SetNumberAnim, writing the same fields.
        /// </summary>
        public static void SetNumberAnimDouble(GameObject go, double targetNum, float duration)
        {
            var anim = go.GetComponent<UILbNumAnim>();
            if (anim != null)
            {
                anim.targetNumber = targetNum;
                anim.duration = duration;
            }
        }

        public static void SetNumberAnimFromDouble(GameObject go, double nowNum, double targetNum, float duration)
        {
            var anim = go.GetComponent<UILbNumAnim>();
            if (anim != null)
            {
                anim.nowNumber = nowNum;
                anim.targetNumber = targetNum;
                anim.duration = duration;
            }
        }

        /// <summary>
        /// Calls the component's Reset if present; does nothing otherwise.
        /// </summary>
        public static void ResetNumberAnim(GameObject go)
        {
            var anim = go.GetComponent<UILbNumAnim>();
            if (anim != null)
            {
                anim.Reset();
            }
        }
        #endregion

        #region UICustomAnimator
        /// <summary>
        /// Plays the named state on a UICustomAnimator if one exists; does nothing otherwise.
        /// </summary>
        public static void PlayCustomAnimator(GameObject go, string animation)
        {
            var anim = go.GetComponent<UICustomAnimator>();
            if (anim != null)
            {
                anim.Play(animation);
            }
        }

        public static void ResetCustomAnimator(GameObject go)
        {
            var anim = go.GetComponent<UICustomAnimator>();
            if (anim != null)
            {
                anim.Reset();
            }
        }
        #endregion

        #region Animator
        /// <summary>
        /// Null-checked Animator.Play by state name.
        /// </summary>
        public static void PlayAnimator(GameObject go, string name)
        {
            var anim = go.GetComponent<Animator>();
            if (anim != null)
            {
                anim.Play(name);
            }
        }
        #endregion

        #region sprite animation
        /// <summary>
        /// Requires a UISpriteAnimation (no null check). OnComplete is cleared so a callback left
        /// from an earlier play is not raised again.
        /// </summary>
        public static void PlaySpriteAnimation(GameObject go)
        {
            var anim = go.GetComponent<UISpriteAnimation>();
            anim.enabled = true;
            anim.OnComplete = null;
            anim.Play();
        }

        /// <summary>
        /// Enables the component before playing, since these helpers may have disabled it.
        /// OnComplete is always overwritten, with the callback or with null, so each play has only
        /// the latest callback.
        /// </summary>
        public static void PlaySpriteAnimationWithCallback(GameObject go, LuaInterface.LuaFunction func)
        {
            var anim = go.GetComponent<UISpriteAnimation>();
            anim.enabled = true;
            if (func != null)
            {
                anim.OnComplete = new EventDelegate.Callback(func.CallOnce);
            }
            else
            {
                anim.OnComplete = null;
            }
            anim.Play();
        }

        /// <summary>
        /// Sets the frame name prefix before playing, so the animation uses the frames whose names
        /// start with it.
        /// </summary>
        public static void PlaySpriteAnimationWithPrefix(GameObject go, string prefix, LuaInterface.LuaFunction func)
        {
            var anim = go.GetComponent<UISpriteAnimation>();
            anim.namePrefix = prefix;
            anim.enabled = true;
            if (func != null)
            {
                anim.OnComplete = new EventDelegate.Callback(func.CallOnce);
            }
            else
            {
                anim.OnComplete = null;
            }
            anim.Play();
        }

        /// <summary>
        /// With isReset true the animation is rewound instead of played; the callback is still
        /// stored for the next play.
        /// </summary>
        public static void PlaySpriteAnimationOrReset(GameObject go, bool isReset, LuaInterface.LuaFunction func)
        {
            var anim = go.GetComponent<UISpriteAnimation>();
            anim.enabled = true;
            if (func != null)
            {
                anim.OnComplete = new EventDelegate.Callback(func.CallOnce);
            }
            else
            {
                anim.OnComplete = null;
            }
            if (isReset)
            {
                anim.ResetToBeginning();
            }
            else
            {
                anim.Play();
            }
        }

        /// <summary>
        /// Both objects need a UISprite and a UISpriteAnimation. The starting frame name is the
        /// source sprite name with its last two characters replaced by "01", e.g. "fire_07" becomes
        /// "fire_01"; the name must be at least two characters. Frame count and rate are copied,
        /// Index is reset to 0, then playback starts with the source prefix.
        /// </summary>
        public static void CopySpriteAnimation(GameObject go, GameObject source, LuaInterface.LuaFunction func)
        {
            var tarSprite = go.GetComponent<UISprite>();
            var sourceSprite = source.GetComponent<UISprite>();
            tarSprite.atlas = sourceSprite.atlas;
            var spriteName = sourceSprite.spriteName.Substring(0, sourceSprite.spriteName.Length - 2)+"01";
            tarSprite.spriteName = spriteName;

            var tarSpriteAnim = go.GetComponent<UISpriteAnimation>();
            var sourceSpriteAnim = source.GetComponent<UISpriteAnimation>();
            tarSpriteAnim.maxFrame = sourceSpriteAnim.maxFrame;
            tarSpriteAnim.framesPerSecond = sourceSpriteAnim.framesPerSecond;
            tarSpriteAnim.Index = 0;
            PlaySpriteAnimationWithPrefix(go, sourceSpriteAnim.namePrefix, func);
        }

        /// <summary>
        /// Rebuilds the sprite list after changing the prefix, so the new frames are used at once
        /// rather than a list built for the old prefix.
        /// </summary>
        public static void PlaySpriteAnimationRebuild(GameObject go, string prefix, LuaInterface.LuaFunction func)
        {
            var anim = go.GetComponent<UISpriteAnimation>();
            anim.namePrefix = prefix;
            anim.RebuildSpriteList();
            anim.enabled = true;
            if (func != null)
            {
                anim.OnComplete = new EventDelegate.Callback(func.CallOnce);
            }
            else
            {
                anim.OnComplete = null;
            }
            anim.Play();
        }

        /// <summary>
        /// Null-checked; only changes the rate, not whether the animation is playing.
        /// </summary>
        public static void SetSpriteAnimationFps(GameObject go, int framesPerSecond)
        {
            var anim = go.GetComponent<UISpriteAnimation>();
            if (anim != null)
            {
                anim.framesPerSecond = framesPerSecond;
            }
        }

        public static void SetSpriteAnimationPrefix(GameObject go, string prefix)
        {
            var anim = go.GetComponent<UISpriteAnimation>();
            if (anim != null)
            {
                anim.namePrefix = prefix;
            }
        }

        /// <summary>
        /// By default rewinds to the first frame before disabling, so the next play starts cleanly;
        /// isReset false freezes it on the current frame.
        /// </summary>
        public static void StopSpriteAnimation(GameObject go, bool isReset = true)
        {
            var anim = go.GetComponent<UISpriteAnimation>();
            if (anim != null)
            {
                if (isReset)
                    anim.ResetToBeginning();
                anim.enabled = false;
            }
        }
        #endregion

        #region line drawer
        /// <summary>
        /// Passes the arguments on to UILineDrawer.Draw, which takes the vertices before the
        /// duration.
        /// </summary>
        public static void DrawLine(GameObject go, float duration, Vector3[] lineVertexs, Color color)
        {
            UILineDrawer.Draw(go, lineVertexs, duration, color);
        }

        /// <summary>
        /// Requires a LineRenderer; sortingOrder controls draw order against other renderers in the
        /// same sorting layer.
        /// </summary>
        public static void SetLineSortOrder(GameObject go, int sortOrder)
        {
            var renderer = go.GetComponent<LineRenderer>();
            renderer.sortingOrder = sortOrder;
        }
        #endregion

        #region particle
        /// <summary>
        /// Requires a ParticleSystem; calls Play only when it is not already playing.
        /// </summary>
        public static void PlayParticlesIfStopped(GameObject go)
        {
            var ps = go.GetComponent<ParticleSystem>();
            if (!ps.isPlaying)
            {
                ps.Play();
            }
        }
        #endregion

        #region ui prop
        /// <summary>
        /// Copies the source sprite onto the target, kills and completes its earlier tweens, puts
        /// it at the world point from at full alpha, and moves it to to over one second. The
        /// animation prefix is the second segment of the sprite name split on '_', e.g.
        /// "prop_egg_big" gives "egg"; a name with no underscore throws. Tomato, egg and bomb spin
        /// two full turns during the flight, pail lands 0.1 units further right, and hammer plays
        /// at 5 fps instead of 8.
        /// </summary>
        public static void ThrowSpriteToTarget(GameObject target, GameObject source, Vector3 from, Vector3 to, LuaInterface.LuaFunction func)
        {
            var tarSprite = target.GetComponent<UISprite>();
            var sourceSprite = source.GetComponent<UISprite>();
            tarSprite.atlas = sourceSprite.atlas;
            tarSprite.spriteName = sourceSprite.spriteName;
            tarSprite.MakePixelPerfect();
            target.transform.DOKill(true);
            target.transform.position = from;
            GameObjectExtensions.SetAlpha(target, 1f);
            var prefix = sourceSprite.spriteName.Split('_')[1];
            var isRotate = prefix.StartsWith("tomato") || prefix.StartsWith("egg") || prefix.StartsWith("bomb");
            if (prefix.StartsWith("pail"))
            {
                to.x = to.x + 0.1f;
            }
            if (isRotate)
            {
                target.transform.DORotate(new Vector3(0, 0, 720), 1, RotateMode.LocalAxisAdd);
            }
            var tarAnim = target.GetComponent<UISpriteAnimation>();
            tarAnim.loop = false;
            tarAnim.Snap = true;
            tarAnim.namePrefix = prefix;
            tarAnim.maxFrame = 0;
            if (prefix.StartsWith("hammer"))
            {
                tarAnim.framesPerSecond = 5;
            }
            else
            {
                tarAnim.framesPerSecond = 8;
            }
            // On arrival, plays the sound "snd_prop_" plus the prefix, then the one-shot sprite
            // animation with the Lua callback. A flower also plays the first ParticleSystem found
            // on the target or its children.
            var tweener = target.transform.DOMove(to, 1);
            tweener.OnComplete(() =>
            {
                SessionKeyGenerator.GetInstance().PlayEffect($"snd_prop_{prefix}");
                PlaySpriteAnimationWithCallback(target, func);
                if (prefix.StartsWith("flower"))
                {
                    var particle = target.GetComponentInChildren<ParticleSystem>();
                    if (particle != null)
                    {
                        particle.Play();
                    }
                }
            });
        }

        /// <summary>
        /// Sets up a looping 10 fps "anim" animation at from and turns the sprite to point at to.
        /// This method has no callback; FlyRocketTo continues from here.
        /// </summary>
        public static void AimRocketAnimation(GameObject target, GameObject source, Vector3 from, Vector3 to)
        {
            var tarSprite = target.GetComponent<UISprite>();
            var sourceSprite = source.GetComponent<UISprite>();
            tarSprite.atlas = sourceSprite.atlas;
            tarSprite.spriteName = "anim01";
            tarSprite.MakePixelPerfect();
            target.transform.position = from;
            GameObjectExtensions.SetAlpha(target, 1f);
            var tarAnim = target.GetComponent<UISpriteAnimation>();
            tarAnim.namePrefix = "anim";
            tarAnim.maxFrame = 0;
            tarAnim.framesPerSecond = 10;
            tarAnim.loop = true;
            tarAnim.enabled = true;
            tarAnim.Play();

            // The angle is measured from vertical: atan(|dx| / |dy|). E.g. from (0,0) to (1,1)
            // gives 45°, and since x increases the Z rotation is -45. To (1,-1) the downward case
            // turns it into 180-45 = 135, so -135. When dy is zero the float division gives
            // infinity and the angle becomes 90°.
            var radian = Mathf.Atan(Mathf.Abs(to.x - from.x) / Mathf.Abs(to.y - from.y));
            var angle = radian * 180 / Mathf.PI;
            if (to.y < from.y)
            {
                angle = 180 - angle;
            }
            if (to.x > from.x)
            {
                target.transform.DORotate(new Vector3(0, 0, -angle),1.2f);
            }
            else
            {
                target.transform.DORotate(new Vector3(0, 0, angle), 1.2f);
            }
        }

        /// <summary>
        /// Flies to a point 0.17 above to while shrinking to 0.6 over 0.6 seconds. On landing the
        /// rotation and scale are reset and the point is lowered by 0.1, so the rocket rests 0.07
        /// above to. The captured pos is changed inside the closure, which is why the two offsets
        /// combine. Then the sound plays and a one-shot "rocket" animation runs with the callback.
        /// </summary>
        public static void FlyRocketTo(GameObject target, Vector3 to, LuaInterface.LuaFunction func)
        {
            var tarAnim = target.GetComponent<UISpriteAnimation>();
            var pos = to;
            pos.y += 0.17f;
            var tarTran = target.transform;
            // Snap is turned off during flight and back on at landing, around the change to the
            // scaled-down size.
            tarAnim.Snap = false;
            tarTran.DOScale(new Vector3(0.6f, 0.6f, 0.6f), 0.6f);
            var tweener = target.transform.DOMove(pos, 0.6f);
            var prefix = "rocket";
            tarAnim.namePrefix = prefix;
            tweener.OnComplete(() =>
            {
                tarAnim.Snap = true;
                tarTran.rotation = Quaternion.identity;
                pos.y -= 0.1f;
                tarTran.position = pos;
                tarTran.localScale = Vector3.one;
                tarAnim.maxFrame = 0;
                tarAnim.Index = 0;
                tarAnim.loop = false;
                SessionKeyGenerator.GetInstance().PlayEffect($"snd_prop_{prefix}");
                PlaySpriteAnimationWithCallback(target, func);
            });
        }

        /// <summary>
        /// Copies only the sprite image and places it, sized pixel-perfect and fully opaque, at the
        /// world point; no tween is started.
        /// </summary>
        public static void CopySpriteToPosition(GameObject target, GameObject source, Vector3 from)
        {
            var tarSprite = target.GetComponent<UISprite>();
            var sourceSprite = source.GetComponent<UISprite>();
            tarSprite.atlas = sourceSprite.atlas;
            tarSprite.spriteName = sourceSprite.spriteName;
            tarSprite.MakePixelPerfect();
            target.transform.position = from;
            GameObjectExtensions.SetAlpha(target, 1f);
        }
        /// <summary>
        /// Starts on frame "knife_00" and spins -2880 degrees (eight clockwise turns) while moving
        /// to to in one second. Both tweens last one second, so the spin ends as the knife arrives.
        /// Then the sound plays and the one-shot knife animation runs with the callback.
        /// </summary>
        public static void ThrowKnife(GameObject target, Vector3 to, LuaInterface.LuaFunction func)
        {
            var tarSprite = target.GetComponent<UISprite>();
            var prefix = "knife";
            tarSprite.spriteName = prefix+"_00";
            target.transform.DORotate(new Vector3(0, 0, -2880), 1f, RotateMode.LocalAxisAdd);
            var tweener = target.transform.DOMove(to, 1);
            var tarAnim = target.GetComponent<UISpriteAnimation>();
            tarAnim.loop = false;
            tarAnim.Snap = true;
            tarAnim.namePrefix = prefix;
            tarAnim.maxFrame = 0;
            tarAnim.framesPerSecond = 8;
            tweener.OnComplete(() =>
            {
                SessionKeyGenerator.GetInstance().PlayEffect($"snd_prop_{prefix}");
                PlaySpriteAnimationWithCallback(target, func);
            });
        }

        /// <summary>
        /// Does nothing while any tween targets the transform, so repeated calls don't stack
        /// offsets. Otherwise: up 15 local units in 0.2s, a 0.8s Z shake, rotation zeroed, then
        /// down 15 in 0.2s. That is about 1.2 seconds, back at the starting local position.
        /// </summary>
        public static void BounceUp(GameObject go)
        {
            var isAni = DOTween.IsTweening(go.transform);
            if (isAni)
            {
                return;
            }
            var pos = GameObjectExtensions.GetLocalPosition(go);
            pos.y = pos.y + 15;
            var tweener = go.transform.DOLocalMove(pos, 0.2f);
            tweener.OnComplete(() =>
            {
                var tweenRotate = go.transform.DOShakeRotation(0.8f, new Vector3(0, 0, 30), 100);
                tweenRotate.OnComplete(() =>
                {
                    go.transform.eulerAngles = Vector3.zero;
                    // pos still holds the raised value captured by the closure, so subtracting 15
                    // gives the original position.
                    pos.y = pos.y - 15;
                    go.transform.DOLocalMove(pos, 0.2f);
                });
            });
        }

        /// <summary>
        /// Same sequence as BounceUp, with the Lua callback after the final move down. If the
        /// object is already tweening the call returns early and func is never called.
        /// </summary>
        public static void BounceUpWithCallback(GameObject go, LuaInterface.LuaFunction func)
        {
            var isAni = DOTween.IsTweening(go.transform);
            if (isAni)
            {
                return;
            }
            var pos = GameObjectExtensions.GetLocalPosition(go);
            pos.y = pos.y + 15;
            var tweener = go.transform.DOLocalMove(pos, 0.2f);
            tweener.OnComplete(() =>
            {
                var tweenRotate = go.transform.DOShakeRotation(0.8f, new Vector3(0, 0, 30), 100);
                tweenRotate.OnComplete(() =>
                {
                    go.transform.eulerAngles = Vector3.zero;
                    pos.y = pos.y - 15;
                    var tweenUp = go.transform.DOLocalMove(pos, 0.2f);
                    tweenUp.OnComplete(() =>
                    {
                        if (func != null)
                        {
                            func.CallOnce();
                        }
                    });
                });
            });
        }

        /// <summary>
        /// Evaluates a Bézier curve with de Casteljau's method. Each level blends neighbouring
        /// points by t and recurses on one fewer point until one remains. E.g. (0,0),(2,2),(4,0) at
        /// t 0.5 gives (1,1),(3,1), then (2,1). An empty array throws on p[0]; t outside 0..1
        /// extrapolates.
        /// </summary>
        public static Vector3 EvaluateBezier(Vector3[] p, float t)
        {
            int n = p.Length;
            if (n < 2)
            {
                return p[0];
            }

            Vector3[] model = new Vector3[n-1];
            for (int i = 0; i < n - 1; i++)
            {
                    model[i] = (1 - t) * p[i] + t * p[i + 1];
            }
            return EvaluateBezier(model, t);
        }

        /// <summary>
        /// Builds an arc from from to to. OrthoNormalize normalises moveDir and makes curveDir a
        /// unit vector perpendicular to it, starting from world up. The control point sits 360
        /// units off the midpoint along curveDir, and the quadratic curve is sampled at t 0, 0.25,
        /// 0.5, 0.75 and 1 into five path points. E.g. (0,0,0) to (400,0,0) gives middle
        /// (200,360,0) and apex (200,180,0).
        /// </summary>
        public static void ArcMoveLocal(GameObject go, Vector3 from, Vector3 to, float duration, LuaInterface.LuaFunction func)
        {
            int pathNum = 4;
            int curve = 360;
            var moveDir = to - from;
            var curveDir = new Vector3(0f, 1f, 0f);
            Vector3.OrthoNormalize(ref moveDir, ref curveDir);
            var middle = (to + from)*0.5f + curveDir*curve;
            var path1 = new Vector3[]{ from,middle,to};
            var path2 = new Vector3[pathNum + 1];
            for (var i = 0; i <= pathNum; ++i)
            {
                path2[i] = EvaluateBezier(path1, (float)i / pathNum);
            }

            // Snaps to the first sampled point before the path tween starts, so motion begins
            // exactly at from.
            go.transform.localPosition = path2[0];
            Tweener tween = go.transform.DOLocalPath(path2, duration, PathType.CatmullRom);
            // Custom ease: slope 2 at both ends and flat at (0.6, 0.6), so the object moves fast
            // at the start, slows around 60% of the path, and speeds up again to the end.
            AnimationCurve animation = new AnimationCurve();
            animation.AddKey(new Keyframe(0f, 0f, 2f, 2f));
            animation.AddKey(new Keyframe(0.6f, 0.6f, 0f, 0f));
            animation.AddKey(new Keyframe(1f, 1f, 2f, 2f));
            tween.SetEase(animation);
            if (func != null)
            {
                tween.OnComplete(func.CallOnce);
            }
        }

        /// <summary>
        /// Same arc as ArcMoveLocal, but the offset comes from curve; a negative value bends the
        /// arc to the other side. Its apex is half the offset from the midpoint.
        /// </summary>
        public static void ArcMoveLocalWithCurve(GameObject go, Vector3 from, Vector3 to, float duration, int curve,  LuaInterface.LuaFunction func = null)
        {
            int pathNum = 4;
            var moveDir = to - from;
            var curveDir = new Vector3(0f, 1f, 0f);
            Vector3.OrthoNormalize(ref moveDir, ref curveDir);
            var middle = (to + from) * 0.5f + curveDir * curve;
            var path1 = new Vector3[] { from, middle, to };
            var path2 = new Vector3[pathNum + 1];
            for (var i = 0; i <= pathNum; ++i)
            {
                path2[i] = EvaluateBezier(path1, (float)i / pathNum);
            }
            go.transform.localPosition = path2[0];
            Tweener tween = go.transform.DOLocalPath(path2, duration, PathType.CatmullRom);
            // Starts with slope 1 and arrives at the last key with slope -1. The eased value goes
            // slightly above 1 near the end (about 1.07) before settling at 1, so the object
            // passes the end point a little and comes back.
            AnimationCurve animation = new AnimationCurve();
            animation.AddKey(new Keyframe(0f, 0f, 0f, 1f));
            animation.AddKey(new Keyframe(1f, 1f, -1f, 0f));
            tween.SetEase(animation);
            if (func != null)
            {
                tween.OnComplete(func.CallOnce);
            }
        }

        /// <summary>
        /// Starts separate local move, rotate and scale tweens with the same duration, so they
        /// finish together. The callback is attached only to the scale tween. The target's values
        /// are read once at call time, so later changes to target are not followed.
        /// </summary>
        public static void MatchTransformTo(GameObject go, GameObject target, float duration, LuaInterface.LuaFunction func = null)
        {
            Transform trans = go.transform;
            Transform trans2 = target.transform;
            trans.DOLocalMove(trans2.localPosition, duration);
            trans.DOLocalRotate(trans2.localEulerAngles, duration);
            Tweener tween = trans.DOScale(trans2.localScale, duration);
            if (func != null)
            {
                tween.OnComplete(func.CallOnce);
            }
        }
        #endregion
    }
}
