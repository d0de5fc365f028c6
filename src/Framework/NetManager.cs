using System;
using UnityEngine;
using System.Collections.Generic;

namespace Framework
{
    /// <summary>
    /// 网络管理器
    /// </summary>
    public class NetManager : ManagerBase
    {
        /// <summary>
        /// Lock guarding mEvents; static like the queue, so every instance shares both.
        /// </summary>
        private static readonly object obj = new object();
        /// <summary>
        /// Pairs of transport state code and wrapped payload, oldest first.
        /// </summary>
        private static Queue<KeyValuePair<int, ByteBuffer>> mEvents = new Queue<KeyValuePair<int, ByteBuffer>>();
        ISocket socket_;
        string host_;
        int port_;

        public NetManager()
        {

        }

        void InitSocket(string host, int port)
        {
            // The transport is reconsidered only when the host changes; reconnecting to the same
            // host with another port keeps the transport and leaves port_ as it was.
            if (host_ != host)
            {
                host_ = host;
                port_ = port;
                // The scheme prefix decides the transport type; an existing transport of the right
                // type is reused.
                if (host_.StartsWith("ws://") || host_.StartsWith("wss://"))
                {
                    //WebSocket 客户端
                    if (!(socket_ is WebSocketTransport))
                    {
                        socket_ = new WebSocketTransport(OnSocketEvent);
                    }
                }
                else
                {
                    //TCP 客户端
                    if (!(socket_ is TcpSocket))
                    {
                        socket_ = new TcpSocket(OnSocketEvent);
                    }
                }
            }
        }

        void OnSocketEvent(int state, byte[] bytes)
        {
            lock (obj)
            {
                // Each raw payload is wrapped in a ByteBuffer before queuing.
                ByteBuffer buffer = new ByteBuffer(bytes);
                mEvents.Enqueue(new KeyValuePair<int, ByteBuffer>(state, buffer));
            }
        }

        void Update()
        {
            if (mEvents.Count > 0)
            {
                // The lock is taken per item, not for the whole loop, so the transport can keep
                // enqueuing while Lua handles an event.
                while (mEvents.Count > 0)
                {
                    KeyValuePair<int, ByteBuffer> _event;
                    lock (obj)
                    {
                        _event = mEvents.Dequeue();
                    }
                    ServiceBehaviour.Lua.CallFunction("Network.OnSocket", _event.Key, _event.Value);
                }
            }
        }

        /// <summary>
        /// 当value等于true时，窗口没有处于激活状态 (切换到后台/home键退出游戏)
        /// </summary>
        /// <param name="pause"></param>
        void OnApplicationPause(bool pause)
        {
            // Events queued while in the background are dropped on resume rather than delivered.
            if (!pause) //切换到前台
            {
                lock (obj)
                {
                    mEvents.Clear();
                }
            }
        }

        /// <summary>
        /// 销毁时关闭连接
        /// </summary>
        void OnDestroy()
        {
            CloseSocket();
            socket_ = null;
        }

        /// <summary>
        /// 连接到服务器
        /// </summary>
        public void Connect(string host, int port)
        {
            InitSocket(host, port);
            // The host string is passed on as given, scheme prefix included.
            socket_.Connect(host, port);
        }


        /// <summary>
        /// 发送消息
        /// </summary>
        public void Send(ByteBuffer buffer)
        {
            if (socket_ != null)
            {
                socket_.Send(buffer.ToArray());
                // The buffer is closed once sent; with no socket it is neither sent nor closed.
                buffer.Close();
            }
        }

        /// <summary>
        /// 关闭连接
        /// </summary>
        public void CloseSocket()
        {
            if (socket_ != null)
            {
                // socket_ is kept, so a later Connect to the same host reuses this transport.
                socket_.Close();
            }
        }
    }
}
