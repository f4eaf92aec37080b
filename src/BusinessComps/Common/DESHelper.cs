/*
 * Provides reversible DES encryption for strings and files, plus one-way SHA1 and MD5 digests.
 * Each DES method builds its key and IV from the class constants, or from a key the caller
 * supplies, using Encoding.Default. It then pushes the data through a write-mode CryptoStream and
 * calls FlushFinalBlock so the padded last block is written. String ciphertext is Base64 with '+'
 * swapped for '_', and Decrypt reverses that swap before decoding, so text from the Encrypt
 * overloads round-trips through it. TryDecrypt depends on Decrypt returning its input unchanged on
 * failure. The file methods read the whole source into memory before opening the destination,
 * which is what lets the one-argument overloads overwrite a file in place.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Cloud.Public
{
    /// <summary>
    /// des双向加解密的相关操作方法
    /// </summary>
    public static class DESHelper
    {
        ///<summary>
        ///初始化向量
        ///</summary>
        const string iv = "<DES_IV>";

        /// <summary>
        /// 密钥
        /// </summary>
        const string key = "<DESKEY>";

        /// <summary>
        /// 对字符串加密
        /// </summary>
        /// <param name="sourceString">要加密的字符串</param>
        /// <returns>System.String.</returns>
        public static string Encrypt(string sourceString)
        {
            // Key and IV bytes come from Encoding.Default, so both the encrypting and the
            // decrypting side must decode the constants the same way. DES needs each of them to
            // come out as 8 bytes; any other length makes CreateEncryptor throw.
            byte[] btKey = Encoding.Default.GetBytes(key);
            byte[] btIV = Encoding.Default.GetBytes(iv);
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            using (MemoryStream ms = new MemoryStream())
            {
                // Decrypt turns bytes back into text with the same Encoding.Default, so both ends
                // must agree on the encoding.
                byte[] inData = Encoding.Default.GetBytes(sourceString);
                try
                {
                    using (CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(btKey, btIV), CryptoStreamMode.Write))
                    {
                        cs.Write(inData, 0, inData.Length);
                        // FlushFinalBlock emits the padded last block before ms is read. For
                        // example, 5 input bytes pad to one 8-byte block, which is 12 Base64
                        // characters, and 10 bytes become 16 bytes, which is 24 characters.
                        cs.FlushFinalBlock();
                    }
                    // ms is read after the CryptoStream's using block has closed it, and
                    // MemoryStream.ToArray still works on a closed stream. Only '+' is replaced;
                    // '/' and '=' pass through unchanged.
                    return Convert.ToBase64String(ms.ToArray()).Replace("+", "_");
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// 使用自定义关键字加密字符串
        /// </summary>
        /// <param name="sourceString">要加密字符串</param>
        /// <param name="pwd">加密关键字</param>
        /// <returns>System.String.</returns>
        public static string Encrypt(string sourceString, string pwd)
        {
            // Same steps as Encrypt(string), but pwd supplies the key, so pwd must encode to
            // exactly 8 bytes under Encoding.Default. The IV is still the class constant. Decrypt
            // in this class only uses the constant key, so output from this overload does not
            // decrypt through it.
            byte[] btKey = Encoding.Default.GetBytes(pwd);
            byte[] btIV = Encoding.Default.GetBytes(iv);
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            using (MemoryStream ms = new MemoryStream())
            {
                byte[] inData = Encoding.Default.GetBytes(sourceString);
                try
                {
                    using (CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(btKey, btIV), CryptoStreamMode.Write))
                    {
                        cs.Write(inData, 0, inData.Length);
                        cs.FlushFinalBlock();
                    }
                    return Convert.ToBase64String(ms.ToArray()).Replace("+", "_");
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// 解密字符串
        /// </summary>
        /// <param name="encryptedString">要解密的字符串</param>
        /// <returns>System.String.</returns>
        public static string Decrypt(string encryptedString)
        {
            byte[] btKey = Encoding.Default.GetBytes(key);
            byte[] btIV = Encoding.Default.GetBytes(iv);
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            using (MemoryStream ms = new MemoryStream())
            {
                try
                {
                    // Restores the '+' characters that Encrypt replaced; Base64 never produces '_'
                    // itself. A null input throws here inside the try and is caught below.
                    byte[] inData = Convert.FromBase64String(encryptedString.Replace("_", "+"));
                    using (CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(btKey, btIV), CryptoStreamMode.Write))
                    {
                        cs.Write(inData, 0, inData.Length);
                        cs.FlushFinalBlock();
                    }
                    // Decodes with Encoding.Default to mirror the encoding used by Encrypt.
                    return Encoding.Default.GetString(ms.ToArray());
                }
                catch
                {
                    // Any failure returns the input unchanged instead of throwing. That includes
                    // bad Base64, a wrong key, bad padding and a null input, which comes back as
                    // null.
                    return encryptedString;
                }
            }
        }

        /// <summary>
        /// 解密字符串
        /// </summary>
        /// <param name="encryptedString">加密字符串</param>
        /// <param name="sourceString">经过解密的原始字符串</param>
        /// <returns>true=成功,false=失败</returns>
        public static bool TryDecrypt(string encryptedString, out string sourceString)
        {
            sourceString = Decrypt(encryptedString);
            // Success is judged only by the output differing from the input. When Decrypt cannot
            // handle the input, this returns false and sourceString equals the input.
            return sourceString != encryptedString;
        }

        #region 加解密文件（Stream）
        /// <summary>
        /// 加密文件
        /// </summary>
        /// <param name="sourceFile">源文件路径</param>
        /// <param name="destFile">加密后的目标存放路径</param>
        public static void EncryptFile(string sourceFile, string destFile)
        {
            //源文件不存在则抛出异常
            if (!File.Exists(sourceFile))
            {
                throw new FileNotFoundException("指定的文件路径不存在！", sourceFile);
            }
            byte[] btKey = Encoding.Default.GetBytes(key);
            byte[] btIV = Encoding.Default.GetBytes(iv);
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            //如果要加密的文件本身比较大，比如在1G以上，那么这段代码并不合适。
            byte[] inData = File.ReadAllBytes(sourceFile);
            // inData already holds the whole file before FileMode.Create truncates destFile, which
            // is why EncryptFile(sourceFile) can pass the same path as both source and
            // destination.
            using (FileStream fs = new FileStream(destFile, FileMode.Create, FileAccess.Write))
            {
                try
                {
                    using (CryptoStream cs = new CryptoStream(fs, des.CreateEncryptor(btKey, btIV), CryptoStreamMode.Write))
                    {
                        cs.Write(inData, 0, inData.Length);
                        // Writes the final padded block so the file length is a multiple of 8.
                        cs.FlushFinalBlock();
                    }
                }
                catch
                {
                    throw;
                }
                finally
                {
                    fs.Close();
                }
            }
        }
        /// <summary>
        /// 加密文件,直接替换原来的文件
        /// </summary>
        /// <param name="sourceFile">源文件路径</param>
        public static void EncryptFile(string sourceFile)
        {
            // Replaces the plain file with its ciphertext. This relies on the two-argument
            // overload reading every byte before it truncates the file.
            EncryptFile(sourceFile, sourceFile);
        }
        /// <summary>
        /// 解密文件
        /// </summary>
        /// <param name="sourceFile">源文件路径</param>
        /// <param name="destFile">解密后的.目标存放路径</param>
        public static void DecryptFile(string sourceFile, string destFile)
        {
            if (!File.Exists(sourceFile))
            {
                throw new FileNotFoundException("指定的文件路径不存在！", sourceFile);
            }
            byte[] btKey = Encoding.Default.GetBytes(key);
            byte[] btIV = Encoding.Default.GetBytes(iv);
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            //如果要解密的文件本身比较大，比如在1G以上，那么这段代码并不合适。
            byte[] inData = File.ReadAllBytes(sourceFile);
            // destFile is created and truncated before decryption runs. If the input is corrupt or
            // was encrypted with another key, FlushFinalBlock throws on the padding after that
            // point, and the exception propagates.
            using (FileStream fs = new FileStream(destFile, FileMode.Create, FileAccess.Write))
            {
                try
                {
                    using (CryptoStream cs = new CryptoStream(fs, des.CreateDecryptor(btKey, btIV), CryptoStreamMode.Write))
                    {
                        cs.Write(inData, 0, inData.Length);
                        cs.FlushFinalBlock();
                    }
                }
                catch
                {
                    throw;
                }
                finally
                {
                    fs.Close();
                }
            }
        }
        /// <summary>
        /// 解密文件,直接替换原来的文件
        /// </summary>
        /// <param name="sourceFile"></param>
        public static void DecryptFile(string sourceFile)
        {
            // Replaces the encrypted file with its plaintext, using the same read-then-truncate
            // order.
            DecryptFile(sourceFile, sourceFile);
        }
        #endregion

        /// <summary>
        /// SHA1加密
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string EncryptToSHA1(string str)
        {
            // Hashes the UTF-8 bytes, not Encoding.Default as the DES methods do. The 20-byte
            // digest is returned as Base64, which is always 28 characters.
            var sha1 = new SHA1CryptoServiceProvider();
            //将密码转换为字节流
            var bytes = Encoding.UTF8.GetBytes(str);
            //将转换后的字节流进行计算哈希算法运算
            var bytesSha1Out = sha1.ComputeHash(bytes);
            sha1.Clear();
            sha1.Dispose();
            return Convert.ToBase64String(bytesSha1Out);
        }
        /// <summary>
        /// 使用MD5算法对字符串进行加密
        /// </summary>
        /// <param name="str">待加密的字符串</param>
        /// <returns></returns>
        public static string EncryptToMD5(string str)
        {
            // The 16-byte MD5 digest becomes a 24-character Base64 string ending in "==".
            // MD5Helper.Encrypt32 instead renders a digest as 32 hex digits.
            var md5 = new MD5CryptoServiceProvider();
            var bytes = Encoding.UTF8.GetBytes(str);
            //获取密文字节数组
            var bytesMd5 = md5.ComputeHash(bytes, 0, bytes.Length);
            md5.Clear();
            md5.Dispose();
            //转换成Base64字符串
            return Convert.ToBase64String(bytesMd5);
        }
    }
}
