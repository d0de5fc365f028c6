/*
 * Presets a symmetric engine base with a newly created BlockCipherCore.
 */
namespace Org.BouncyCastle.Crypto.Engines
{
    public class DefaultCipherEngine : SymmetricEngineBase
    {
        /// <summary>
        /// Each instance builds its own core rather than sharing one.
        /// </summary>
        public DefaultCipherEngine()
            : base(new BlockCipherCore())
        {
        }
    }
}
