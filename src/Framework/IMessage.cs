namespace Framework
{
    /// <summary>
    /// Receives every message broadcast by the app's Messager.
    /// </summary>
    public interface IMessage
    {
        void OnMessage(IEventData<string> data);
    }
}
