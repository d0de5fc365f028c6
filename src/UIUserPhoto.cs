/*
 * Adds avatar handling to the URL texture loader: a default pool image, chosen by a 1-based index,
 * is shown first, then the remote URL is requested.
 */
using UnityEngine;
using LuaInterface;


/// <summary>
/// 用户头像：加载区域头像转移
/// </summary>
public class UIUserPhoto : UITextureLoader
{
	private Texture defaultPhoto = null;
	private int defaultIndex = 0;

	// 设置默认头像与远程头像
	public void SetPhoto(string index, string url, LuaFunction func = null)
	{
		if(!int.TryParse(index, out defaultIndex))
		{
			// An index that does not parse falls back to 1, which is pool image 0.
			defaultIndex = 1;
		}
		SetDefault();
		SetImage(url, func);
	}

	// 直接加载路径头像
	public void LoadPhoto(string url, LuaFunction func = null)
	{
		// Destroys any cached texture for the URL first, so it is downloaded again.
		ClearImage(url);
		SetImage(url, func);
	}

	// 过渡头像，将默认图像变更到远程图像
	public void EasingPhoto(UIUserPhoto srcPhoto, string desUrl, LuaFunction func = null)
	{
		// Shows the other photo's current texture while the new URL loads.
		imageRender.mainTexture = srcPhoto.GetTexture();
		SetImage(desUrl, func);
	}

	private void SetDefault()
	{
		defaultPhoto = UITexturePool.GetImage(defaultIndex - 1);
		imageRender.mainTexture = defaultPhoto;
	}
}
