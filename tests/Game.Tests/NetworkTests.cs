/*
 * Drives the game's network, crypto and byte-buffer code end to end against a real loopback
 * listener on a port the system picks. Each network test starts the listener, then the app, then
 * installs a Lua Network.OnSocket that appends every event code and buffer it receives to Lua
 * tables. Tests then assert on the comma-joined event sequence and read received bytes back by
 * index. Over both TCP and WebSocket, the peer sends packets made of a two-byte big-endian length
 * (counting itself and the flag), a two-letter flag and a body, checking that joined and split
 * packets are cut correctly and that a "YX" packet raises no event. The remaining tests check
 * MessageChannel's byte-map encoding, ByteBuffer's layout, AES and RSA round trips and
 * ContentRange validity.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using BestHTTP;
using Framework;
using LuaInterface;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class NetworkTests : AppTest
    {
        /// <summary>
        /// Port 0 lets the system choose a free port, so Port only holds the real number once
        /// StartNetwork has started the listener.
        /// </summary>
        readonly TcpListener server = new TcpListener(IPAddress.Loopback, 0);
        LuaManager lua;
        NetManager net;

        int Port => ((IPEndPoint)server.LocalEndpoint).Port;

        void StartNetwork()
        {
            server.Start();
            StartApp();
            lua = Manager<LuaManager>();
            net = Manager<NetManager>();
            // Events and Buffers grow in the order OnSocket is called, and Got(i) returns the i-th
            // buffer. Index 1 always belongs to the first event, so received packets start at
            // index 2.
            lua.DoString<object>(@"Network = {} Events = {} Buffers = {}
                function Network.OnSocket(ev, buf) Events[#Events + 1] = ev Buffers[#Buffers + 1] = buf end
                function Got(i) return Buffers[i] end");
        }

        string Events()
        {
            // Joins the recorded codes, so a connect followed by two packets reads "17,20,20".
            return lua.DoString<string>("return table.concat(Events, ',')");
        }

        void Wait(string events)
        {
            // Runs engine frames until the sequence matches or 5 seconds pass; the Assert then
            // shows the actual sequence when it timed out.
            EngineLoop.RunUntil(() => Events() == events, 5f);
            Assert.Equal(events, Events());
        }

        byte[] Received(int i)
        {
            // Takes the first value Got(i) returns as a ByteBuffer and reads GetLength() bytes
            // from it, which the tests compare against whole packets, header included.
            var buffer = (ByteBuffer)lua.CallFunctionReturnValues("Got", i)[0];
            return buffer.ReadBytes(buffer.GetLength());
        }

        static byte[] Pack(string flag, params byte[] body)
        {
            // The length field counts the two length bytes and the two flag bytes as well as the
            // body, so Pack("YD", 1, 2) gives {0, 6, 'Y', 'D', 1, 2}.
            int len = body.Length + 4;
            return new byte[] { (byte)(len >> 8), (byte)len, (byte)flag[0], (byte)flag[1] }.Concat(body).ToArray();
        }

        static byte[] ReadExactly(Stream stream, int count)
        {
            var bytes = new byte[count];
            // A stream read may return fewer bytes than asked, so this loops until count bytes
            // arrive; a read of 0 means the peer closed early and fails the test.
            for (int n = 0; n < count; )
            {
                int read = stream.Read(bytes, n, count - n);
                Assert.True(read > 0);
                n += read;
            }
            return bytes;
        }

        static ByteBuffer Message()
        {
            // On the wire this is 01 02 then 00 00 00 07, six bytes; the send tests expect exactly
            // these first, so nothing is put in front of a sent buffer.
            var buffer = new ByteBuffer();
            buffer.WriteUShort(0x0102);
            buffer.WriteInt(7);
            return buffer;
        }

        public override void Dispose()
        {
            base.Dispose();
            server.Stop();
        }

        [Fact]
        public void TcpConnectsSendsAndCutsPacketsByTheirHeader()
        {
            StartNetwork();
            net.Connect("127.0.0.1", Port);
            using (TcpClient peer = server.AcceptTcpClient())
            {
                NetworkStream stream = peer.GetStream();
                stream.ReadTimeout = 5000;
                // 17 is the first event after a successful connect.
                Wait("17");
                net.Send(Message());
                Assert.Equal(new byte[] { 1, 2, 0, 0, 0, 7 }, ReadExactly(stream, 6));

                // a, b and c are 6, 7 and 8 bytes long.
                byte[] a = Pack("YD", 1, 2), b = Pack("YD", 3, 4, 5), c = Pack("YD", 6, 7, 8, 9);
                // Two packets in a single write check that one read holding both is cut into two
                // events.
                byte[] sticky = a.Concat(b).ToArray();
                stream.Write(sticky, 0, sticky.Length);
                Wait("17,20,20");
                // The "YX" packet must be consumed without an event. Then c arrives as 6 bytes and
                // 2 bytes with pauses between, so its header promises 8 bytes before they are all
                // there and the reader has to wait for the rest.
                stream.Write(Pack("YX", 9, 9), 0, 6);
                Thread.Sleep(100);
                stream.Write(c, 0, 6);
                Thread.Sleep(100);
                stream.Write(c, 6, 2);
                Wait("17,20,20,20");
                // Buffers hold whole packets, length and flag included.
                Assert.Equal(a, Received(2));
                Assert.Equal(b, Received(3));
                Assert.Equal(c, Received(4));

                // The peer closing its end adds 19.
                peer.Close();
                Wait("17,20,20,20,19");
            }
        }

        [Fact]
        public void TcpKeepsAHeaderSplitAcrossReads()
        {
            StartNetwork();
            net.Connect("127.0.0.1", Port);
            using (TcpClient peer = server.AcceptTcpClient())
            {
                Wait("17");
                // Only the two length bytes go first, so the reader sees an incomplete header and
                // must keep them until the flag and body follow.
                byte[] a = Pack("YD", 0x48, 0x31);
                peer.GetStream().Write(a, 0, 2);
                Thread.Sleep(100);
                peer.GetStream().Write(a, 2, 4);
                Wait("17,20");
                Assert.Equal(a, Received(2));
            }
        }

        [Fact]
        public void TcpCloseSocketEndsTheConnection()
        {
            StartNetwork();
            net.Connect("127.0.0.1", Port);
            using (TcpClient peer = server.AcceptTcpClient())
            {
                Wait("17");
                // A local close may end up reporting either 18 or 19, so both sequences are
                // accepted; the peer's read returning 0 shows the connection really ended.
                net.CloseSocket();
                peer.GetStream().ReadTimeout = 5000;
                Assert.Equal(0, peer.GetStream().Read(new byte[1], 0, 1));
                EngineLoop.RunUntil(() => Events().Length > 2, 5f);
                Assert.Contains(Events(), new[] { "17,18", "17,19" });
            }
        }

        [Fact]
        public void TcpRefusedPortReportsError()
        {
            StartNetwork();
            int port = Port;
            // Stopping the listener frees the port, so the connect is refused and only 18 appears,
            // with no 17 before it.
            server.Stop();
            net.Connect("127.0.0.1", port);
            Wait("18");
        }

        static NetworkStream AcceptWebSocket(TcpListener server)
        {
            NetworkStream stream = server.AcceptTcpClient().GetStream();
            stream.ReadTimeout = 5000;
            var reader = new StreamReader(stream, Encoding.ASCII);
            string key = null;
            // Reads request header lines up to the blank line that ends them; Substring(18) skips
            // exactly the 18 characters of "Sec-WebSocket-Key:".
            for (string line; (line = reader.ReadLine()) != ""; )
            {
                if (line.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase))
                {
                    key = line.Substring(18).Trim();
                }
            }
            // The accept value the WebSocket handshake requires: base64 of SHA-1 over the client
            // key joined with the fixed GUID.
            string accept = Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
            stream.Write(reply, 0, reply.Length);
            return stream;
        }

        static void WriteFrame(Stream stream, int opcode, params byte[] payload)
        {
            // Server frames set FIN with the opcode, carry no mask and use a one-byte length, so
            // payloads here must stay under 126 bytes.
            byte[] frame = new byte[] { (byte)(0x80 | opcode), (byte)payload.Length }.Concat(payload).ToArray();
            stream.Write(frame, 0, frame.Length);
        }

        static byte[] ReadFrame(Stream stream, out int opcode)
        {
            // Client frames are masked: two header bytes, four mask bytes, then a payload whose
            // byte i is XORed with mask[i % 4]. Only lengths under 126 are handled.
            byte[] head = ReadExactly(stream, 2);
            opcode = head[0] & 0x0F;
            byte[] mask = ReadExactly(stream, 4);
            byte[] payload = ReadExactly(stream, head[1] & 0x7F);
            return payload.Select((x, i) => (byte)(x ^ mask[i % 4])).ToArray();
        }

        [Fact]
        public void WebSocketOpensSendsAndCutsBinaryPacketsByTheirHeader()
        {
            StartNetwork();
            net.Connect("ws://127.0.0.1:" + Port + "/", 0);
            using (NetworkStream stream = AcceptWebSocket(server))
            {
                Wait("17");
                net.Send(Message());
                Assert.Equal(new byte[] { 1, 2, 0, 0, 0, 7 }, ReadFrame(stream, out int opcode));
                // Opcode 2 marks a binary frame.
                Assert.Equal(2, opcode);

                byte[] a = Pack("YD", 1, 2), b = Pack("YD", 3, 4, 5), c = Pack("YD", 6, 7, 8, 9);
                // Frames do not mark packet boundaries: two packets share one frame and c is split
                // over two, so cutting still goes by the packet header, as over TCP.
                WriteFrame(stream, 2, a.Concat(b).ToArray());
                WriteFrame(stream, 2, Pack("YX", 9, 9));
                WriteFrame(stream, 2, c.Take(6).ToArray());
                WriteFrame(stream, 2, c.Skip(6).ToArray());
                Wait("17,20,20,20");
                Assert.Equal(a, Received(2));
                Assert.Equal(b, Received(3));
                Assert.Equal(c, Received(4));

                // A local close sends a close frame (opcode 8). The test answers with a close
                // frame carrying status bytes 0x03 0xE8 (1000), then closes the stream, which
                // raises 19.
                net.CloseSocket();
                ReadFrame(stream, out opcode);
                Assert.Equal(8, opcode);
                WriteFrame(stream, 8, 0x03, 0xE8);
                stream.Close();
                Wait("17,20,20,20,19");
            }
        }

        [Fact]
        public void WebSocketErrorsReachLua()
        {
            StartNetwork();
            net.Connect("ws://127.0.0.1:" + Port + "/", 0);
            // The handshake completes and the stream is dropped at once, giving 17 then 18. A send
            // on the dead socket adds another 18, and a connect after the listener stopped adds a
            // third.
            AcceptWebSocket(server).Close();
            Wait("17,18");
            net.Send(Message());
            Wait("17,18,18");
            server.Stop();
            net.Connect("ws://127.0.0.1:" + Port + "/x", 0);
            Wait("17,18,18,18");
        }

        [Fact]
        public void MessageChannelDecodesWithTheInverseMapAndAVerifyCodeSummingToZero()
        {
            StartApp();
            lua = Manager<LuaManager>();
            lua.DoString<object>(@"Coded = {}
                function Keep(code, buf) Coded[#Coded + 1] = {code, buf} end
                function Take(i) return Coded[i][1], Coded[i][2]:byte(1, -1) end");
            // i * 7 + 3 modulo 256 is a permutation because 7 is odd, so the inverse is well
            // defined; for example map[0] = 3 and inverse[3] = 0.
            byte[] map = Enumerable.Range(0, 256).Select(i => (byte)(i * 7 + 3)).ToArray();
            byte[] inverse = new byte[256];
            for (int i = 0; i < 256; i++)
            {
                inverse[map[i]] = (byte)i;
            }
            MessageChannel.SetMaps(Convert.ToBase64String(map), Convert.ToBase64String(inverse));
            byte[] payload = { 1, 2, 250 };

            // Encoding calls Keep(code, buf). The expected bytes show a four-byte big-endian
            // length (3) put in front of the payload and every byte then passed through map, so 0
            // becomes 3 and 3 becomes 24.
            MessageChannel.EncodePacket(new LuaByteBuffer(payload), lua.DoString<LuaFunction>("return Keep"));
            object[] encoded = lua.CallFunctionReturnValues("Take", 1);
            // Lua's string.byte returns numbers, which arrive in C# as doubles.
            byte[] bytes = encoded.Skip(1).Select(o => (byte)(double)o).ToArray();
            Assert.Equal(new byte[] { 0, 0, 0, 3, 1, 2, 250 }.Select(x => map[x]), bytes);

            // Decoding with the code the encode returned reports 0 and gives back the payload
            // without its length prefix.
            MessageChannel.DecodePacket(new LuaByteBuffer(bytes), (byte)(double)encoded[0], lua.DoString<LuaFunction>("return Keep"));
            object[] decoded = lua.CallFunctionReturnValues("Take", 2);
            Assert.Equal(0.0, decoded[0]);
            Assert.Equal(payload, decoded.Skip(1).Select(o => (byte)(double)o));
        }

        [Fact]
        public void ByteBufferRoundTripsEveryTypeInNetworkOrder()
        {
            var writer = new ByteBuffer();
            writer.WriteByte(0xAB);
            writer.WriteUShort(0x1234);
            writer.WriteInt(-2);
            writer.WriteLong(0x0102030405060708);
            writer.WriteFloat(1.5f);
            writer.WriteDouble(-2.25);
            writer.WriteString("héllo");
            writer.WriteBytes(new byte[] { 9, 8 }, true);
            writer.WriteBytes(new byte[] { 7 }, false);
            writer.WriteBuffer(new LuaByteBuffer(new byte[] { 6, 5 }), true);
            byte[] data = writer.ToArray();
            // The first 15 bytes are the byte, the ushort, -2 as FF FF FF FE and the long, all
            // big-endian. A 4-byte float and an 8-byte double follow, so the string starts at
            // offset 27 with length 6, since é takes two bytes in UTF-8.
            Assert.Equal(new byte[] { 0xAB, 0x12, 0x34, 0xFF, 0xFF, 0xFF, 0xFE, 1, 2, 3, 4, 5, 6, 7, 8 }, data.Take(15));
            Assert.Equal(new byte[] { 0, 0, 0, 6 }, data.Skip(27).Take(4));

            var reader = new ByteBuffer(data);
            Assert.Equal(0xAB, reader.ReadByte());
            Assert.Equal(0x1234, reader.ReadUShort());
            Assert.Equal(-2, reader.ReadInt());
            Assert.Equal(0x0102030405060708, reader.ReadLong());
            Assert.Equal(1.5f, reader.ReadFloat());
            Assert.Equal(-2.25, reader.ReadDouble());
            Assert.Equal("héllo", reader.ReadString());
            // Bytes written with true carry a length prefix and read back with ReadBytes(); the
            // one written with false has none, so its count is passed.
            Assert.Equal(new byte[] { 9, 8 }, reader.ReadBytes());
            Assert.Equal(new byte[] { 7 }, reader.ReadBytes(1));
            Assert.Equal(new byte[] { 6, 5 }, reader.ReadBuffer().buffer);
            // Past the end, ReadBuffer returns an empty buffer, with or without a count, instead
            // of throwing.
            Assert.True(reader.IsEnd());
            Assert.Empty(reader.ReadBuffer().buffer);
            Assert.Empty(reader.ReadBuffer(2).buffer);
        }

        [Fact]
        public void AesDecryptGivesBackWhatAesEncryptGaveAndLogsAWrongKey()
        {
            string cipher = CryptoUtility.AesEncrypt("cue ball 母球", "0123456789abcdef", "fedcba9876543210");
            // The text comes back as one 16-byte block.
            Assert.Equal(16, Convert.FromBase64String(cipher).Length);
            Assert.Equal("cue ball 母球", CryptoUtility.AesDecrypt(cipher, "0123456789abcdef", "fedcba9876543210"));
            // A wrong key makes AesDecrypt return null and log the error instead of throwing.
            Assert.Null(CryptoUtility.AesDecrypt(cipher, "0123456789abcdeX", "fedcba9876543210"));
            Assert.True(Logged("Error: AES Decrypt Error"));
        }

        /// <summary>
        /// A small DER encoder: tag, then length in short form below 128 or as 0x81 or 0x82 long
        /// form, then the parts concatenated.
        /// </summary>
        static byte[] Der(byte tag, params byte[][] parts)
        {
            byte[] content = parts.SelectMany(p => p).ToArray();
            int n = content.Length;
            byte[] len = n < 128 ? new[] { (byte)n } : n < 256 ? new byte[] { 0x81, (byte)n } : new byte[] { 0x82, (byte)(n >> 8), (byte)n };
            return new[] { tag }.Concat(len).Concat(content).ToArray();
        }

        const string Key1024 = "<RSAKeyValue><Modulus>sHQID32NazEAAntzOwervJzQcOLmop6QW1EU9tUx50kXh8vl9w6b5MFXLwTVs7NY+EdsMrvw9U8LTn+fIMkqbIbd93FmMbZkPGMjCv3cPOMjQQjwg1TtTGlyxz4ANqZ6YLwn03eh4nYdXN+dGefZwMsh7xg2jCZ4BzVmx+kNBzk=</Modulus><Exponent>AQAB</Exponent><P>+fPj5tLIuS+/kODSpFb6qJbYgwgodBUHLjOcLYspXKdumqcAkFEacyC5fykPZ098W/Twlr4YGw3T73CLPnd6FQ==</P><Q>tLjqDMJH/d8UXIU0L0MOFGnML7rcYBlE5gwcBfpcQg0kXk9AD6V4wFU3/cH4kxBbf8ra+9j5ZtEBl+CIupJVlQ==</Q><DP>9Xqd3Ngu4hEO5s6mkVgLHP/o6+dbM4ZjYvC09dWybZjSe3iAiTvd6iu9gjFlO2VJEVbh4moXapqOBp5VYqgccQ==</DP><DQ>OuKNkH61Smknj0XvzP6CVfBrEZpHOCDDrFmBwAjlirgRg5E7BF4cTD74MXzEa9bGmYsVcz4tdWzgogYNRw1rSQ==</DQ><InverseQ>fzqkitC6Uxk/E9nXU1w2PqpRv7WKbQ5/zBh5bBiMo2Vpz26ZhhZOhl8QMoKqFGgHfVQ5pse7jgki+nff23Je8g==</InverseQ><D>I0rR4edGxc3DJrvyTDg4jT0AI9P+NUBptxn8i3IQzSW9YxfRIxz06UgSXAEnjQ2uGdqPNYaJp0bsCANWnIQfy8b57kaP8X2gY4hJCfA51ZxbB9Hkv4yYp0RjNfrul0HqukD0RV6FkRDP05al7xgEbiaTBm/PegQ578nV5Wt3+UE=</D></RSAKeyValue>";
        const string Key2048 = "<RSAKeyValue><Modulus>yj77NSSUrP0g02EPuK1ZBlfdBcz+bW4xS995prX0zZJx4M1IM6lUqbW5F71EvxPVjsYkvUQOcsY7CRE7pvFMqES3a6TA/MNN9CnsgH4EZ3TpCT/9uSXcZvavTkKTmP0OGy600/tGzsaf+bQyKIaVUAQ2hFTdZUhD9QgNW7Pkuy7Q2TvYe5nJ0Orksirjy/bme56VqjKTFpfGgTSvt7BKZ76GTOuv5xeAAgz4nOAVqVK88KKRHC9gvW0EQRIHdCPsBhDYnq0C0RTuHF+N/POsslpOV/K5cOOuBsnse0R1EO5RKuxd4wD8+gXOuks1EMyq6Sm/6dNv7EfrddEvoIAI8w==</Modulus><Exponent>AQAB</Exponent><P>6or/a4vX/35JYDp+JmTOLyYfdZFX8zdIFhIditZQo+P3hul5icctmgmXrCqE7W9X+vH1E2k0ZbwAB1ObSqz+oajYT/oOuwNVc4/0QHYbVD6uwgdC9venOIBsKKyp6VT30X7eoP/wi/7+jg48p8ZOrFy/IF16WXDsjASUSSiNenk=</P><Q>3L+WoCFuZgNLils9MEifb4V4nd8tz1YdcVV0QdN0fclubPRtvd384RXNwXqMvhwglzUbWQOkOH/ki7S+FSzvXEJlTawR1oOw862Jc0/wMeITiwuOfbBQ32KnOD7cj8scVnqJ0VbXMQ69VJk0U62Kl/BMQoPilK0sDgFKuT7Eg8s=</Q><DP>Lxfft1Fp+mP6CbdU8xKUj8UA1hNr7GryL3RNuD3WDUJNxioE/FQg5Of+K1SSQjZ0HPAOPGqIWdEI1G/GI5Vev0juvghAgu5lbwG9kl/kluLLJixdFsedLOwkS3p312D3LXpi60LYotN9ezqClVFtJJCu06nRUjopVOfqelIJLkk=</DP><DQ>ZGAZtaZ99JT6/GaQZCwhkyw1tFOPGQAnUylwO55TEf9N3u0mGXefTRoE/T0kUi2oBBl53ffx7F77JSuCY06TaHgoaDEdy1UGWUdHgM+QgJ40FL2khTJvE6RgNQsgb6IDuK7vi+jY4M26+YTQblwy8POrOXOOy9wSdCvSNnl8EhE=</DQ><InverseQ>2wXNSb02wFeP1s0EfUnl111g5TRmoYRnHEfOhjw3hpQskNYnZnUV+DbrfFGRlXSXfzMznfyZ0tQi/fxTK2guMqkHWt/Srgx8BL2eRIWbZb9nkblSys1l6dkjvJCkusf/FEiYpnRZJA1xS/Atfww0vChoI8cB7WPS965aocixK6I=</InverseQ><D>bKa5PiuQ0/6JDAYw8/3svcOmMd+XMCLqyOAd8rn98hKiqyqdh2OI4EOIVICR1jVJnZJFWoidWnu0a4KekWlAzYVdJK82HpSt5GZBcCZDJ3FfYGDIZhc4+Pe95kVOFfqdAW1uKBPuTlfWycdMywjCXmJlB2KwLiFMoO7aflF+qC/h2oioJpAWa6i83Vnwbl9B/TgB7goxXgNoctVXNbsH/lRnFs0/VWuIHFv2BHsX90GlivTAUJJDnGM4sEhDgk1GxZKFM9H/atGzEzoyiRze24jV5dWhpm8qEbWX9HkUSKhrSPaeLI71EHQGJ3qlSPRaQ7TsNge0ZJh3H7TzJqzdgQ==</D></RSAKeyValue>";

        [Theory]
        [InlineData(Key1024, 162)]
        [InlineData(Key2048, 294)]
        public void RsaEncryptWithAPublicKeyDecryptsWithItsPrivateKey(string privateKey, int size)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(privateKey);
                RSAParameters p = rsa.ExportParameters(false);
                // Builds the DER public key from the exported public part: a sequence of an object
                // identifier and a null, then the bit string wrapping a sequence of modulus and
                // exponent.
                byte[] algorithm = Der(0x30, Der(0x06, new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01 }), Der(0x05));
                // The leading 0 keeps the modulus's high bit from making the INTEGER negative; the
                // 0 at the start of the bit string counts unused bits.
                byte[] key = Der(0x30, Der(0x02, new byte[] { 0 }, p.Modulus), Der(0x02, p.Exponent));
                byte[] info = Der(0x30, algorithm, Der(0x03, new byte[] { 0 }, key));
                // For the 1024-bit key: modulus 129 bytes becomes 132, exponent 5, key sequence
                // 140, bit string 144, algorithm 15, and the outer sequence 0x30 0x81 159 makes
                // 162.
                Assert.Equal(size, info.Length);

                string cipher = CryptoUtility.RsaEncrypt("session key", Convert.ToBase64String(info));
                // Decrypt with false uses PKCS#1 v1.5 padding, so RsaEncrypt has to use the same
                // padding.
                Assert.Equal("session key", Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(cipher), false)));
            }
        }

        [Fact]
        public void ContentRangeIsValidOnlyForAnOrderedSpanInsideTheEntity()
        {
            // ContentRange's constructors are not public, so reflection builds it from (first,
            // last, length), (length) or nothing.
            ContentRange Range(params object[] args) => (ContentRange)Activator.CreateInstance(typeof(ContentRange), BindingFlags.NonPublic | BindingFlags.Instance, null, args, null);

            // Valid only when first <= last < length; a range with only a length, or none, is
            // never valid, and the empty one reports length -1.
            Assert.True(Range(0, 499, 500).IsValid);
            Assert.False(Range(0, 500, 500).IsValid);
            Assert.False(Range(10, 5, 500).IsValid);
            Assert.False(Range(500).IsValid);
            Assert.Equal(-1, Range().ContentLength);
            Assert.False(Range().IsValid);
        }
    }
}
