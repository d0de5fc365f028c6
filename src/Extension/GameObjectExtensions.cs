/*
 * Static helpers let script code, including Lua functions passed in as LuaInterface.LuaFunction,
 * act on a Unity GameObject with one call each. They cover transform reads and writes, hierarchy
 * lookups, component toggles, and NGUI widget, sprite, label, input, progress, grid, wrap-content,
 * scroll view and panel settings. Each helper fetches the component it needs with GetComponent on
 * every call, so no state is kept between calls. Integer parameters are cast straight to NGUI or
 * Unity enums, so callers pass the enum's numeric value. Listener helpers either add to a handler
 * list or replace a single callback, and the Remove helpers dispose the LuaFunction they receive,
 * so that function must not be used afterwards.
 */
using System.Collections.Generic;

namespace Extension
{
    public static class GameObjectExtensions
    {
        // 修改位置为x
        public static void SetLocalX(UnityEngine.GameObject go, float x)
        {
            // Vector3 is a value type, so the position is copied, edited and written back;
            // assigning to go.transform.localPosition.x directly would not compile.
            UnityEngine.Vector3 a = go.transform.localPosition;
            a.x = x;
            go.transform.localPosition = a;
        }

        // 修改位置为y
        public static void SetLocalY(UnityEngine.GameObject go, float y)
        {
            // Uses the same copy, edit and assign pattern as SetLocalX, changing only y and
            // keeping x and z as they were.
            UnityEngine.Vector3 a = go.transform.localPosition;
            a.y = y;
            go.transform.localPosition = a;
        }

        // 位置坐标
        public static void SetLocalPosition(UnityEngine.GameObject go, UnityEngine.Vector3 pos)
        {
            go.transform.localPosition = pos;
        }

        // 对标
        public static void SetLocalPosition(UnityEngine.GameObject go, UnityEngine.GameObject target)
        {
            // Copies only the target's local position; if the two objects have different parents,
            // their world positions can still differ.
            go.transform.localPosition = target.transform.localPosition;
        }

        // 访问本地坐标
        public static UnityEngine.Vector3 GetLocalPosition(UnityEngine.GameObject go)
        {
            return go.transform.localPosition;
        }

        // 访问世界坐标
        public static UnityEngine.Vector3 GetWorldPosition(UnityEngine.GameObject go)
        {
            // World position includes every ancestor's position, rotation and scale, unlike the
            // parent-relative value from GetLocalPosition.
            return go.transform.position;
        }

        // 设置世界坐标
        public static void SetWorldPosition(UnityEngine.GameObject go, UnityEngine.Vector3 pos)
        {
            go.transform.position = pos;
        }

        // 设置本地旋转
        public static void SetLocalEulerAngles(UnityEngine.GameObject go, UnityEngine.Vector3 eulerAngle)
        {
            // Euler angles are in degrees and Unity stores rotation as a quaternion, so reading
            // them back can give an equivalent but different triple, e.g. setting -90 on x may
            // read back as 270.
            go.transform.localEulerAngles = eulerAngle;
        }

        // 获取本地旋转
        public static UnityEngine.Vector3 GetLocalEulerAngles(UnityEngine.GameObject go)
        {
            return go.transform.localEulerAngles;
        }

        //设置世界的旋转
        public static void SetWorldEulerAngles(UnityEngine.GameObject go, UnityEngine.Vector3 eulerAngle)
        {
            // World rotation: the resulting local rotation depends on the parent's rotation.
            go.transform.eulerAngles = eulerAngle;
        }

        // 缩放
        public static void SetLocalScale(UnityEngine.GameObject go, UnityEngine.Vector3 scale)
        {
            go.transform.localScale = scale;
        }

        // 访问本地缩放
        public static UnityEngine.Vector3 GetLocalScale(UnityEngine.GameObject go)
        {
            return go.transform.localScale;
        }

        // 显示
        public static void SetActiveIfExists(UnityEngine.GameObject go, bool active)
        {
            // Unity's overloaded equality also treats a destroyed GameObject as null, so this
            // returns quietly for both missing and destroyed objects.
            if (go == null)
                return;
            go.SetActive(active);
        }

        // 显示
        public static void SetVisibleByZ(UnityEngine.GameObject go, bool visible)
        {
            // Visibility here is carried only by local z: true sets z to 0 and false sets it to
            // 100000, leaving x, y and the active state untouched.
            UnityEngine.Vector3 pos = go.transform.localPosition;
            pos.z = visible ? 0 : 100000;
            go.transform.localPosition = pos;
        }

        /// <summary>
        /// Reads back the state written by SetVisibleByZ using a threshold of 10000. A z of 0 gives
        /// true and a z of 100000 gives false. A z set anywhere else is judged by the same cut-off,
        /// e.g. 9999 counts as visible and 10000 does not.
        /// </summary>
        public static bool IsVisibleByZ(UnityEngine.GameObject go)
        {
            UnityEngine.Vector3 pos = go.transform.localPosition;
            return pos.z < 10000;
        }

        // 转为世界坐标
        public static UnityEngine.Vector3 TransformPointToWorld(UnityEngine.GameObject go, UnityEngine.Vector3 pos)
        {
            // Maps a point from this object's local space to world space, applying its own and its
            // ancestors' position, rotation and scale; TransformPointToLocal below is the inverse
            // mapping.
            return go.transform.TransformPoint(pos);
        }

        // 转为本地坐标
        public static UnityEngine.Vector3 TransformPointToLocal(UnityEngine.GameObject go, UnityEngine.Vector3 pos)
        {
            return go.transform.InverseTransformPoint(pos);
        }

        // 对齐
        public static void CopyTransformFrom(UnityEngine.GameObject go, UnityEngine.GameObject target)
        {
            // Copies local position, rotation and scale but not the parent, so the two objects
            // match in world space only when they share a parent.
            UnityEngine.Transform goTrans = go.transform;
            UnityEngine.Transform targetTrans = target.transform;
            goTrans.localPosition = targetTrans.localPosition;
            goTrans.localEulerAngles = targetTrans.localEulerAngles;
            goTrans.localScale = targetTrans.localScale;
        }

