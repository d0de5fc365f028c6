// Stand-in for BestHTTP's WebSocket client: a plain replacement over .NET's ClientWebSocket so the game's scripts run outside Unity.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP.WebSocket
{
    public delegate void OnWebSocketOpenDelegate(WebSocketConnection ws);
    public delegate void OnWebSocketMessageDelegate(WebSocketConnection ws, string message);
    public delegate void OnWebSocketBinaryDelegate(WebSocketConnection ws, byte[] data);
    public delegate void OnWebSocketClosedDelegate(WebSocketConnection ws, ushort code, string message);
    public delegate void OnWebSocketErrorDelegate(WebSocketConnection ws, Exception ex);
    public delegate void OnWebSocketErrorDescriptionDelegate(WebSocketConnection ws, string reason);

    public class WebSocketOptions
    {
        public TimeSpan PingFrequency;
        /// <summary>
        /// Never read in this stub; in BestHTTP it closes the connection when no message arrives
        /// for that long.
        /// </summary>
        public TimeSpan CloseAfterNoMesssage;
    }

    /// <summary>
    /// Connects and receives on a worker task; every callback is posted to the main thread's next frame.
    /// After Close() only OnClosed is delivered, once the server answers the close.
    /// </summary>
    public class WebSocketConnection
    {
        public OnWebSocketOpenDelegate OnOpen;
        public OnWebSocketMessageDelegate OnMessage;
        public OnWebSocketBinaryDelegate OnBinary;
        public OnWebSocketClosedDelegate OnClosed;
        public OnWebSocketErrorDelegate OnError;
        /// <summary>
        /// Never called in this stub; BestHTTP raises OnErrorDesc with a text description when an
        /// error occurs.
        /// </summary>
        public OnWebSocketErrorDescriptionDelegate OnErrorDesc;
        public WebSocketOptions Options { get; } = new WebSocketOptions();

        private readonly Uri uri;
        private readonly ClientWebSocket socket = new ClientWebSocket();
        // Sends run one after another, as ClientWebSocket allows only one at a time.
        private Task sending = Task.FromResult(0);
        private volatile bool closed;

        public WebSocketConnection(Uri uri)
        {
            this.uri = uri;
        }

        public bool IsOpen
        {
            get { return socket.State == WebSocketState.Open; }
        }

        public void Open()
        {
            if (Options.PingFrequency > TimeSpan.Zero)
            {
                // Here PingFrequency only sets .NET's keep-alive interval, while BestHTTP sends
                // its own ping frames at that rate when its ping thread is on.
                socket.Options.KeepAliveInterval = Options.PingFrequency;
            }
            Task.Run(Receive);
        }

        public void Send(byte[] buffer)
        {
            sending = sending.ContinueWith(t => socket.SendAsync(new ArraySegment<byte>(buffer), WebSocketMessageType.Binary, true, CancellationToken.None)).Unwrap();
        }

        public void Close()
        {
            closed = true;
            if (IsOpen)
            {
                sending = sending.ContinueWith(t => socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None)).Unwrap();
            }
            else
            {
                socket.Abort();
            }
        }

        private async Task Receive()
        {
            try
            {
                await socket.ConnectAsync(uri, CancellationToken.None);
                Post(() => OnOpen?.Invoke(this));
                byte[] chunk = new byte[8192];
                MemoryStream message = new MemoryStream();
                while (true)
                {
                    WebSocketReceiveResult r = await socket.ReceiveAsync(new ArraySegment<byte>(chunk), CancellationToken.None);
                    if (r.MessageType == WebSocketMessageType.Close)
                    {
                        if (!closed)
                        {
                            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                        }
                        EngineLoop.Post(() => OnClosed?.Invoke(this, (ushort)(r.CloseStatus ?? WebSocketCloseStatus.Empty), r.CloseStatusDescription));
                        return;
                    }
                    message.Write(chunk, 0, r.Count);
                    if (r.EndOfMessage)
                    {
                        byte[] data = message.ToArray();
                        message.SetLength(0);
                        if (r.MessageType == WebSocketMessageType.Text)
                        {
                            Post(() => OnMessage?.Invoke(this, Encoding.UTF8.GetString(data)));
                        }
                        else
                        {
                            Post(() => OnBinary?.Invoke(this, data));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Post(() => OnError?.Invoke(this, e));
            }
        }

        private void Post(Action callback)
        {
            EngineLoop.Post(() =>
            {
                if (!closed)
                {
                    callback();
                }
            });
        }
    }
}
