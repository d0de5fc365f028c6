/*
 * Messager keeps a multicast delegate and hands each broadcast to every listener synchronously.
 * The typed Broadcast overloads wrap a key plus up to four values in an EventData object.
 * Receivers get the IEventData<K> and recover the concrete type with GetMessage, which yields null
 * when the type arguments don't match.
 */
using UnityEngine;

namespace Framework
{
    public class Messager<K>
    {
        public delegate void MessageHandler(IEventData<K> data);

        private MessageHandler _handler;

        public Messager()
        {
            
        }

        public void AddListener(MessageHandler handler)
        {
            // Adding the same handler twice makes it run twice per broadcast; RemoveListener
            // removes one occurrence.
            _handler += handler;
        }

        public void RemoveListener(MessageHandler handler)
        {
            _handler -= handler;
        }

        public void Broadcast(IEventData<K> eventData)
        {
            // With no listeners the event is dropped.
            if (_handler != null)
            {
                _handler(eventData);
            }
        }

        public void Broadcast<T>(K eventKey, T data)
        {
            EventData<K, T> eventData = new EventData<K, T>();
            eventData.eventKey = eventKey;
            eventData.eventData = data;
            this.Broadcast(eventData);
        }

        public void Broadcast<T1, T2>(K eventKey, T1 data1, T2 data2)
        {
            EventData<K, T1, T2> eventData = new EventData<K, T1, T2>();
            eventData.eventKey = eventKey;
            eventData.eventData1 = data1;
            eventData.eventData2 = data2;
            this.Broadcast(eventData);
        }

        public void Broadcast<T1, T2, T3>(K eventKey, T1 data1, T2 data2, T3 data3)
        {
            EventData<K, T1, T2, T3> eventData = new EventData<K, T1, T2, T3>();
            eventData.eventKey = eventKey;
            eventData.eventData1 = data1;
            eventData.eventData2 = data2;
            eventData.eventData3 = data3;
            this.Broadcast(eventData);
        }

        /// <summary>
        /// For example, Broadcast("update_message", str, 0f, "", "") builds an EventData&lt;string,
        /// string, float, string, string&gt;.
        /// </summary>
        public void Broadcast<T1, T2, T3, T4>(K eventKey, T1 data1, T2 data2, T3 data3, T4 data4)
        {
            EventData<K, T1, T2, T3, T4> eventData = new EventData<K, T1, T2, T3, T4>();
            eventData.eventKey = eventKey;
            eventData.eventData1 = data1;
            eventData.eventData2 = data2;
            eventData.eventData3 = data3;
            eventData.eventData4 = data4;
            this.Broadcast(eventData);
        }

        public void Broadcast(K eventKey)
        {
            // Sends an EventData<K, object> with a null payload, so receivers must expect that
            // type.
            this.Broadcast<object>(eventKey, null);
        }
    }

    public class EventData<K, T> : IEventData<K>
    {
        public K eventKey { get; set; }
        public T eventData;

        /// <summary>
        /// Returns null unless X is this exact EventData type; an "update_message" event, for
        /// instance, must be read as EventData&lt;string, string, float, string, string&gt;.
        /// </summary>
        public X GetMessage<X>() where X : class, IEventData<K>
        {
            return this as X;
        }
    }

    public class EventData<K, T1, T2> : IEventData<K>
    {
        public K eventKey { get; set; }
        public T1 eventData1;
        public T2 eventData2;

        public X GetMessage<X>() where X : class, IEventData<K>
        {
            return this as X;
        }
    }

    public class EventData<K, T1, T2, T3> : IEventData<K>
    {
        public K eventKey { get; set; }
        public T1 eventData1;
        public T2 eventData2;
        public T3 eventData3;

        public X GetMessage<X>() where X : class, IEventData<K>
        {
            return this as X;
        }
    }

    public class EventData<K, T1, T2, T3, T4> : IEventData<K>
    {
        public K eventKey { get; set; }
        public T1 eventData1;
        public T2 eventData2;
        public T3 eventData3;
        public T4 eventData4;

        public X GetMessage<X>() where X : class, IEventData<K>
        {
            return this as X;
        }
    }
}
