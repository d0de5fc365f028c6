/*
 * Implements ISocket over a BestHTTP WebSocket, feeding each binary message into the same 'Y' 'D'
 * header framing used by the TCP transport. Binary frames are appended to byteBuffer at index and
 * parsed from offset zero. A packet split across messages is rebuilt, and several packets in one
 * message are delivered one by one. Open, close and error events from the library become
 * Connected, Closed and Error calls on the onRead callback; close and error clear _webSocket so a
 * later Connect can start fresh.
 */
using System.Net.Sockets;
using System.IO;
using System;
using UnityEngine;
using System.Net;
using BestHTTP.WebSocket;
using Logger = Extension.Logger;

namespace Framework
{
    public class WebSocketTransport : ISocket
    {
        private const int MAX_READ = 8192 * 2;

        private WebSocketConnection _webSocket;

        private byte[] byteBuffer = new byte[MAX_READ];

        private int index = 0;

        private Action<int, byte[]> onRead;

        public WebSocketTransport(Action<int, byte[]> reader)
        {
            onRead = reader;

            byteBuffer = new byte[MAX_READ];
            index = 0;
        }

        /// <summary>
        /// Only the part before "&amp;&amp;" is kept, and it must be a full WebSocket URI, since
        /// Connect passes it to Uri.
        /// </summary>
        private void ParseAddress(string host, out string ip)
        {
            string[] list = host.Split(new string[] { "&&" }, StringSplitOptions.None);
            ip = list[0];
        }

        /// <summary>
        /// 连接服务器
        /// </summary>
        public void Connect(string host, int port)
        {
            // An existing connection, whether open or still connecting, makes this a no-op; Close
            // must be called first to reconnect.
            if (_webSocket != null)
            {
                return;
            }

            index = 0;

            string ip;
            ParseAddress(host, out ip);

            Uri address = new Uri(ip);

            _webSocket = new WebSocketConnection(address);
            _webSocket.OnOpen = WebSocketOnOpen;
            _webSocket.OnMessage = WebSocketOnMessage;
            _webSocket.OnBinary = WebSocketOnBinary;
            _webSocket.OnClosed = WebSocketOnClose;
            _webSocket.OnError = WebSocketOnError;
            _webSocket.OnErrorDesc = WebSocketOnErrorDesc;

            // Sets a 10-second ping interval and a 5-second CloseAfterNoMesssage limit for the
            // library's connection checks.
            _webSocket.Options.PingFrequency = TimeSpan.FromSeconds(10);
            _webSocket.Options.CloseAfterNoMesssage = TimeSpan.FromSeconds(5);

            // Start connecting to the server
            _webSocket.Open();
        }

        /// <summary>
        /// 写数据
        /// </summary>
        public void Send(byte[] bytes)
        {
            // Unlike the TCP transport, sending while closed reports Error to the callback.
            if (_webSocket != null && _webSocket.IsOpen)
            {
                _webSocket.Send(bytes);
            }
            else
            {
                Logger.LogDebug("WebSocket Send Error!");
                Read(SocketEvents.Error);
            }
        }

        public void Read(int state, byte[] bytes = null)
        {
            onRead(state, bytes);
        }

        /// <summary>
        /// 关闭链接
        /// </summary>
        public void Close()
        {
            if (_webSocket != null)
            {
                _webSocket.Close();
                _webSocket = null;
            }
        }

        void WebSocketOnOpen(WebSocketConnection ws)
        {
            index = 0;
            Read(SocketEvents.Connected);
        }

        /// <summary>
        /// Text frames are only logged; packets arrive as binary frames.
        /// </summary>
        void WebSocketOnMessage(WebSocketConnection ws, string message)
        {
            Logger.LogDebug(message);
        }

        void WebSocketOnBinary(WebSocketConnection ws, byte[] data)
        {
            // Rejects a message that would overflow the buffer after the bytes already held; the
            // buffered partial data is dropped and Error is reported.
            if (data == null || data.Length > byteBuffer.Length - index)
            {
                Logger.LogError("WebSocket OnBinary data length error:" + (data == null ? -1 : data.Length));
                index = 0;
                Read(SocketEvents.Error);
                return;
            }

            Array.Copy(data, 0, byteBuffer, index, data.Length);
            OnReceive(byteBuffer, data.Length); //分析数据包内容
        }

        // Called when the web socket closed
        void WebSocketOnClose(WebSocketConnection ws, UInt16 code, string message)
        {
            // Clearing _webSocket after reporting lets Connect open a new connection.
            Logger.LogDebug("WebSocket OnClose:" + message);
            Read(SocketEvents.Closed);
            _webSocket = null;
        }

        void WebSocketOnError(WebSocketConnection ws, Exception ex)
        {
            if (ex != null)
            {
                Logger.LogDebug("WebSocket OnError:" + ex.Message);
            }
            
            Read(SocketEvents.Error);
            _webSocket = null;
        }

        void WebSocketOnErrorDesc(WebSocketConnection ws, string reason)
        {
            Logger.LogDebug("WebSocket OnErrorDesc:" + reason);
            Read(SocketEvents.Error);
            _webSocket = null;
        }

        /// <summary>
        /// Uses the same framing as the TCP transport: length counts the new bytes placed after the
        /// index bytes already held. Example: index 2 and a 5-byte message holding the rest of a
        /// 7-byte packet give tmpIndex 7, so bytes 0..6 are delivered and index returns to 0.
        /// </summary>
        void OnReceive(byte[] bytes, int length)
        {
            if (index + length < 4) // 包头未收全，索引递增
            {
                index += length;
                return;
            }
            using (MemoryStream memStream = new MemoryStream(bytes))
            {
                BinaryReader reader = new BinaryReader(memStream);
                int packLen = checkPackLen(reader);

                int tmpIndex = index + length;
                if (packLen > 0)
                {
                    if (tmpIndex >= packLen)
                    {
                        reader.BaseStream.Position = 0;
                        byte[] buffer = reader.ReadBytes(packLen);
                        Read(SocketEvents.PacketReceived, buffer);
                        reader.Close();

                        index = tmpIndex - packLen;
                        if (index > 0) // 处理粘包，
                        {
                            byte[] remain = new byte[index];
                            Array.Copy(bytes, packLen, remain, 0, index);
                            Array.Copy(remain, bytes, index); //Copy to bytes
                            OnReceive(bytes, 0); //continue receive.
                        }
                    }
                    else
                    {
                        //拆包，索引递增
                        index = tmpIndex;
                    }
                }
                else // 包头错误，丢弃已收数据
                {
                    Logger.LogError("package error packLength:" + packLen);
                    index = 0;
                }
            }
        }

        /// <summary>
        /// 检查包长度是否出错.
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        int checkPackLen(BinaryReader reader)
        {
            // Returns the header's 16-bit length only when the two marker bytes are 'Y' and 'D',
            // and 0 otherwise, which makes OnReceive drop all buffered bytes.
            ushort len = (ushort)IPAddress.NetworkToHostOrder(reader.ReadInt16());

            byte packFlag = reader.ReadByte();
            byte packType = reader.ReadByte();
            if (packFlag == 'Y' && packType == 'D')
            {
                return len;
            }
            return 0;
        }
    }
}
