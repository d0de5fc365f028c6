using Framework;

namespace Extension
{
    /// <summary>
    /// Plays TweenHelper's prop sound effects through the SoundManager.
    /// </summary>
    public class SessionKeyGenerator
    {
        private static readonly SessionKeyGenerator instance_ = new SessionKeyGenerator();

        public static SessionKeyGenerator GetInstance()
        {
            return instance_;
        }

        public void PlayEffect(string key)
        {
            AppSystem.Instance.GetManager<SoundManager>().PlayEffect(key);
        }
    }
}
