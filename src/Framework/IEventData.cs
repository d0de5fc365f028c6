namespace Framework
{
    /// <summary>
    /// A broadcast message; GetMessage casts it to its concrete EventData type.
    /// </summary>
    public interface IEventData<K>
    {
        K eventKey { get; set; }

        X GetMessage<X>() where X : class, IEventData<K>;
    }
}
