/*
 * Loads images from URLs into a UITexture, sharing one static texture cache and one static queue
 * across all instances. SetImage queues the request and starts a web download only if no queued
 * entry already has that URL. When a request finishes, OnComplete removes the finished entries,
 * and RemoveLoader runs LoadTexture on the queue head, which is served only from the cache.
 * refCache maps each instance to the URL it last used, and once the cache holds 100 or more
 * textures, every texture no instance references is destroyed.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using LuaInterface;
using Extension;

[RequireComponent(typeof(UITexture))]
public class UITextureLoader : MonoBehaviour
{
    protected const int MaxCacheCount = 100;

    /** 缓存集合 */
    protected static Dictionary<string, Texture> texCache = new Dictionary<string, Texture>();
    /** 引用集合 */
    protected static Dictionary<int, string> refCache = new Dictionary<int, string>();
    protected struct LoadData
    {
        public string url;
        public UITextureLoader loader;
        public LoadData(string _url, UITextureLoader _loader)
        {
            url = _url;
            loader = _loader;
        }
    }
    protected static List<LoadData> listLoader = new List<LoadData>();

    protected UITexture imageRender;
    protected LuaFunction callback;
    protected string imageUrl;
    protected int instanceId;

    void Awake()
    {
        instanceId = gameObject.GetInstanceID();
        imageRender = GetComponent<UITexture>();
    }

    public Texture GetTexture()
    {
        return imageRender.mainTexture;
    }

    /** 设置url */
    public void SetImage(string url, LuaFunction func = null)
    {
        // 节点为已关闭状态
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        if (callback != null)
        {
            callback.Dispose();
        }
        callback = func;
        imageUrl = url;

        AddLoader(url, this);
    }

    /** 卸载url纹理 */
    public void ClearImage(string url)
    {
        RemoveCache(url, true);
        imageUrl = null;
    }

    /** 清除显示的纹理 */
    public void ClearMainTexture()
    {
        imageRender.mainTexture = null;
    }

    protected void AddLoader(string url, UITextureLoader loader)
    {
        // Checked before adding, so only the first loader for a URL downloads it; later ones wait
        // to be served from the cache when they reach the queue head.
        bool alreadyLoading = listLoader.Exists((LoadData data) => { return data.url == url; });
        // An instance is queued at most once, so a second SetImage with a new URL leaves its old
        // entry in place.
        if (!string.IsNullOrEmpty(url) && !listLoader.Exists((LoadData data) => { return data.loader == loader; }))
        {
            listLoader.Add(new LoadData(url, loader));
        }
        if (!alreadyLoading)
        {
            LoadTexture(url, loader, true);
        }
    }

    protected void RemoveLoader(string url, UITextureLoader loader, bool result)
    {
        if (string.IsNullOrEmpty(url))
        {
            return;
        }
        LoadData data;
        for (int i = 0; i < listLoader.Count; i++)
        {
            data = listLoader[i];
            // Removes entries that match either the URL or this loader. On success it stops after
            // the first match; on failure it drops every matching entry, including other loaders
            // waiting on the same URL.
            if (data.url == url || data.loader == loader)
            {
                listLoader.RemoveAt(i);
                i--;
                if (result)
                {
                    break;
                }
            }
        }

        // The next entry is served from the cache only; if its texture is not cached yet, it stays
        // queued until a later completion reaches it.
        if (listLoader.Count > 0)
        {
            data = listLoader[0];
            LoadTexture(data.url, data.loader, false);
        }
    }

    protected void LoadTexture(string url, UITextureLoader loader, bool isRequest)
    {
        if (string.IsNullOrEmpty(url))
        {
            OnComplete(url, false);
            return;
        }

        // A cache hit also records the URL as that loader's reference, which keeps the texture out
        // of UnloadUnusedCache.
        Texture tex = loader.GetCache(url);
        if (tex != null)
        {
            if (loader != null)
            {
                loader.imageRender.mainTexture = tex;
            }
            loader.OnComplete(url, true);
            return;
        }

        // Entries advanced from the queue pass false and never start a download.
        if (!isRequest)
        {
            return;
        }

        // load from web
        NetworkBridge.HttpGetWithCallback(url, (bool success, byte[] data) =>
        {
            if (success)
            {
                // LoadImage replaces the 0x0 size with the decoded image's real size.
                Texture2D tex2D = new Texture2D(0, 0, TextureFormat.RGB24, false);
                tex2D.wrapMode = TextureWrapMode.Clamp;
                tex2D.LoadImage(data);
                // If this loader has since been asked for a different url, it gets no texture and no
                // callback; the reply is only cached, for the loaders queued on the same url, and the
                // queue moves on.
                if (url != loader.imageUrl)
                {
                    texCache[url] = tex2D;
                    listLoader.RemoveAll((LoadData d) => { return d.loader == loader && d.url == url; });
                    if (listLoader.Count > 0)
                    {
                        LoadTexture(listLoader[0].url, listLoader[0].loader, false);
                    }
                    return;
                }

                // AddCache destroys any texture already stored under this URL before storing the
                // new one.
                AddCache(url, tex2D);
                loader.imageRender.mainTexture = tex2D;
                OnComplete(url, true);

                UnloadUnusedCache();
            }
            else
            {
                OnComplete(url, false);
            }
        });
    }

    protected virtual void OnComplete(string url, bool result)
    {
        RemoveLoader(url, this, result);
        if (callback != null)
        {
            callback.Call(url, result);
        }
    }

    void OnDestroy()
    {
        // Drops this instance's queue entries and its reference, but leaves the texture in the
        // cache.
        listLoader.RemoveAll((LoadData data) => { return data.loader == this; });
        RemoveCache(imageUrl, false);
        imageUrl = null;
        imageRender.mainTexture = null;
        if (callback != null)
        {
            callback.Dispose();
            callback = null;
        }
    }




    /** 添加缓存 */
    protected void AddCache(string url, Texture tex)
    {
        if (string.IsNullOrEmpty(url))
        {
            return;
        }
        // Replacing a URL's texture destroys the previous one.
        if (texCache.ContainsKey(url))
        {
            Destroy(texCache[url]);
        }
        texCache[url] = tex;
        refCache[instanceId] = url;
    }

    /** 获取缓存 */
    protected Texture GetCache(string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            return null;
        }

        Texture tex;
        if (texCache.TryGetValue(url, out tex))
        {
            // The reference is stored per instance, so each loader protects only the URL it
            // touched last.
            refCache[instanceId] = url;
            return tex;
        }

        return null;
    }

    /** 卸载引用 */
    protected void RemoveCache(string url, bool unload = false)
    {
        if (string.IsNullOrEmpty(url))
        {
            return;
        }
        // The reference is removed by instance, whatever URL is passed; the URL only chooses which
        // texture to unload.
        refCache.Remove(instanceId);
        if (unload && texCache.ContainsKey(url))
        {
            Destroy(texCache[url]);
            texCache.Remove(url);
        }
    }

    public static void ClearCache(string url)
    {
        // Destroys and drops the texture whatever the references; refCache entries naming the URL
        // stay.
        if (texCache.ContainsKey(url))
        {
            Destroy(texCache[url]);
            texCache.Remove(url);
        }
    }

    public static void UnloadUnusedCache()
    {
        // Nothing is freed below 100 entries. At or above it, every texture not named in refCache
        // is destroyed, which can leave the cache far under the limit.
        if (texCache.Count < MaxCacheCount)
        {
            return;
        }
        // Keys are collected first, because a Dictionary cannot be changed while it is being
        // enumerated.
        List<string> removeList = new List<string>();
        foreach (string url in texCache.Keys)
        {
            if (!refCache.ContainsValue(url))
            {
                removeList.Add(url);
            }
        }
        for (int i = 0; i < removeList.Count; i++)
        {
            string url = removeList[i];
            Destroy(texCache[url]);
            texCache.Remove(url);
        }
    }
}