        // 访问子节点
        public static UnityEngine.GameObject FindChildByName(UnityEngine.GameObject go, string subnode)
        {
            // Transform.Find matches a direct child's name, or a '/'-separated path for deeper
            // descendants; when nothing matches it returns null, and so does this helper.
            UnityEngine.Transform child = go.transform.Find(subnode);
            if (child != null)
            {
                return child.gameObject;
            }
            return null;
        }

        // 访问子节点
        public static UnityEngine.GameObject GetChildByIndex(UnityEngine.GameObject go, int index)
        {
            // index must lie between 0 and GetChildCount(go) - 1.
            UnityEngine.Transform child = go.transform.GetChild(index);
            if (child != null)
            {
                return child.gameObject;
            }
            return null;
        }

        // 访问同级节点
        public static UnityEngine.GameObject FindSiblingByName(UnityEngine.GameObject go, string subnode)
        {
            // Searches the parent's children by name, so a name equal to go's own returns go
            // itself; the object needs a parent for this lookup.
            UnityEngine.Transform child = go.transform.parent.Find(subnode);
            if (child != null)
            {
                return child.gameObject;
            }
            return null;
        }

        // 子节点数量
        public static int GetChildCount(UnityEngine.GameObject go)
        {
            // Counts direct children only, not deeper descendants.
            return go.transform.childCount;
        }

        // 设置脚本组件开关
        public static void SetScriptEnabled(UnityEngine.GameObject go, bool enable)
        {
            // GetComponent<MonoBehaviour> returns a single MonoBehaviour, so when several scripts
            // are attached only that one is toggled; SetNamedScriptEnabled picks a script by its
            // type name instead.
            UnityEngine.MonoBehaviour mono = go.GetComponent<UnityEngine.MonoBehaviour>();
            if (mono != null)
            {
                mono.enabled = enable;
            }
        }

        // 设置脚本组件开关
        public static void SetNamedScriptEnabled(UnityEngine.GameObject go, string scriptName, bool enable)
        {
            // The component is looked up by its type name string; a name that matches nothing, or
            // a component that is not a MonoBehaviour, gives null and leaves everything unchanged.
            UnityEngine.MonoBehaviour mono = go.GetComponent(scriptName) as UnityEngine.MonoBehaviour;
            if (mono != null)
            {
                mono.enabled = enable;
            }
        }

        /// <summary>
        /// Toggles the first BoxCollider found and does nothing when there is none; a disabled
        /// collider keeps its size for when it is enabled again.
        /// </summary>
        public static void SetBoxColliderEnabled(UnityEngine.GameObject go, bool enable)
        {
            UnityEngine.BoxCollider collider = go.GetComponent<UnityEngine.BoxCollider>();
            if (collider != null)
            {
                collider.enabled = enable;
            }
        }

        // 添加碰撞盒
        public static void AddBoxCollider(UnityEngine.GameObject go, UnityEngine.Vector3 size)
        {
            // Each call adds another collider, so calling twice leaves two BoxColliders on the
            // object; RemoveBoxCollider removes one per call.
            UnityEngine.BoxCollider collider = go.AddComponent<UnityEngine.BoxCollider>();
            collider.size = size;
        }

        // 删除碰撞盒
        public static void RemoveBoxCollider(UnityEngine.GameObject go)
        {
            UnityEngine.BoxCollider collider = go.GetComponent<UnityEngine.BoxCollider>();
            if (collider != null)
            {
                // Object.Destroy runs at the end of the current frame, so GetComponent can still
                // return this collider until then.
                UnityEngine.Object.Destroy(collider);
            }
        }

        // 增加子节点
        public static void SetParentAndNotify(UnityEngine.GameObject go, UnityEngine.GameObject parent)
        {
            // Assigning Transform.parent keeps the world position, so local position, rotation and
            // scale are recomputed against the new parent.
            go.transform.parent = parent.transform;
            // After reparenting, an NGUI rect is told through ParentHasChanged so it can pick up
            // its new parent; objects without a UIRect are only reparented.
            UIRect rect = go.GetComponent<UIRect>();
            if (rect != null)
            {
                rect.ParentHasChanged();
            }
        }

        // 重置
        public static void ResetLocalTransform(UnityEngine.GameObject go)
        {
            // Identity local transform: at the parent's origin, no rotation, unit scale.
            go.transform.localPosition = UnityEngine.Vector3.zero;
            go.transform.localEulerAngles = UnityEngine.Vector3.zero;
            go.transform.localScale = UnityEngine.Vector3.one;
        }

        // 复制
        public static UnityEngine.GameObject DuplicateGameObject(UnityEngine.GameObject go)
        {
            // Instantiate clones the whole hierarchy under the same parent; the explicit local
            // transform and layer copies below make the copy sit where the original sits relative
            // to that parent.
            UnityEngine.GameObject copy = UnityEngine.GameObject.Instantiate(go, go.transform.parent);
            copy.transform.localPosition = go.transform.localPosition;
            copy.transform.localRotation = go.transform.localRotation;
            copy.transform.localScale = go.transform.localScale;
            copy.layer = go.layer;
            return copy;
        }

        // 创建子节点
        public static UnityEngine.GameObject CreateChild(UnityEngine.GameObject parent, string name)
        {
            // The object initializer assigns the parent before the local values. Setting the
            // parent keeps world position, so the local reset has to come afterwards for the new
            // child to land at the parent's origin with no rotation and unit scale. The child also
            // takes the parent's layer.
            return new UnityEngine.GameObject(name)
            {
                transform =
                {
                    parent = parent.transform,
                    localPosition = UnityEngine.Vector3.zero,
                    localEulerAngles = UnityEngine.Vector3.zero,
                    localScale = UnityEngine.Vector3.one
                },
                layer = parent.layer
            };
        }

        // 设置层
        public static void SetLayerRecursive(UnityEngine.GameObject go, int layer)
        {
            // Every descendant ends up on the layer. Children that have their own children go
            // through the recursive call, whose last step sets that child's layer; leaf children
            // are set directly. Example: root to A to B sets B in A's loop, A at the end of A's
            // call, and root last.
            for (int i = 0; i < go.transform.childCount; i++)
            {
                UnityEngine.Transform trans = go.transform.GetChild(i);
                if (trans == null)
                    continue;
                if (trans.childCount > 0)
                {
                    SetLayerRecursive(trans.gameObject, layer);
                }
                else
                {
                    trans.gameObject.layer = layer;
                }
            }
            go.layer = layer;
        }

