/*
 * Gives static access to an indexed list of textures kept on a prefab loaded through the resource
 * manager. The prefab's component is looked up once and reused; any index outside the array
 * returns the first texture.
 */
using UnityEngine;
using Framework;
using Extension;

public class UITexturePool : MonoBehaviour
{
    public Texture[] images;

    private static UITexturePool _imagePool;        //管理预设PRB
    public static UITexturePool imagePool
    {
        get
        {
            if (_imagePool == null)
            {
                ResManager resManager = NumberFormatter.GetResManager();
                GameObject prefab = resManager.GetPrefab("TexturePool");
                _imagePool = prefab.GetComponent<UITexturePool>();
            }
            return _imagePool;
        }
    }

    /** 贴图 */
    public static Texture GetImage(int i)
    {
        if (i < imagePool.images.Length && i > -1)
        {
            return imagePool.images[i];
        }
        // The fallback reads element 0, so the array needs at least one texture.
        return imagePool.images[0];
    }
}
