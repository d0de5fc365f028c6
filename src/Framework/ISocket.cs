namespace Framework
{
    /// <summary>
    /// A connection to the game server (TCP or WebSocket). Its events go to the reader given to
    /// the implementation's constructor as SocketEvents codes.
    /// </summary>
    public interface ISocket
    {
        void Connect(string host, int port);

        void Send(byte[] bytes);

        void Close();
    }
}