        // 层次
        public static void SetSiblingIndex(UnityEngine.GameObject go, int index)
        {
            // Moves the object within its parent's child list; afterwards GetChildByIndex(parent,
            // index) returns it for an in-range index.
            go.transform.SetSiblingIndex(index);
        }

        // 获取层次
        public static int GetSiblingIndex(UnityEngine.GameObject go, int index)
        {
            // Zero-based position in the parent's child list.
            return go.transform.GetSiblingIndex();
        }

        // 设置画布宽度
        public static void SetWidth(UnityEngine.GameObject go, int width)
        {
            // Expects a UIWidget on the object; NGUI widget sizes are whole pixels.
            UIWidget wid = go.GetComponent<UIWidget>();
            wid.width = width;
        }

        // 设置画布高度
        public static void SetHeight(UnityEngine.GameObject go, int height)
        {
            UIWidget wid = go.GetComponent<UIWidget>();
            wid.height = height;
        }

        // 设置画布大小
        public static void SetSize(UnityEngine.GameObject go, int width, int height)
        {
            // Sets both sides in one call; the same effect as calling SetWidth then SetHeight.
            UIWidget wid = go.GetComponent<UIWidget>();
            wid.width = width;
            wid.height = height;
        }

        // 设置画布等宽
        public static void FitWidgetToSquare(UnityEngine.GameObject go, int SqLength)
        {
            UIWidget wid = go.GetComponent<UIWidget>();
            if (wid == null) return;

            // MakePixelPerfect first resets the widget to its source's native size, so scaling
            // always starts from that base rather than from the previous call's result.
            wid.MakePixelPerfect();
            // Both sides are divided by the same rate, so the longer side becomes SqLength and the
            // aspect ratio is kept. Example: native 200x100 with SqLength 50 gives maxSp 200 and
            // rate 4, so 50x25. The int casts truncate: 100x33 with SqLength 50 gives rate 2, so
            // 50x16 because 16.5 becomes 16.
            float maxSp = wid.width > wid.height ? wid.width : wid.height;
            float rate = maxSp / SqLength;
            wid.width = (int)(wid.width / rate);
            wid.height = (int)(wid.height / rate);
        }

        // 获取画布尺寸
        public static UnityEngine.Vector2 GetLocalSize(UnityEngine.GameObject go)
        {
            UIWidget wid = go.GetComponent<UIWidget>();
            // localSize is the widget's width and height in its own local units.
            return wid.localSize;
        }

        // 设置画布层次
        public static void SetDepth(UnityEngine.GameObject go, int depth)
        {
            UIWidget wid = go.GetComponent<UIWidget>();
            // Widget depth orders drawing among widgets of the same panel; a higher depth draws on
            // top.
            wid.depth = depth;
        }

        // 设置画布层次偏移子UI
        public static void AddDepthRecursive(UnityEngine.GameObject go, int variantDepth)
        {
            // Objects without a UIWidget are skipped, but their children are still visited below.
            UIWidget wid = go.GetComponent<UIWidget>();
            if (wid != null)
            {
                wid.depth += variantDepth;
            }
            // Recurses through every descendant, so a whole subtree shifts by the same amount and
            // keeps its internal order. Example: widgets at depths 2 and 5 with variantDepth 10
            // become 12 and 15; a negative variantDepth moves them down the same way.
            for (int i = 0; i < go.transform.childCount; i++)
            {
                AddDepthRecursive(go.transform.GetChild(i).gameObject, variantDepth);
            }
        }

        // 获取画布层次
        public static int GetDepth(UnityEngine.GameObject go)
        {
            UIWidget wid = go.GetComponent<UIWidget>();
            return wid.depth;
        }

        // 设置透明度
        public static void SetAlpha(UnityEngine.GameObject go, float alpha)
        {
            // The widget is held through its base type UIRect, which carries alpha; nothing
            // happens without a UIWidget.
            UIRect rect = go.GetComponent<UIWidget>();
            if (rect != null)
            {
                rect.alpha = alpha;
            }
        }

        // 设置颜色
        public static void SetColor(UnityEngine.GameObject go, UnityEngine.Color color)
        {
            UIWidget wid = go.GetComponent<UIWidget>();
            if (wid != null)
            {
                // Sets the widget's tint color; nothing happens without a UIWidget.
                wid.color = color;
            }
        }

        // 设置颜色
        public static void SetColorFromHex(UnityEngine.GameObject go, string color)
        {
            UIWidget wid = go.GetComponent<UIWidget>();
            // Makes sure the string starts with '#', as ColorUtility expects: "FF8800" becomes
            // "#FF8800", "#FF8800" stays as it is, and null or empty becomes "#".
            color = (!string.IsNullOrEmpty(color) && color[0] == '#') ? color : '#' + color;
            UnityEngine.Color c;
            // A string that fails to parse, including the bare "#", sets white rather than keeping
            // the previous color.
            wid.color = UnityEngine.ColorUtility.TryParseHtmlString(color, out c) ? c : UnityEngine.Color.white;
        }

        // 设置描边颜色
        public static void SetEffectColor(UnityEngine.GameObject go, UnityEngine.Color color)
        {
            UILabel label = go.GetComponent<UILabel>();
            label.effectColor = color;
        }

        // 设置描边颜色
        public static void SetEffectColorFromString(UnityEngine.GameObject go, string colorString)
        {
            // Parses the string with NumberFormatter.ParseColor, then applies it through
            // SetEffectColor, so the object must carry a UILabel.
            UnityEngine.Color c = NumberFormatter.ParseColor(colorString);
            SetEffectColor(go, c);
        }

        // 设置颜色开关
        public static void SetWidgetEnabled(UnityEngine.GameObject go, bool enable)
        {
            // Disabling only the UIWidget component stops that widget from being drawn while the
            // GameObject and its other components stay active.
            UIWidget wid = go.GetComponent<UIWidget>();
            if (wid != null)
            {
                wid.enabled = enable;
            }
        }

