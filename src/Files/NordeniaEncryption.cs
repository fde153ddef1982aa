/*
 * Encrypts result text to bytes and back with AES under one fixed key shared by both methods,
 * storing the IV in front of the ciphertext. Decrypt turns any failure into an empty string
 * instead of throwing.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace BRIVETEC.Files
{
    /// <summary>
    /// 結果ファイル(CSV・詳細ログ)の暗号化と復号を行うクラス
    /// AES(CBC)で暗号化し、先頭にIVを付ける
    /// </summary>
    public static class NordeniaEncryption
    {
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("OpticalWindowAdjuster-ResultKey!");

        /// <summary>
        /// 文字列を暗号化する
        /// </summary>
        /// <param name="plainText">平文</param>
        /// <returns>IV＋暗号文</returns>
        public static byte[] Encrypt(string plainText)
        {
            using (Aes aes = Aes.Create())
            using (MemoryStream output = new MemoryStream())
            {
                aes.Key = Key;
                // A new random IV per call makes the same text encrypt differently each time; it
                // is written unencrypted so that Decrypt can read it back.
                aes.GenerateIV();
                output.Write(aes.IV, 0, aes.IV.Length);
                // The CryptoStream must be disposed before ToArray, since disposing writes the
                // final padded block.
                using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] data = Encoding.UTF8.GetBytes(plainText);
                    crypto.Write(data, 0, data.Length);
                }
                return output.ToArray();
            }
        }

        /// <summary>
        /// 暗号文を復号する
        /// </summary>
        /// <param name="cipherData">IV＋暗号文</param>
        /// <returns>平文（暗号文でない場合は空文字）</returns>
        public static string Decrypt(byte[] cipherData)
        {
            try
            {
                using (Aes aes = Aes.Create())
                {
                    aes.Key = Key;
                    // BlockSize is 128 bits, so the first 16 bytes are the IV. Shorter input fails
                    // in Array.Copy, and a wrong key or damaged data fails on padding; both give
                    // an empty string.
                    byte[] iv = new byte[aes.BlockSize / 8];
                    Array.Copy(cipherData, iv, iv.Length);
                    aes.IV = iv;
                    using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    {
                        byte[] plain = decryptor.TransformFinalBlock(cipherData, iv.Length, cipherData.Length - iv.Length);
                        return Encoding.UTF8.GetString(plain);
                    }
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
