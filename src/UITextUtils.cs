/*
 * Looks up a fixed set of loading-screen status messages, keyed by their source text, in one of
 * two tables chosen by the device language code. The code "hi" picks the second table; "en" and
 * every other code pick the first. A string that is not in the chosen table is returned unchanged.
 */
using System.Collections.Generic;
using UnityEngine;
using Extension;
class UITextUtils
{
    private static Dictionary<string, string> strs_en = new Dictionary<string, string>()
    {
        {"正在解压游戏资源...不需要消耗流量", "Extracting the files...Not consuming your network traffic." },
        {"游戏资源加载失败...", "Failed to load the game..." },
        {"游戏资源解压完成", "Extract the files successfully" },
        {"正在下载游戏资源...", "Downloading files..." },
        {"正在检测游戏版本...", "Checking for update..." },
        {"游戏资源下载失败...", "Failed to download the files..." },
        {"正在启动游戏...", "Starting..." },
    };

    private static Dictionary<string, string> strs_hi = new Dictionary<string, string>()
    {
        {"正在解压游戏资源...不需要消耗流量", "Lagi dekompresi file game...Nggak makan data kok" },
        {"游戏资源加载失败...", "Gagal loading file game nih..." },
        {"游戏资源解压完成", "Selesai dekompresi file game" },
        {"正在下载游戏资源...", "Lagi download file game ya..." },
        {"正在检测游戏版本...", "Lagi periksa versi game..." },
        {"游戏资源下载失败...", "Gagal download file game..." },
        {"正在启动游戏...", "Lagi memulai game..." },
    };

    public static string Get(string str)
    {
        Dictionary<string, string> strs;
        switch(DeviceInfo.GetLanguageCode())
        {
            case "en":
                strs = strs_en;
                break;
            case "hi":
                strs = strs_hi;
                break;
            default:
                strs = strs_en;
                break;
        }

        // A null str makes Dictionary.ContainsKey throw an ArgumentNullException.
        if(strs.ContainsKey(str))
        {
            return strs[str];
        }

        return str;
    }
}
