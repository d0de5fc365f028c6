namespace Game.Engine {
    public static class SoundHelper {
        /// <summary>
        /// Plays the effect through the app's SoundManager (which has no volume); silent when no
        /// app is running.
        /// </summary>
        public static void PlaySound(string name, float volume) {
            Framework.AppSystem.Instance?.GetManager<Framework.SoundManager>().PlayEffect(name);
        }
    }
}