        // 设置精灵
        public static void SetSpriteName(UnityEngine.GameObject go, string spriteName)
        {
            UISprite sprite = go.GetComponent<UISprite>();
            // MakePixelPerfect right after the name change resizes the sprite to the new sprite's
            // native size; SetSpriteNameWithPerfect can keep the current size instead.
            sprite.spriteName = spriteName;
            sprite.MakePixelPerfect();
        }

        // 设置精灵
        public static void SetSpriteNameWithPerfect(UnityEngine.GameObject go, string spriteName, bool isPerfect)
        {
            UISprite sprite = go.GetComponent<UISprite>();
            sprite.spriteName = spriteName;
            // With isPerfect false the sprite keeps its current width and height and the new image
            // is stretched to them.
            if (isPerfect)
            {
                sprite.MakePixelPerfect();
            }
        }

        // 设置精灵
        public static void SetSpriteFromAtlas(UnityEngine.GameObject go, string atlasName, string spriteName, bool isPerfect = false)
        {
            UISprite sprite = go.GetComponent<UISprite>();
            if (sprite == null) return;

            // 改变显示Atlas
            if (sprite.atlas.name != atlasName)
            {
                // The atlas is fetched from the resource manager only when the requested name
                // differs from the current atlas name.
                Framework.ResManager manager = NumberFormatter.GetResManager();
                UnityEngine.Object atlasObj = manager.GetAsset<UnityEngine.Object>(atlasName);
                // The loaded asset may be an atlas object itself or a GameObject carrying a
                // UIAtlas component; both forms are accepted.
                INGUIAtlas atlas = atlasObj as INGUIAtlas;
                if (atlas == null && atlasObj is UnityEngine.GameObject)
                {
                    atlas = (atlasObj as UnityEngine.GameObject).GetComponent<UIAtlas>();
                }
                // When neither form is found the current atlas stays, and the sprite name below is
                // still applied against it.
                if (atlas != null)
                {
                    sprite.atlas = atlas;
                }
            }

            sprite.spriteName = spriteName;
            if (isPerfect)
            {
                sprite.MakePixelPerfect();
            }
        }

        // 设置精灵
        public static bool TrySetSprite(UnityEngine.GameObject go, string spriteName)
        {
            UISprite sprite = go.GetComponent<UISprite>();
            // Probing the atlas first means a name it does not contain leaves the sprite unchanged
            // and returns false, instead of assigning that name.
            UISpriteData data = sprite.atlas.GetSprite(spriteName);
            if (data != null)
            {
                sprite.spriteName = spriteName;
                sprite.MakePixelPerfect();
                return true;
            }
            return false;
        }

        // 设置精灵
        public static bool TrySetSpriteWithPerfect(UnityEngine.GameObject go, string spriteName, bool isPerfect)
        {
            UISprite sprite = go.GetComponent<UISprite>();
            // Same probe as TrySetSprite; only the resize step depends on isPerfect.
            UISpriteData data = sprite.atlas.GetSprite(spriteName);
            if (data != null)
            {
                sprite.spriteName = spriteName;
                if (isPerfect)
                {
                    sprite.MakePixelPerfect();
                }
                return true;
            }
            return false;
        }

        // 设置显示Atlas
        public static void SetAtlasByName(UnityEngine.GameObject go, string atlasName)
        {
            UISprite sprite = go.GetComponent<UISprite>();
            // Returns early when the atlas already has this name; otherwise uses the same two-form
            // lookup as SetSpriteFromAtlas, and an unknown name leaves the atlas unchanged.
            if (sprite.atlas.name == atlasName) return;

            Framework.ResManager manager = NumberFormatter.GetResManager();

            UnityEngine.Object atlasObj = manager.GetAsset<UnityEngine.Object>(atlasName);
            INGUIAtlas atlas = atlasObj as INGUIAtlas;
            if (atlas == null && atlasObj is UnityEngine.GameObject)
            {
                atlas = (atlasObj as UnityEngine.GameObject).GetComponent<UIAtlas>();
            }
            if (atlas != null)
            {
                sprite.atlas = atlas;
            }
        }

        // 翻转
        public static void SetSpriteFlip(UnityEngine.GameObject go, int flip)
        {
            UISprite sprite = go.GetComponent<UISprite>();
            // flip is the numeric value of UIBasicSprite.Flip; the enum cast does not check the
            // range.
            sprite.flip = (UIBasicSprite.Flip)flip;
        }

        // 设置宽高
        public static void SetSpriteSize(UnityEngine.GameObject go, int w, int h)
        {
            UISprite sprite = go.GetComponent<UISprite>();
            // Sets the size directly, with no pixel-perfect step, so the sprite image is stretched
            // to w by h.
            sprite.width = w;
            sprite.height = h;
        }

        public static void SetSpriteColor(UnityEngine.GameObject go, UnityEngine.Color color)
        {
            UISprite sprite = go.GetComponent<UISprite>();
            sprite.color = color;
        }

        // 获取Atlas精灵名称集
        public static string[] GetAtlasSpriteNames(string atlasName)
        {
            // The result starts as an empty array, so every failure path returns an empty array,
            // never null.
            string[] names = new string[0];
            Framework.ResManager manager = NumberFormatter.GetResManager();
            UnityEngine.Object obj = manager.GetAsset<UnityEngine.Object>(atlasName);
            if (obj == null)
                return names;

            INGUIAtlas nguiAtlas = obj as INGUIAtlas;
            if (nguiAtlas == null && obj is UnityEngine.GameObject)
            {
                nguiAtlas = (obj as UnityEngine.GameObject).GetComponent<UIAtlas>();
            }
            if (nguiAtlas != null)
            {
                // Names are copied in the atlas's spriteList order, one entry per sprite.
                names = new string[nguiAtlas.spriteList.Count];
                for (int i = 0; i < nguiAtlas.spriteList.Count; i++)
                {
                    names[i] = nguiAtlas.spriteList[i].name;
                }
            }
            return names;
        }

        // 设置填充值
        public static void SetFillAmount(UnityEngine.GameObject go, float fill)
        {
            UISprite sprite = go.GetComponent<UISprite>();
            if (sprite != null)
            {
                // fillAmount only changes how much of the sprite shows when the sprite's type is
                // Filled; nothing happens without a UISprite.
                sprite.fillAmount = fill;
            }
        }

