/*
 * Plays background music and sound effects from clips loaded through ResMgr. Start must run before
 * playback: it adds an AudioListener and a looping music AudioSource to this GameObject and
 * creates a separate "_SoundObject" GameObject whose AudioSource plays effects. The music and
 * effect switches and the music volume are kept in PlayerPrefs; the switches are read once and
 * cached in ints where -1 means not yet read. Effect clips are cached by name and reloaded when
 * their load state is no longer Loaded.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Framework
{
    /// <summary>
    /// 声音管理器
    /// </summary>
    public class SoundManager : ManagerBase
    {
        /// <summary>
        /// Effect clips by name; the music clip is held only by the music source.
        /// </summary>
        private Dictionary<string, AudioClip> AudioList;

        private AudioSource AM_AudioSource;
        private AudioSource FX_AudioSource;

        /// <summary>
        /// -1 unread, 0 off, 1 on.
        /// </summary>
        private int musicEnable = -1;
        /// <summary>
        /// 是否启用音乐
        /// </summary>
        public bool MusicEnabled
        {
            get
            {
                if (musicEnable == -1)
                {
                    // Defaults to 1, so music is on when the key was never saved.
                    musicEnable = PlayerPrefs.GetInt("snd_music_enable", 1);
                }
                return musicEnable == 1 ? true : false;
            }

            set
            {
                // Switching off does not stop a track already playing; it only makes later
                // PlayMusic calls return early.
                musicEnable = value ? 1 : 0;
                PlayerPrefs.SetInt("snd_music_enable", musicEnable);
            }
        }

        private int effectEnable = -1;
        /// <summary>
        /// 是否启用音效
        /// </summary>
        public bool EffectEnabled
        {
            get
            {
                if (effectEnable == -1)
                {
                    effectEnable = PlayerPrefs.GetInt("snd_effect_enable", 1);
                }
                return effectEnable == 1 ? true : false;
            }

            set
            {
                effectEnable = value ? 1 : 0;
                PlayerPrefs.SetInt("snd_effect_enable", effectEnable);
            }
        }
        /// <summary>
        /// 声音大小（0.0-1.0）
        /// </summary>
        public float MusicVolume
        {
            get
            {
                // Read from PlayerPrefs on every access, 0.5 when unset, and not cached like the
                // switches.
                float fVolumn = PlayerPrefs.GetFloat("snd_music_volume", 0.5f);
                return fVolumn;
            }
            set
            {
                PlayerPrefs.SetFloat("snd_music_volume", value);
                // Applied at once to the music source, so this setter needs Start to have run.
                AM_AudioSource.volume = value;
            }
        }

        // Use this for initialization
        void Start()
        {
            AudioList = new Dictionary<string, AudioClip>();

            gameObject.AddComponent<AudioListener>();
            AM_AudioSource = gameObject.AddComponent<AudioSource>();
            AM_AudioSource.volume = MusicVolume;
            AM_AudioSource.loop = true;
            // The effect source lives on its own root GameObject, not as a child of this one.
            GameObject objGO = new GameObject();
            objGO.name = "_SoundObject";
            FX_AudioSource = objGO.AddComponent<AudioSource>();
        }
        /// <summary>
        /// 播放背景音乐
        /// </summary>
        public void PlayMusic(string name)
        {
            if (!MusicEnabled)
                return;

            AudioClip tClip = AM_AudioSource.clip;
            // Example: playing "a" then "b" unloads a's clip and loads b; playing "b" again skips
            // both steps and just calls Play.
            if (tClip != null && tClip.name != name)
            {
                Resources.UnloadAsset(tClip);
            }
            if (tClip == null || tClip.name != name)
            {
                tClip = ServiceBehaviour.ResMgr.LoadAudioClip(name);
                AM_AudioSource.clip = tClip;
            }
            AM_AudioSource.Play();
        }

        /// <summary>
        /// 停止背景音乐
        /// </summary>
        public void StopMusic()
        {
            if (AM_AudioSource.isPlaying)
            {
                AM_AudioSource.Stop();
            }
        }

        /// <summary>
        /// 播放单个音效
        /// </summary>
        public void PlayEffect(string name)
        {
            if (!EffectEnabled)
                return;

            AudioClip tClip;
            if (!AudioList.TryGetValue(name, out tClip))
            {
                tClip = ServiceBehaviour.ResMgr.LoadAudioClip(name);
                AudioList.Add(name, tClip);
            }

            if (tClip.loadState != AudioDataLoadState.Loaded)
            {
                //进入这里表示音频未处于Loaded状态，很可能是因为长时间切换到后台，Unity底层卸载了资源。
                AudioList.Remove(name);
                tClip = ServiceBehaviour.ResMgr.LoadAudioClip(name);
                AudioList.Add(name, tClip);
            }
            // PlayOneShot lets effects overlap on the single effect source.
            FX_AudioSource.PlayOneShot(tClip);
        }

        /// <summary>
        /// 停止播放指定音效
        /// </summary>
        public void StopEffect(string name)
        {
            AudioClip tClip;
            // Any cached name stops every effect on the shared source, not just that clip; unknown
            // names stop nothing.
            if (AudioList.TryGetValue(name, out tClip))
            {
                FX_AudioSource.Stop();
            }
        }

        /// <summary>
        /// 停止播放所有音效
        /// </summary>
        public void StopEffect()
        {
            FX_AudioSource.Stop();
        }

        /// <summary>
        /// 播放环境特效音效
        /// </summary>
        public void PlayEffectAtPoint(string name)
        {
            if (!EffectEnabled)
                return;

            AudioClip tClip;
            if (!AudioList.TryGetValue(name, out tClip))
            {
                tClip = ServiceBehaviour.ResMgr.LoadAudioClip(name);
                AudioList.Add(name, tClip);
            }

            if (tClip.loadState != AudioDataLoadState.Loaded)
            {
                //进入这里表示音频未处于Loaded状态，很可能是因为长时间切换到后台，Unity底层卸载了资源。
                AudioList.Remove(name);
                tClip = ServiceBehaviour.ResMgr.LoadAudioClip(name);
                AudioList.Add(name, tClip);
            }
            // Plays at the world origin through a temporary source Unity creates, so StopEffect
            // does not reach it.
            AudioSource.PlayClipAtPoint(tClip, Vector3.zero);

        }
    }
}
