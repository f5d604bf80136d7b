/*
 * Encrypts and decrypts strings with AES and authenticates the result with HMAC-SHA256. Each
 * encryption derives a fresh pair of keys from the password and a random salt. Encrypt writes
 * salt, IV, ciphertext and MAC as one Base64 string. Decrypt splits that layout, checks the MAC
 * over salt, IV and ciphertext, and only then decrypts. Both share DeriveKeys, so the same
 * password and salt always give the same keys.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace TelviVia.Encryption
{
    /// <summary>
    /// 文字列の暗号化・復号化（パスワードからAES鍵とHMAC鍵を作り、Base64文字列でやり取りする）
    /// </summary>
    public static class SimpleEncryptUxer
    {
        /// <summary>
        /// パスワード未指定時に使う固定パスワード
        /// </summary>
        public const string FixedPassword = "TelviVia.SimpleEncryptUxer";

        private const int SALT_SIZE = 16;
        private const int IV_SIZE = 16;
        private const int MAC_SIZE = 32;
        /// <summary>
        /// PBKDF2 iteration count; changing it, or any size above, leaves earlier encrypted strings
        /// undecryptable.
        /// </summary>
        private const int ITERATIONS = 10000;

        /// <summary>
        /// 文字列を暗号化してBase64文字列（ソルト＋IV＋暗号文＋HMAC）で返す。
        /// </summary>
        public static bool Encrypt(string plain, out string encrypted, out string resultMessage, string password = "")
        {
            encrypted = string.Empty;
            resultMessage = string.Empty;
            try
            {
                byte[] salt = new byte[SALT_SIZE];
                using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(salt);
                // A new salt on every call means encrypting the same text twice gives different
                // output.
                DeriveKeys(password, salt, out byte[] aesKey, out byte[] macKey);

                using (var aes = Aes.Create())
                {
                    aes.Key = aesKey;
                    aes.GenerateIV();
                    byte[] plainBytes = Encoding.UTF8.GetBytes(plain);
                    byte[] cipher;
                    using (var encryptor = aes.CreateEncryptor())
                    {
                        cipher = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);
                    }
                    // The layout is salt (16 bytes), IV (16), ciphertext, then the 32-byte MAC.
                    // "abc" pads to one 16-byte block, so the total is 80 bytes, or 108 Base64
                    // characters.
                    byte[] body = salt.Concat(aes.IV).Concat(cipher).ToArray();
                    using (var hmac = new HMACSHA256(macKey))
                    {
                        encrypted = Convert.ToBase64String(body.Concat(hmac.ComputeHash(body)).ToArray());
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                resultMessage = "暗号化に失敗しました。[エラー内容:" + ex.Message + "]";
                return false;
            }
        }

        /// <summary>
        /// Encryptで作ったBase64文字列を復号化する。パスワード違いや改ざんは失敗となる。
        /// </summary>
        public static bool Decrypt(string encrypted, out string plain, out string resultMessage, string password = "")
        {
            plain = string.Empty;
            resultMessage = string.Empty;
            try
            {
                // Trim tolerates surrounding whitespace such as a trailing newline; invalid Base64
                // or a null input throws and ends in the catch below.
                byte[] data = Convert.FromBase64String(encrypted.Trim());
                // 64 bytes is the least that salt, IV and MAC can fill; anything shorter cannot be
                // split.
                if (data.Length < SALT_SIZE + IV_SIZE + MAC_SIZE)
                {
                    resultMessage = "暗号文の形式が不正です。";
                    return false;
                }
                byte[] salt = data.Take(SALT_SIZE).ToArray();
                // body keeps salt, IV and ciphertext, exactly the bytes the MAC was computed over.
                byte[] body = data.Take(data.Length - MAC_SIZE).ToArray();
                byte[] mac = data.Skip(data.Length - MAC_SIZE).ToArray();
                DeriveKeys(password, salt, out byte[] aesKey, out byte[] macKey);

                using (var hmac = new HMACSHA256(macKey))
                {
                    // The MAC is checked before decrypting, so a wrong password or a changed byte
                    // gives this message rather than a padding error or garbled text.
                    if (!hmac.ComputeHash(body).SequenceEqual(mac))
                    {
                        resultMessage = "パスワードが違うか、暗号文が壊れています。";
                        return false;
                    }
                }

                using (var aes = Aes.Create())
                {
                    aes.Key = aesKey;
                    aes.IV = body.Skip(SALT_SIZE).Take(IV_SIZE).ToArray();
                    byte[] cipher = body.Skip(SALT_SIZE + IV_SIZE).ToArray();
                    using (var decryptor = aes.CreateDecryptor())
                    {
                        plain = Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                resultMessage = "復号化に失敗しました。[エラー内容:" + ex.Message + "]";
                return false;
            }
        }

        /// <summary>
        /// パスワード（未指定は固定パスワード）とソルトからAES鍵とHMAC鍵を作る。
        /// </summary>
        private static void DeriveKeys(string password, byte[] salt, out byte[] aesKey, out byte[] macKey)
        {
            // An empty or null password falls back to FixedPassword, so omitting the password and
            // passing FixedPassword give the same keys.
            if (string.IsNullOrEmpty(password)) password = FixedPassword;
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, ITERATIONS))
            {
                // The two GetBytes calls take consecutive parts of one output stream, so the AES
                // key and the MAC key differ.
                aesKey = pbkdf2.GetBytes(32);
                macKey = pbkdf2.GetBytes(32);
            }
        }
    }
}