        // 设置Texture
        public static void LoadTextureFromFile(UnityEngine.GameObject go, string path)
        {
            UITexture texture = go.GetComponent<UITexture>();

            // A missing file leaves the current texture untouched.
            if (System.IO.File.Exists(path))
            {
                byte[] bytes = System.IO.File.ReadAllBytes(path);
                if (bytes != null)
                {
                    // The 10x10 size is only a starting size; ImageConversion.LoadImage replaces
                    // it with the decoded image's own dimensions for PNG or JPG data.
                    UnityEngine.Texture2D tex = new UnityEngine.Texture2D(10, 10);
                    UnityEngine.ImageConversion.LoadImage(tex, bytes);
                    // Each call creates a new Texture2D and assigns it as the main texture.
                    texture.mainTexture = tex;
                }
            }
        }

        // 等宽
        public static void MakeTexturePixelPerfect(UnityEngine.GameObject go)
        {
            UITexture texture = go.GetComponent<UITexture>();
            // Resizes the UITexture to its current texture's native pixel size, e.g. after
            // LoadTextureFromFile.
            texture.MakePixelPerfect();
        }

        // 显示文字
        public static void SetLabelText(UnityEngine.GameObject go, string text)
        {
            UILabel label = go.GetComponent<UILabel>();
            // Expects a UILabel on the object.
            label.text = text;
        }

        // 获取文字
        public static string GetLabelText(UnityEngine.GameObject go)
        {
            UILabel label = go.GetComponent<UILabel>();
            return label.text;
        }

        // 显示文字
        public static void SetWrappedLabelText(UnityEngine.GameObject go, string text)
        {
            UILabel label = go.GetComponent<UILabel>();
            if (label != null)
            {
                // The text is assigned before wrapping and is then replaced by the result below.
                label.text = text;
                string outs = string.Empty;
                // Wrap fits the text into the label's current width and the given height; it
                // returns false when not all of the text fits and puts the part that fits into
                // outs.
                bool isTotal = label.Wrap(text, out outs, label.height);
                // On overflow the last fitting character is dropped and "..." is appended, e.g. if
                // only "Hello wor" fits, the label shows "Hello wo...". When everything fits, or
                // nothing fits at all, the full text is shown.
                if (!isTotal && !string.IsNullOrEmpty(outs))
                {
                    outs = outs.Substring(0, outs.Length - 1);
                    outs += "...";
                }
                else
                {
                    outs = text;
                }

                label.text = outs;
            }
        }

        // 设置毛边颜色
        public static void SetLabelEffectColor(UnityEngine.GameObject go, UnityEngine.Color color)
        {
            UILabel label = go.GetComponent<UILabel>();
            label.effectColor = color;
        }

        // 设置渐变颜色
        public static void SetGradientColors(UnityEngine.GameObject go, UnityEngine.Color top, UnityEngine.Color bottom)
        {
            // Labels take priority: a UILabel gets the gradient, otherwise the object is expected
            // to carry a UISprite.
            UILabel label = go.GetComponent<UILabel>();
            if (label == null)
            {
                UISprite sprite = go.GetComponent<UISprite>();
                sprite.gradientTop = top;
                sprite.gradientBottom = bottom;
            }
            else
            {
                label.gradientTop = top;
                label.gradientBottom = bottom;
            }
        }

        // 设置渐变颜色
        public static void SetGradientColorsFromStrings(UnityEngine.GameObject go, string topString, string bottomString)
        {
            // Both strings go through NumberFormatter.ParseColor before SetGradientColors chooses
            // between label and sprite.
            UnityEngine.Color top = NumberFormatter.ParseColor(topString);
            UnityEngine.Color bottom = NumberFormatter.ParseColor(bottomString);
            SetGradientColors(go, top, bottom);
        }

        // 设置渐变颜色与描边颜色
        public static void SetLabelGradientAndEffect(UnityEngine.GameObject go, UnityEngine.Color top, UnityEngine.Color bottom, UnityEngine.Color effect)
        {
            // Sets the gradient and effect colors on the label in one call; the label's gradient
            // setting itself is not changed here.
            UILabel label = go.GetComponent<UILabel>();
            label.gradientTop = top;
            label.gradientBottom = bottom;
            label.effectColor = effect;
        }

        // 设置颜色与描边
        public static void SetLabelColorAndEffect(UnityEngine.GameObject go, UnityEngine.Color color, UnityEngine.Color effect)
        {
            UILabel label = go.GetComponent<UILabel>();
            label.color = color;
            label.effectColor = effect;
        }

        // 设置文字样式
        public static void SetLabelFontStyle(UnityEngine.GameObject go, int fontType)
        {
            UILabel label = go.GetComponent<UILabel>();
            // fontType is the numeric value of UnityEngine.FontStyle.
            label.fontStyle = (UnityEngine.FontStyle)fontType;
        }

        // 设置文字大小
        public static void SetLabelFontSize(UnityEngine.GameObject go, int size)
        {
            UILabel label = go.GetComponent<UILabel>();
            // Size is in font units as used by NGUI labels.
            label.fontSize = size;
        }

        // 获取文字大小
        public static UnityEngine.Vector2 GetLabelPrintedSize(UnityEngine.GameObject go)
        {
            UILabel label = go.GetComponent<UILabel>();
            // printedSize is the area the current text actually occupies, which can be smaller
            // than the widget's width and height.
            return label.printedSize;
        }

        // 溢出处理
        public static void SetLabelOverflow(UnityEngine.GameObject go, int overflow)
        {
            UILabel label = go.GetComponent<UILabel>();
            // overflow is the numeric value of UILabel.Overflow.
            label.overflowMethod = (UILabel.Overflow)overflow;
        }

        // 文字位置
        public static void SetLabelAlignment(UnityEngine.GameObject go, int alignment)
        {
            UILabel label = go.GetComponent<UILabel>();
            // alignment is the numeric value of NGUIText.Alignment.
            label.alignment = (NGUIText.Alignment)alignment;
        }

        // 设置输入
        public static void SetInputValue(UnityEngine.GameObject go, string text)
        {
            UIInput input = go.GetComponent<UIInput>();
            // Setting value goes through UIInput's own setter, so its label is refreshed with the
            // new text.
            input.value = text;
        }

