// Stand-in for Unity's UnityEngine (audio): a plain replacement so the game's scripts run outside Unity; nothing is played.
namespace UnityEngine
{
    public enum AudioDataLoadState
    {
        Unloaded,
        Loading,
        Loaded,
        Failed
    }

    public class AudioClip : Object
    {
        internal AudioDataLoadState state = AudioDataLoadState.Loaded;

        // Unloaded once destroyed (AssetBundle.Unload(true)) or unloaded (Resources.UnloadAsset).
        public AudioDataLoadState loadState => life == 2 ? AudioDataLoadState.Unloaded : state;
    }

    // Records only: isPlaying follows Play/PlayOneShot/Stop; one-shot clips are listed in EngineLoop.playedClips.
    public class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1f;

        public bool loop { get; set; }

        public AudioClip clip { get; set; }

        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = clip != null;

        public void Stop() => isPlaying = false;

        public void PlayOneShot(AudioClip clip)
        {
            isPlaying = true;
            EngineLoop.playedClips.Add(clip.name);
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) => EngineLoop.playedClips.Add(clip.name);
    }

    public class AudioListener : Behaviour
    {
    }
}
