/*
 * Implements ISocket over a TcpClient with asynchronous connect, read and write, and cuts the byte
 * stream into packets. Each packet starts with a 4-byte header: a big-endian 16-bit total length
 * that includes the header, then the bytes 'Y' and 'D'. Received bytes accumulate in byteBuffer
 * from offset zero, with index counting how many are held; whole packets go to the onRead callback
 * with PacketReceived, and leftovers are shifted to the front. Connection changes reach the same
 * callback as Connected, Error and Closed, from the threads that complete the asynchronous calls.
 */
using System.Net.Sockets;
using System.IO;
using System;
using UnityEngine;
using System.Net;
using Logger = Extension.Logger;

namespace Framework
{
    public class TcpSocket : ISocket
    {
        /// <summary>
        /// Capacity of the receive buffer; a packet must fit in it whole to be delivered.
        /// </summary>
        private const int MAX_READ = 8192 * 2;

        private NetworkStream outStream = null;

        private TcpClient connection = null;

        private byte[] byteBuffer = new byte[MAX_READ];

        /// <summary>
        /// Count of bytes held in byteBuffer that are not yet part of a delivered packet; it is
        /// also the offset where the next read writes.
        /// </summary>
        private int index = 0;

        private Action<int, byte[]> onRead;

        public TcpSocket(Action<int, byte[]> reader)
        {
            onRead = reader;

            byteBuffer = new byte[MAX_READ];
            index = 0;
        }

        /// <summary>
        /// The host may be written as address&amp;&amp;ipv6; only the suffix "ipv6" changes the
        /// family, and any other suffix or none gives IPv4.
        /// </summary>
        private void ParseAddress(string host, out string ip, out AddressFamily family)
        {
            string[] list = host.Split(new string[] { "&&" }, StringSplitOptions.None);
            ip = list[0];
            family = AddressFamily.InterNetwork;
            if (list.Length > 1)
            {
                if (list[1] == "ipv6")
                {
                    family = AddressFamily.InterNetworkV6;
                }
            }
        }

        /// <summary>
        /// 连接服务器
        /// </summary>
        public void Connect(string host, int port)
        {
            // Drops any previous connection and buffered bytes first, so Connect can be called
            // again to reconnect.
            Close();

            string ip;
            AddressFamily family;
            ParseAddress(host, out ip, out family);

            connection = new TcpClient(family);
            connection.SendTimeout = 1000;
            connection.ReceiveTimeout = 1000;
            connection.NoDelay = true;
            try
            {
                // Completion is reported through OnConnectCB; only errors thrown while starting
                // the attempt are caught here.
                connection.BeginConnect(ip, port, OnConnectCB, null);
            }
            catch (Exception e)
            {
                Logger.LogDebug(e.Message);
                Close();
            }
        }

        /// <summary>
        /// 写数据
        /// </summary>
        public void Send(byte[] bytes)
        {
            // Bytes sent while not connected are dropped without any event.
            if (connection != null && connection.Connected)
            {
                try
                {
                    outStream.BeginWrite(bytes, 0, bytes.Length, new AsyncCallback(OnWrite), null);
                }
                catch (Exception e)
                {
                    Logger.LogDebug(e.Message);
                    Read(SocketEvents.Error);
                }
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
            if (connection != null)
            {
                connection.Close();
                connection = null;
            }
            index = 0;
        }

        void OnConnectCB(IAsyncResult asr)
        {
            try
            {
                connection.EndConnect(asr);
            }
            catch (Exception e)
            {
                Logger.LogDebug(e.Message);
                Read(SocketEvents.Error);
                return;
            }

            // Connected is reported before the stream is fetched and the first read is started.
            if (connection.Connected)
            {
                index = 0;
                Read(SocketEvents.Connected);

                try
                {
                    outStream = connection.GetStream();
                    outStream.BeginRead(byteBuffer, index, MAX_READ - index, new AsyncCallback(OnRead), null);
                }
                catch (Exception e)
                {
                    Logger.LogDebug(e.Message);
                    Read(SocketEvents.Error);
                }
            }
        }

        void OnRead(IAsyncResult asr)
        {
            int bytesRead = 0;
            try
            {
                if (connection != null)
                {
                    lock (connection.GetStream())
                    {
                        bytesRead = connection.GetStream().EndRead(asr);
                    }
                }

                // Zero bytes read means the peer closed the connection; the same path is taken
                // when connection became null after Close.
                if (bytesRead < 1)
                {
                    Logger.LogDebug("read error:bytesRead < 1");
                    Read(SocketEvents.Closed);
                    return;
                }

                OnReceive(byteBuffer, bytesRead); //分析数据包内容.

                lock (connection.GetStream())
                {
                    // Reads into the space after the bytes OnReceive left behind, so a partial
                    // packet is completed in place.
                    connection.GetStream().BeginRead(byteBuffer, index, (MAX_READ - index), new AsyncCallback(OnRead), null);
                }
            }
            catch (Exception e)
            {
                Logger.LogDebug(e.Message);
                Read(SocketEvents.Error);
            }
        }

        void OnWrite(IAsyncResult r)
        {
            try
            {
                outStream.EndWrite(r);
            }
            catch (Exception ex)
            {
                Logger.LogDebug(ex.Message);
            }
        }

        /// <summary>
        /// length is the number of new bytes just stored after the first index bytes. Example with
        /// index 0: a header giving length 10 and 14 bytes read delivers bytes 0..9 and leaves
        /// index 4. The code then moves bytes 10..13 to the front and calls itself with length 0 to
        /// parse the next header. Had only 6 bytes arrived, index would become 6 and the next read
        /// would append to them.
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
                // The header is always read from offset 0, the start of the oldest buffered
                // packet.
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
            // The length is used only when both marker bytes match; any other header returns 0,
            // and OnReceive then discards everything buffered.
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
