namespace Org.BouncyCastle.Crypto.Engines
{
    /// <summary>
    /// The cipher core an engine runs on.
    /// </summary>
    public class BlockCipherCore
    {
    }
}