        // 获取输入
        public static string GetInputValue(UnityEngine.GameObject go)
        {
            UIInput input = go.GetComponent<UIInput>();
            return input.value;
        }

        // 设置缺省文字
        public static void SetInputDefaultText(UnityEngine.GameObject go, string text)
        {
            UIInput input = go.GetComponent<UIInput>();
            // The default text is what the input shows while its value is empty.
            input.defaultText = text;
        }

        // 获取缺省文字
        public static string GetInputDefaultText(UnityEngine.GameObject go)
        {
            UIInput input = go.GetComponent<UIInput>();
            // Returns an empty string when there is no UIInput.
            if (input != null)
            {
                return input.defaultText;
            }
            return string.Empty;
        }

        // 设置输入类型 密码等
        public static void SetInputType(UnityEngine.GameObject go, int inputType)
        {
            UIInput input = go.GetComponent<UIInput>();
            // Only acts when the type differs from the current one; UpdateLabel then redraws the
            // shown text, e.g. masking it for a password type.
            if (input != null && (int)input.inputType != inputType)
            {
                input.inputType = (UIInput.InputType)inputType;
                input.UpdateLabel();
            }
        }

        // 绑定确认按键
        public static void AddInputSubmitListener(UnityEngine.GameObject go, LuaInterface.LuaFunction func)
        {

            UIInput input = go.GetComponent<UIInput>();
            // Wraps the Lua function's parameterless Call as an NGUI callback on the input's
            // submit list.
            EventDelegate.Add(input.onSubmit, new EventDelegate.Callback(func.Call));
        }

        // 解绑确认按键
        public static void RemoveInputSubmitListener(UnityEngine.GameObject go, LuaInterface.LuaFunction func)
        {
            UIInput input = go.GetComponent<UIInput>();
            // The LuaFunction is disposed after removal, so the caller must not use or bind it
            // again afterwards.
            EventDelegate.Remove(input.onSubmit, new EventDelegate.Callback(func.Call));
            func.Dispose();
        }

        // 绑定更改事件
        public static void AddInputChangeListener(UnityEngine.GameObject go, LuaInterface.LuaFunction func)
        {
            UIInput input = go.GetComponent<UIInput>();
            // Same pattern as the submit binding, on the input's change list.
            EventDelegate.Add(input.onChange, new EventDelegate.Callback(func.Call));
        }

        // 解绑更改事件
        public static void RemoveInputChangeListener(UnityEngine.GameObject go, LuaInterface.LuaFunction func)
        {
            UIInput input = go.GetComponent<UIInput>();
            EventDelegate.Remove(input.onChange, new EventDelegate.Callback(func.Call));
            // Disposes the function after removal, as the submit variant does.
            func.Dispose();
        }


        // 设置输入限制长度
        public static void SetInputCharacterLimit(UnityEngine.GameObject go, int characterLimit)
        {
            UIInput input = go.GetComponent<UIInput>();
            // The limit is a count of characters.
            input.characterLimit = characterLimit;
        }

        // 验证方式
        public static void SetInputValidation(UnityEngine.GameObject go, int validation)
        {
            UIInput input = go.GetComponent<UIInput>();
            // validation is the numeric value of UIInput.Validation.
            input.validation = (UIInput.Validation)validation;
        }

        // 悬浮事件
        public static void AddDragOverListener(UnityEngine.GameObject go, LuaInterface.LuaFunction func)
        {
            // UIEventListener.Get adds a listener component when none exists; += keeps earlier
            // handlers, so each call adds another one. The Lua function receives the GameObject.
            UIEventListener.Get(go).onDragOver += func.Call<UnityEngine.GameObject>;
        }

        // 悬浮事件
        public static void AddDragOutListener(UnityEngine.GameObject go, LuaInterface.LuaFunction func)
        {
            // Same additive binding as the drag-over helper.
            UIEventListener.Get(go).onDragOut += func.Call<UnityEngine.GameObject>;
        }

        // 按下与松开处理
        public static void AddPressListener(UnityEngine.GameObject go, LuaInterface.LuaFunction func)
        {
            // Press handlers receive the object plus true on press and false on release; each call
            // adds another handler.
            UIEventListener.Get(go).onPress += func.Call<UnityEngine.GameObject, bool>;
        }

        public static void AddSelectListener(UnityEngine.GameObject go, LuaInterface.LuaFunction func)
        {
            // Select handlers receive the object and whether it became selected.
            UIEventListener.Get(go).onSelect += func.Call<UnityEngine.GameObject, bool>;
        }

        public static void ClearPressListener(UnityEngine.GameObject go)
        {
            // Setting the delegate to null drops every press handler added by AddPressListener,
            // not only the last one.
            UIEventListener.Get(go).onPress = null;
        }


        // 设置进度
        public static void SetProgressValue(UnityEngine.GameObject go, float value)
        {
            UIProgressBar progress = go.GetComponent<UIProgressBar>();
            // Expects a UIProgressBar on the object.
            progress.value = value;
        }

        // 获取进度
        public static float GetProgressValue(UnityEngine.GameObject go)
        {
            UIProgressBar progress = go.GetComponent<UIProgressBar>();
            return progress.value;
        }

        // 绑定滚动值变更事件
        public static void AddProgressChangeListener(UnityEngine.GameObject go, LuaInterface.LuaFunction func)
        {
            UIProgressBar progress = go.GetComponent<UIProgressBar>();
            // Fires the Lua function with no arguments whenever the bar's value changes.
            EventDelegate.Add(progress.onChange, new EventDelegate.Callback(func.Call));
        }

        // 解绑滚动值变更事件
        public static void RemoveProgressChangeListener(UnityEngine.GameObject go, LuaInterface.LuaFunction func)
        {
            UIProgressBar progress = go.GetComponent<UIProgressBar>();
            EventDelegate.Remove(progress.onChange, new EventDelegate.Callback(func.Call));
            // Disposes the function after removal, like the other Remove helpers.
            func.Dispose();
        }

