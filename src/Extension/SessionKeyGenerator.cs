using Framework;

namespace Extension
{
    /// <summary>
    /// Plays TweenHelper's prop sound effects through the SoundManager.
    /// </summary>
    public class SessionKeyGenerator
    {
        private static readonly SessionKeyGenerator instance_ = new SessionKeyGenerator();

        public static SessionKeyGenerator fcBHTSzc()
        {
            return instance_;
        }

        public void YLzjsxUvHa(string key)
        {
            AppSystem.Instance.GetManager<SoundManager>().PlayEffect(key);
        }
    }
}
