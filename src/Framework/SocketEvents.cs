/*
 * State codes passed as the first argument of the socket read callbacks.
 */
namespace Framework
{
    public class SocketEvents
    {
        public const int Connected = 17;

        public const int Error = 18;

        public const int Closed = 19;

        public const int PacketReceived = 20;
    }

}