        // 设置滑动条步调
        public static void SetSliderSteps(UnityEngine.GameObject go, int steps)
        {
            UISlider slider = go.GetComponent<UISlider>();
            if (slider != null)
            {
                // numberOfSteps snaps the value to evenly spaced stops, e.g. 5 steps allows 0,
                // 0.25, 0.5, 0.75 and 1.
                slider.numberOfSteps = steps;
            }
        }

        // 排列表格
        public static void RepositionGrid(UnityEngine.GameObject go)
        {
            UIGrid grid = go.GetComponent<UIGrid>();
            if (grid != null)
            {
                // Reposition lays out the children at once using the current cell sizes, so cell
                // sizes should be set before calling it.
                grid.Reposition();
            }
        }

        // 设置表格行宽
        public static void SetGridCellWidth(UnityEngine.GameObject go, float cellWidth)
        {
            UIGrid grid = go.GetComponent<UIGrid>();
            if (grid != null)
            {
                // cellWidth is the horizontal spacing between grid cells; it takes effect on the
                // next Reposition.
                grid.cellWidth = cellWidth;
            }
        }

        // 设置表格列高
        public static void SetGridCellHeight(UnityEngine.GameObject go, float cellHeight)
        {
            UIGrid grid = go.GetComponent<UIGrid>();
            if (grid != null)
            {
                grid.cellHeight = cellHeight;
            }
        }

        // 绑定滚动回调（由lua执行数据更新）
        public static void SetWrapInitializeCallback(UnityEngine.GameObject go, LuaInterface.LuaFunction func)
        {
            UIWrapContent wrap = go.GetComponent<UIWrapContent>();
            if (wrap != null)
            {
                // Assignment replaces any earlier callback. UIWrapContent calls it with the item
                // GameObject and two indices when an item is recycled, so the Lua side fills that
                // item's data.
                wrap.onInitializeItem = func.Call<UnityEngine.GameObject, int, int>;
            }
        }

        // 设置滚动范围
        public static void SetWrapIndexRange(UnityEngine.GameObject go, int minIndex, int maxIndex)
        {
            UIWrapContent wrap = go.GetComponent<UIWrapContent>();
            if (wrap != null)
            {
                // Limits the range of real indices the wrap content cycles items through.
                wrap.minIndex = minIndex;
                wrap.maxIndex = maxIndex;
            }
        }

        public static void SetWrapContentEnabled(UnityEngine.GameObject go, bool isEnable)
        {
            UIWrapContent wrap = go.GetComponent<UIWrapContent>();
            if (wrap != null)
            {
                wrap.enabled = isEnable;
            }
        }

        // 重排列表
        public static void SortWrapContentAndReset(UnityEngine.GameObject go)
        {
            UIWrapContent wrap = go.GetComponent<UIWrapContent>();
            if (wrap != null)
            {
                // Re-sorts the wrapped children by name, then stops and resets the enclosing
                // scroll view, found on this object or an ancestor.
                wrap.SortAlphabetically();

                UIScrollView scrollView = go.GetComponentInParent<UIScrollView>();
                if (scrollView != null)
                {
                    // Zeroing momentum first keeps leftover motion from carrying the content away
                    // from the reset position.
                    scrollView.currentMomentum = UnityEngine.Vector3.zero;
                    scrollView.ResetPosition();
                }
            }
        }

        // 设置滚动视图位置
        public static void SpringMoveTo(UnityEngine.GameObject go, UnityEngine.Vector3 pos)
        {
            // SpringPanel animates the panel toward pos; this overload always uses a strength of
            // 10.
            SpringPanel.Begin(go, pos, 10, null);
        }

        // 设置滚动视图位置
        public static void SpringMoveTo(UnityEngine.GameObject go, UnityEngine.Vector3 pos, float strength)
        {
            // A higher strength reaches pos faster.
            SpringPanel.Begin(go, pos, strength, null);
        }

        // 重排位置
        public static void ResetScrollPosition(UnityEngine.GameObject go)
        {
            UIScrollView scroller = go.GetComponent<UIScrollView>();
            if (scroller != null)
            {
                // Nothing happens when the object has no UIScrollView.
                scroller.ResetPosition();
            }
        }

        // 重排位置
        public static void ResetScrollPositionToTop(UnityEngine.GameObject go)
        {
            UIScrollView scroller = go.GetComponent<UIScrollView>();
            if (scroller != null)
            {
                // Saves the pivot, resets against Top, then restores it, so the content aligns to
                // the top now while later ResetPosition calls keep the original pivot.
                UIWidget.Pivot pivot = scroller.contentPivot;
                scroller.contentPivot = UIWidget.Pivot.Top;
                scroller.ResetPosition();
                scroller.contentPivot = pivot;
            }
        }

        // 重排位置
        public static void ResetScrollPositionToBottom(UnityEngine.GameObject go)
        {
            UIScrollView scroller = go.GetComponent<UIScrollView>();
            if (scroller != null)
            {
                // Same swap and restore as the top variant, using Bottom.
                UIWidget.Pivot pivot = scroller.contentPivot;
                scroller.contentPivot = UIWidget.Pivot.Bottom;
                scroller.ResetPosition();
                scroller.contentPivot = pivot;
            }
        }

        // 重排位置
        public static void ResetScrollPositionToPivot(UnityEngine.GameObject go, int pivotEnum)
        {
            UIScrollView scroller = go.GetComponent<UIScrollView>();
            if (scroller != null)
            {
                UIWidget.Pivot pivot = scroller.contentPivot;
                // pivotEnum is the numeric value of UIWidget.Pivot; the saved pivot is restored
                // afterwards.
                scroller.contentPivot = (UIWidget.Pivot)pivotEnum;
                scroller.ResetPosition();
                scroller.contentPivot = pivot;
            }
        }

        // 获得可拖动
        public static bool CanScrollVertically(UnityEngine.GameObject go)
        {
            UIScrollView scroller = go.GetComponent<UIScrollView>();
            if (scroller != null)
            {
                // shouldMoveVertically reports whether the scroll view allows vertical movement
                // for its content.
                return scroller.shouldMoveVertically;
            }
            return false;
        }

