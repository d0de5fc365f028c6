/*
 * Provides string encryption helpers: AES through Rijndael, with UTF-8 keys and IVs and Base64
 * ciphertext, and RSA public-key encryption using a Base64 key blob whose modulus and exponent are
 * cut out at fixed offsets. AesEncrypt and the string overload of AesDecrypt are inverses when
 * given the same key and IV strings.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using Extension;

namespace Framework
{
    public class CryptoUtility
    {
        /// <summary>
        /// Uses the Rijndael defaults (128-bit blocks, CBC, PKCS7 padding), so the UTF-8 key must
        /// be 16, 24 or 32 bytes and the IV 16 bytes, or CreateEncryptor throws.
        /// </summary>
        public static string AesEncrypt(string strText, string strKey, string strVec)
        {
            byte[] Key = System.Text.Encoding.UTF8.GetBytes(strKey);
            byte[] Vector = System.Text.Encoding.UTF8.GetBytes(strVec);

            byte[] byteText = System.Text.Encoding.UTF8.GetBytes(strText);
            String encrypted = null;

            Rijndael rDel = Rijndael.Create();
            using (MemoryStream mStream = new MemoryStream())
            {
                using (CryptoStream ctStream = new CryptoStream(mStream, rDel.CreateEncryptor(Key, Vector), CryptoStreamMode.Write))
                {
                    ctStream.Write(byteText, 0, byteText.Length);
                    // FlushFinalBlock must run before mStream is read, or the padded last block
                    // would be missing from the Base64 output.
                    ctStream.FlushFinalBlock();

                    encrypted = Convert.ToBase64String(mStream.ToArray());
                }
            }

            rDel.Clear();
            return encrypted;
        }

        public static string AesDecrypt(string strText, string strKey, string strIV)
        {
            byte[] Key = System.Text.Encoding.UTF8.GetBytes(strKey);
            byte[] Vector = System.Text.Encoding.UTF8.GetBytes(strIV);
            byte[] byteText = Convert.FromBase64String(strText);

            return AesDecrypt(byteText, Key, Vector);
        }

        /// <summary>
        /// Any failure, including a wrong key or bad padding, is logged and yields null; a
        /// successful result is trimmed of leading and trailing whitespace.
        /// </summary>
        public static string AesDecrypt(byte[] bytes, byte[] key, byte[] iv)
        {
            String decrypted = null;
            Rijndael rDel = Rijndael.Create();

            try
            {
                using (MemoryStream mStream = new MemoryStream())
                {
                    using (CryptoStream ctStream = new CryptoStream(mStream, rDel.CreateDecryptor(key, iv), CryptoStreamMode.Write))
                    {
                        ctStream.Write(bytes, 0, bytes.Length);
                        ctStream.FlushFinalBlock();

                        decrypted = System.Text.Encoding.UTF8.GetString(mStream.ToArray());
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError("AES Decrypt Error, Exception:" + e);
            }

            rDel.Clear();
            decrypted = decrypted?.Trim();
            return decrypted;
        }

        public static String RsaEncrypt(String content, String publicKey)
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportParameters(ParseRsaPublicKey(publicKey));
                // Passing false selects PKCS#1 v1.5 padding rather than OAEP.
                byte[] cipherbytes = rsa.Encrypt(Encoding.UTF8.GetBytes(content), false);

                return Convert.ToBase64String(cipherbytes);
            }
        }

        /// <summary>
        /// Expects a blob whose public exponent is 3 bytes long. For a 1024-bit key the blob is 162
        /// bytes, with the modulus at offset 29 and the exponent in the last 3 bytes from offset
        /// 159. For a 2048-bit key it is 294 bytes, with the modulus at 33 and the exponent from
        /// 291. Any other length is only logged, and then the 2048-bit offsets are used.
        /// </summary>
        public static RSAParameters ParseRsaPublicKey(string pemFileConent)
        {
            byte[] keyData = Convert.FromBase64String(pemFileConent);
            bool keySize1024 = (keyData.Length == 162);
            bool keySize2048 = (keyData.Length == 294);

            if (!(keySize1024 || keySize2048))
            {
                Logger.LogError("keyData Size Error:" + keyData.Length);
            }

            byte[] pemModulus = (keySize1024 ? new byte[128] : new byte[256]);
            byte[] pemPublicExponent = new byte[3];
            Array.Copy(keyData, (keySize1024 ? 29 : 33), pemModulus, 0, (keySize1024 ? 128 : 256));
            Array.Copy(keyData, (keySize1024 ? 159 : 291), pemPublicExponent, 0, 3);
            RSAParameters para = new RSAParameters
            {
                Modulus = pemModulus,
                Exponent = pemPublicExponent
            };
            return para;
        }
    }
}
