namespace Org.BouncyCastle.Crypto.Engines
{
    /// <summary>
    /// Base of the engines that run on a cipher core given by the subclass.
    /// </summary>
    public class SymmetricEngineBase
    {
        protected readonly BlockCipherCore core;

        protected SymmetricEngineBase(BlockCipherCore core)
        {
            this.core = core;
        }
    }
}