        public static bool IsScrollAtVerticalLimit(UnityEngine.GameObject go)
        {
            UIScrollView scroller = go.GetComponent<UIScrollView>();
            if (scroller != null)
            {
                // Asks the panel how far it would have to move to keep the content bounds' minimum
                // inside its clip; a vertical offset of 1 or less counts as being at the limit. No
                // scroll view gives false.
                UnityEngine.Vector3 offsetValue = scroller.panel.CalculateConstrainOffset(scroller.bounds.min, scroller.bounds.min);
                if (offsetValue.y <= 1f)
                {
                    return true;
                }
            }

            return false;
        }

        // 绑定开始拖拽事件
        public static void SetScrollDragStartedCallback(UnityEngine.GameObject go, LuaInterface.LuaFunction func)
        {
            UIScrollView scroller = go.GetComponent<UIScrollView>();
            if (scroller != null)
            {
                // Assignment replaces any earlier drag-started callback instead of adding one.
                scroller.onDragStarted = new UIScrollView.OnDragNotification(func.Call);
            }
        }

        // 绑定拖拽完成事件
        public static void SetScrollDragFinishedCallback(UnityEngine.GameObject go, LuaInterface.LuaFunction func)
        {
            UIScrollView scroller = go.GetComponent<UIScrollView>();
            if (scroller != null)
            {
                // Replaces any earlier drag-finished callback, including one set by
                // OnScrollFinishedIfOverHeight.
                scroller.onDragFinished = new UIScrollView.OnDragNotification(func.Call);
            }
        }

        // 绑定惯性移动中事件
        public static void SetScrollMomentumCallback(UnityEngine.GameObject go, LuaInterface.LuaFunction func)
        {
            UIScrollView scroller = go.GetComponent<UIScrollView>();
            if (scroller != null)
            {
                // onMomentumMove fires while the content keeps moving by inertia after release.
                scroller.onMomentumMove = new UIScrollView.OnDragNotification(func.Call);
            }
        }

        // 绑定停止移动事件
        public static void SetScrollStoppedCallback(UnityEngine.GameObject go, LuaInterface.LuaFunction func)
        {
            UIScrollView scroller = go.GetComponent<UIScrollView>();
            if (scroller != null)
            {
                // Replaces any earlier stop callback; ClearScrollStoppedCallback removes it.
                scroller.onStoppedMoving = new UIScrollView.OnDragNotification(func.Call);
            }
        }

        public static void ClearScrollStoppedCallback(UnityEngine.GameObject go)
        {
            UIScrollView scroller = go.GetComponent<UIScrollView>();
            if (scroller != null)
            {
                scroller.onStoppedMoving = null;
            }
        }

        // 设置组件开关
        public static void SetScrollEnabled(UnityEngine.GameObject go, bool enable)
        {
            // The scroll view is held through its base type Behaviour; disabling it stops its
            // per-frame handling of drag and momentum.
            UnityEngine.Behaviour scroller = go.GetComponent<UIScrollView>();
            if (scroller != null)
            {
                scroller.enabled = enable;
            }
        }

        public static void RefreshScrollbars(UnityEngine.GameObject go)
        {
            UIScrollView scroller = go.GetComponent<UIScrollView>();
            if (scroller != null)
            {
                // Recomputes the attached scrollbars from the current content bounds.
                scroller.UpdateScrollbars();
            }
        }

        public static void SetDisableDragIfFits(UnityEngine.GameObject go, bool enable)
        {
            UIScrollView scroller = go.GetComponent<UIScrollView>();
            if (scroller != null)
            {
                // When true, the scroll view ignores drags while its content fits inside the
                // panel.
                scroller.disableDragIfFits = enable;
            }
        }

        // 绑定拖拽超过范围事件
        public static void OnScrollFinishedIfOverHeight(UnityEngine.GameObject go, LuaInterface.LuaFunction func, int overHeight = 200)
        {
            UIScrollView scroll = go.GetComponent<UIScrollView>();
            // Both UIScrollView and UIPanel must be on go itself; otherwise nothing is bound.
            UIPanel panel = go.GetComponent<UIPanel>();
            if (scroll != null && panel != null)
            {
                // Replaces any existing onDragFinished. On release it measures how far the content
                // would have to move to fit inside the panel, and calls func only when the
                // vertical part exceeds overHeight. Example: with the default 200, an offset of
                // 250 calls it and 150 does not.
                scroll.onDragFinished = () =>
                {
                    UnityEngine.Vector3 offsetValue = panel.CalculateConstrainOffset(scroll.bounds.min, scroll.bounds.max);
                    if (offsetValue.y > overHeight && func != null)
                    {
                        func.Call();
                    }
                };
            }
        }


        // 设置偏移
        public static void SetPanelClipOffset(UnityEngine.GameObject go, UnityEngine.Vector2 offset)
        {
            UIPanel panel = go.GetComponent<UIPanel>();
            if (panel != null)
            {
                // clipOffset shifts the clipped view without moving the panel's transform.
                panel.clipOffset = offset;
            }
        }

        // 设置剪切范围XYZW
        public static void SetPanelClipRegion(UnityEngine.GameObject go, UnityEngine.Vector4 clip)
        {
            UIPanel panel = go.GetComponent<UIPanel>();
            if (panel != null)
            {
                // The Vector4 holds the clip rectangle's center x, center y, width and height.
                panel.baseClipRegion = clip;
            }
        }

        // 获取可视范围
        public static UnityEngine.Vector2 GetPanelViewSize(UnityEngine.GameObject go)
        {
            UIPanel panel = go.GetComponent<UIPanel>();
            if (panel != null)
            {
                // Returns the zero vector when there is no panel.
                return panel.GetViewSize();
            }
            return UnityEngine.Vector2.zero;
        }

        // 获取资源展示层次
        public static int GetPanelDepth(UnityEngine.GameObject go)
        {
            UIPanel panel = go.GetComponent<UIPanel>();
            if (panel != null)
            {
                return panel.depth;
            }
            // Returns 0 when there is no panel, which is also a valid depth.
            return 0;
        }

        // 设置资源展示层次
        public static void SetPanelDepth(UnityEngine.GameObject go, int depth)
        {
            UIPanel panel = go.GetComponent<UIPanel>();
            if (panel != null)
            {
                // Panel depth orders whole panels; a higher depth draws above a lower one.
                panel.depth = depth;
            }
        }
    }
}
