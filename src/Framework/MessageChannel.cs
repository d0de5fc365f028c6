/*
 * Scrambles outgoing packets and restores incoming ones with two byte-for-byte substitution
 * tables, adds a one-byte checksum and hands the result to a Lua callback. SetMaps must run before
 * any encode or decode, since both index the static tables.
 */
using UnityEngine;
using System;
using System.Text;
using System.Net;

namespace Framework
{
    /// <summary>
    /// 加密工具
    /// </summary>
    public sealed class MessageChannel
    {
        static private byte[] sendMapOutput;
        static private byte[] recvMapOutput;

        public MessageChannel()
        {

        }

        /// <summary>
        /// encode method 发送加密
        /// </summary>
        /// <param name="c">char c</param>
        /// <returns>encoded byte</returns>
        static private byte Encode(byte c)
        {
            return sendMapOutput[c];
        }

        /// <summary>
        /// decode method 接收解密
        /// </summary>
        /// <param name="c">char c</param>
        /// <returns>decoded byte</returns>
        static private byte Decode(byte c)
        {
            return recvMapOutput[c];
        }

        /// <summary>
        /// Each decoded table is indexed directly by a byte value, so it needs at least 256
        /// entries.
        /// </summary>
        static public void SetMaps(string sendMap, string recvMap)
        {
            sendMapOutput = System.Convert.FromBase64String(sendMap);
            recvMapOutput = System.Convert.FromBase64String(recvMap);
        }

        /// <summary>
        /// Prepends the payload length as 4 big-endian bytes, sums every plain byte into vcode with
        /// byte wrap-around, then substitutes each byte. For a 1-byte payload 07, the plain frame
        /// is 00 00 00 01 07, the sum is 8 and the code is 248, so sum plus code is 0 modulo 256.
        /// </summary>
        static public void EncodePacket(LuaInterface.LuaByteBuffer buffer, LuaInterface.LuaFunction func)
        {
            int len = buffer.buffer.Length + 4;
            byte[] lenBytes = new byte[len];
            int havehostorder = IPAddress.HostToNetworkOrder(buffer.buffer.Length);
            Array.Copy(BitConverter.GetBytes(havehostorder), lenBytes, 4);
            Array.Copy(buffer.buffer, 0, lenBytes, 4, buffer.buffer.Length);
            byte vcode = 0;
            for (int i = 0; i < len; i++)
            {
                vcode += lenBytes[i];
                lenBytes[i] = Encode(lenBytes[i]);
            }
            buffer.buffer = lenBytes;

            byte code = (byte)(~vcode + 1);
            func.Call(code, buffer);
            func.Dispose();
        }

        /// <summary>
        /// Decodes in place and adds each plain byte to verifyCode; if verifyCode was the sender's
        /// code, the total wraps to 0. The 4-byte length prefix is stripped only when more than 4
        /// bytes exist, and the Lua function is disposed after the call.
        /// </summary>
        static public void DecodePacket(LuaInterface.LuaByteBuffer buffer, byte verifyCode, LuaInterface.LuaFunction func)
        {
            int len = buffer.buffer.Length;
            byte[] dbytes = buffer.buffer;
            for (int i = 0; i < len; i++)
            {
                dbytes[i] = Decode(dbytes[i]);
                verifyCode += dbytes[i];
            }

            if (len > 4)
            {
                buffer.buffer = new byte[len - 4];
                Array.Copy(dbytes, 4, buffer.buffer, 0, len - 4);
            }
            func.Call(verifyCode, buffer);
            func.Dispose();
        }
    }
}
