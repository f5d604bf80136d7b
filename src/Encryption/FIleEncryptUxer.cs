/*
 * Encrypts and decrypts whole files, either from the command line or from code, in two formats.
 * TuckIntoMain reads a switch, an input path and an optional output path and password, fills in
 * default output names and hands off to one of four Try methods. Those methods never throw: they
 * report through a bool and an out message. TryEncrypt and TryDecrypt load the whole file, turn it
 * into Base64 and delegate to SimpleEncryptUxer's string cipher. The LargeFile pair run AES
 * themselves, using a key hashed from the password and a fresh IV stored in the output. A file
 * from the LargeFile pair must be read back with the same isAllText flag it was written with.
 */
using TelviVia.Commons;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace TelviVia.Encryption
{
    public static class FIleEncryptUxer
    {
        /// <summary>
        /// Mainで引数を食わせて実行するサンプル
        /// </summary>
        public static bool TuckIntoMain(string[] args)
        {
            // "TuckIntoMain(args)"をMainに仕込んでおけば
            // 暗号化/復号化をコマンドライン実行できる
            if (args.Length < 2) return false;

            // /encfile --> 暗号ファイル(Base64)
            // ex: MyApp.exe /encfile "input.txt" "output.enc" "voice"
            else if (args[0].ToLower() == "/encfile")
            {
                string inputFile = args[1];
                // Switches are matched case-insensitively through ToLower. Without a third
                // argument the output is the input path plus ".enc", so "input.txt" becomes
                // "input.txt.enc". Without a fourth argument the password is empty.
                string outputFile = (args.Length >= 3) ? args[2] : args[1] + ".enc";
                string pw = (args.Length >= 4) ? args[3] : string.Empty;
                string resultMessage;
                if (FIleEncryptUxer.TryEncrypt(
                    inputFilePath: inputFile,
                    outputTextFilePath: outputFile,
                    resultMessage: out resultMessage,
                    password: pw))
                {
                    LoggerUxer.Info("ファイル暗号化が成功しました。");
                }
                else
                {
                    LoggerUxer.Error("ファイル暗号化が失敗しました。[エラー内容:" + resultMessage + "]");
                }
                return true;
            }
            // /decfile 暗号ファイル (Base64) → 複号バイナリ
            // ex: MyApp.exe /decfile "output.enc" "input.txt" "voice"
            else if (args[0].ToLower() == "/decfile")
            {
                string encFile = args[1];
                // The default output strips a trailing ".enc" and otherwise appends ".src":
                // "output.enc" gives "output" and "data.bin" gives "data.bin.src". The match is
                // case-sensitive, so "a.ENC" gets ".src" appended.
                string outputFile =
                    (args.Length >= 3) ? args[2] :
                    (encFile.EndsWith(".enc")) ? encFile.Substring(0, encFile.Length - ".enc".Length) : encFile + ".src";
                string pw = (args.Length >= 4) ? args[3] : string.Empty;
                string resultMessage;
                if (FIleEncryptUxer.TryDecrypt(
                    inputTextFilePath: encFile,
                    outputBinaryFilePath: outputFile,
                    resultMessage: out resultMessage,
                    password: pw))
                {
                    Console.WriteLine("ファイル複合化が成功しました。");
                }
                else
                {
                    Console.WriteLine("ファイル複合化が失敗しました。[エラー内容:" + resultMessage + "]");
                }
                return true;
            }
            // /encbigfile --> 暗号ファイル(Base64)
            // ex: MyApp.exe /encbigfile "input.txt" "output.enc" "voice"
            else if (args[0].ToLower() == "/encbigfile")
            {
                string inputFile = args[1];
                string outputFile = (args.Length >= 3) ? args[2] : args[1] + ".enc";
                string pw = (args.Length >= 4) ? args[3] : string.Empty;
                string resultMessage;
                // This switch always uses the one-line isAllText format, so its files can only be
                // read back by /decbigfile or by TryDecryptLargeFileFromBase64 with isAllText
                // true.
                if (FIleEncryptUxer.TryEncryptLargeFileToBase64(
                    inputFilePath: inputFile,
                    outputTextFilePath: outputFile,
                    resultMessage: out resultMessage,
                    isAllText: true,
                    password: pw))
                {
                    LoggerUxer.Info("ファイル暗号化が成功しました。");
                }
                else
                {
                    LoggerUxer.Error("ファイル暗号化が失敗しました。[エラー内容:" + resultMessage + "]");
                }
                return true;
            }
            // /decbigfile 暗号ファイル (Base64) → 複号バイナリ
            // ex: MyApp.exe /decbigfile "output.enc" "input.txt" "voice"
            else if (args[0].ToLower() == "/decbigfile")
            {
                string encFile = args[1];
                string outputFile =
                    (args.Length >= 3) ? args[2] :
                    (encFile.EndsWith(".enc")) ? encFile.Substring(0, encFile.Length - ".enc".Length) : encFile + ".src";
                string pw = (args.Length >= 4) ? args[3] : string.Empty;
                string resultMessage;
                if (FIleEncryptUxer.TryDecryptLargeFileFromBase64(
                    inputTextFilePath: encFile,
                    outputFilePath: outputFile,
                    resultMessage: out resultMessage,
                    isAllText: true,
                    password: pw))
                {
                    Console.WriteLine("ファイル複合化が成功しました。");
                }
                else
                {
                    Console.WriteLine("ファイル複合化が失敗しました。[エラー内容:" + resultMessage + "]");
                }
                return true;
            }


            // 該当コマンドがない
            else return false;
        }


        /// <summary>
        /// 大容量ファイルをAES暗号化し、Base64テキストファイルとして保存する
        /// </summary>
        /// <param name="inputFilePath">入力ファイルパス</param>
        /// <param name="outputTextFilePath">出力ファイルパス(テキスト形式Base64)</param>
        /// <param name="resultMessage">エラーなどの結果メッセージ</param>
        /// <param name="isAllText">ファイル先頭にIVを含めてすべて1行で記載</param>
        /// <param name="password">パスワード(未指定はTelviVia.Encryption.SimpleEncryptUxerの固定パスワードがセットされる)</param>
        /// <returns>成功可失敗可</returns>
        public static bool TryEncryptLargeFileToBase64(
            string inputFilePath,
            string outputTextFilePath,
            out string resultMessage,
            bool isAllText = false,
            string password ="")
        {
            // A null or empty password is replaced by SimpleEncryptUxer.FixedPassword before
            // hashing. The decrypt method does the same, so a file written without a password also
            // opens without one.
            if (string.IsNullOrEmpty(password)) password = TelviVia.Encryption.SimpleEncryptUxer.FixedPassword;
            try
            {
                // 🔑 パスワードからAES鍵生成
                byte[] key;
                using (var sha256 = SHA256.Create())
                {
                    // SHA-256 of the UTF-8 password is always 32 bytes, so the AES key is 256
                    // bits. The same password always yields the same key, which is how the decrypt
                    // method rebuilds it.
                    key = sha256.ComputeHash(Encoding.UTF8.GetBytes(password));
                }

                using (var aes = Aes.Create())
                {
                    aes.Key = key;
                    // A fresh random 16-byte IV per call means encrypting the same file twice
                    // gives different output. The IV is therefore stored in the output so
                    // decryption can recover it.
                    aes.GenerateIV();
                    // FileMode.Create truncates an existing output file as soon as it is opened,
                    // so a later exception leaves the output empty or partial.
                    using (var inputFs = new FileStream(inputFilePath, FileMode.Open, FileAccess.Read))
                    using (var outputFs = new FileStream(outputTextFilePath, FileMode.Create, FileAccess.Write))
                    {
                        // In this branch the whole ciphertext is buffered in memory before
                        // anything is written, so memory use grows with the input size. Only the
                        // other branch streams.
                        if (isAllText)
                        {
                            // === isAllText == true のときは、IVも暗号文も1行に埋め込む ===
                            using (var ms = new MemoryStream())
                            {
                                using (var encryptor = aes.CreateEncryptor())
                                using (var cryptoStream = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                                {
                                    inputFs.CopyTo(cryptoStream);
                                    // FlushFinalBlock writes the last padded block (PKCS7 by
                                    // default); without it ms.ToArray would miss the tail. For
                                    // example, a 100-byte input becomes 112 bytes of ciphertext
                                    // and 152 Base64 characters.
                                    cryptoStream.FlushFinalBlock();

                                    // IV + "::" + Base64(Cipher)
                                    string ivBase64 = Convert.ToBase64String(aes.IV);
                                    string cipherBase64 = Convert.ToBase64String(ms.ToArray());
                                    // Base64 never contains ':', so "::" splits cleanly back into
                                    // the IV and the ciphertext. The 16-byte IV always encodes to
                                    // 24 characters ending in "==".
                                    string combined = ivBase64 + "::" + cipherBase64;

                                    // 一行だけ書き込む
                                    byte[] combinedBytes = Encoding.UTF8.GetBytes(combined);
                                    // The single line is written as raw UTF-8 bytes, with no
                                    // byte-order mark and no trailing newline.
                                    outputFs.Write(combinedBytes, 0, combinedBytes.Length);
                                }
                            }
                        }
                        else
                        {
                            // 🔧 IVをバイナリで先頭に書き込む
                            outputFs.Write(aes.IV, 0, aes.IV.Length);

                            // The file starts with the 16 raw IV bytes, not Base64, so this output
                            // mixes binary and text. Data flows from the input through the AES
                            // encryptor and ToBase64Transform into the file. FlushFinalBlock emits
                            // the last padded AES block, and disposing the Base64 stream
                            // afterwards writes its final padded group.
                            using (var base64Transform = new ToBase64Transform())
                            using (var base64Stream = new CryptoStream(outputFs, base64Transform, CryptoStreamMode.Write))
                            using (var encryptor = aes.CreateEncryptor())
                            using (var cryptoStream = new CryptoStream(base64Stream, encryptor, CryptoStreamMode.Write))
                            {
                                inputFs.CopyTo(cryptoStream);
                                cryptoStream.FlushFinalBlock();
                            }
                        }
                    }
                }

                // Any exception from opening files or encrypting becomes a false return carrying
                // the exception's message.
                resultMessage = "暗号化成功";
                return true;
            }
            catch (Exception ex)
            {
                resultMessage = "暗号化失敗: " + ex.Message;
                return false;
            }

        }

        /// <summary>
        /// Base64テキストファイルから大容量データを復号し、バイナリファイルに保存する
        /// </summary>
        /// <param name="inputTextFilePath">暗号テキストファイルパス</param>
        /// <param name="outputFilePath">出力ファイルパス(バイナリファイル)</param>
        /// <param name="resultMessage">エラーなどの結果メッセージ</param>
        /// <param name="isAllText">ファイル先頭にIVを含めてすべて1行で記載</param>
        /// <param name="password">パスワード(未指定はTelviVia.Encryption.SimpleEncryptUxerの固定パスワードがセットされる)</param>
        /// <returns></returns>
        public static bool TryDecryptLargeFileFromBase64(
            string inputTextFilePath,
            string outputFilePath,
            out string resultMessage,
            bool isAllText = false,
            string password = "")
        {
            // resultMessage stays empty on success, whereas the encrypt method sets a success
            // message.
            resultMessage = string.Empty;
            if (string.IsNullOrEmpty(password)) password = TelviVia.Encryption.SimpleEncryptUxer.FixedPassword;
            try
            {
                byte[] key;
                using (var sha256 = SHA256.Create())
                {
                    key = sha256.ComputeHash(Encoding.UTF8.GetBytes(password));
                }

                using (var aes = Aes.Create())
                {
                    aes.Key = key;

                    if (isAllText)
                    {
                        // 🔍 IV + "::" + Base64(cipherText) 形式を読み取る
                        string fullText = File.ReadAllText(inputTextFilePath, Encoding.UTF8);
                        // Anything other than exactly one "::" is rejected, including an empty
                        // file or extra separators.
                        string[] parts = fullText.Split(new[] { "::" }, StringSplitOptions.None);
                        if (parts.Length != 2)
                        {
                            resultMessage="暗号ファイルの形式が不正です（::区切りが見つかりません）";
                            return false;
                        }

                        // Invalid Base64 throws FormatException, and an IV that is not 16 bytes
                        // makes the IV setter throw. Both end up in the catch below.
                        byte[] ivBytes = Convert.FromBase64String(parts[0]);
                        byte[] cipherBytes = Convert.FromBase64String(parts[1]);

                        aes.IV = ivBytes;

                        using (var decryptor = aes.CreateDecryptor())
                        using (var inputMs = new MemoryStream(cipherBytes))
                        using (var cryptoStream = new CryptoStream(inputMs, decryptor, CryptoStreamMode.Read))
                        using (var outputFs = new FileStream(outputFilePath, FileMode.Create, FileAccess.Write))
                        {
                            // The output file is created before any plaintext is read. A wrong
                            // password usually surfaces as a padding CryptographicException on the
                            // last block, which leaves a truncated file behind.
                            byte[] buffer = new byte[4096];
                            int bytesRead;
                            while ((bytesRead = cryptoStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                outputFs.Write(buffer, 0, bytesRead);
                            }
                        }
                    }
                    else
                    {
                        using (var inputFs = new FileStream(inputTextFilePath, FileMode.Open, FileAccess.Read))
                        {
                            // 🔍 IVをバイナリで先頭から16バイト読み取る
                            byte[] ivBytes = new byte[16];
                            // These 16 bytes are the binary IV written by the encrypt method's
                            // non-isAllText branch. The Base64 decoder starts right after them.
                            inputFs.Read(ivBytes, 0, ivBytes.Length);
                            aes.IV = ivBytes;

                            // This chain reverses the write side: the file goes through
                            // FromBase64Transform and the AES decryptor into a 4096-byte copy
                            // loop. The ciphertext is never held in memory as a whole.
                            using (var base64Transform = new FromBase64Transform())
                            using (var base64Stream = new CryptoStream(inputFs, base64Transform, CryptoStreamMode.Read))
                            using (var decryptor = aes.CreateDecryptor())
                            using (var cryptoStream = new CryptoStream(base64Stream, decryptor, CryptoStreamMode.Read))
                            using (var outputFs = new FileStream(outputFilePath, FileMode.Create, FileAccess.Write))
                            {
                                byte[] buffer = new byte[4096];
                                int bytesRead;
                                while ((bytesRead = cryptoStream.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    outputFs.Write(buffer, 0, bytesRead);
                                }
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                resultMessage = "ファイルの復号化に失敗しました。[エラー内容:" + ex.Message + "]";
                return false;
            }
        }

        /// <summary>
        /// ファイルを暗号化してテキストファイルに保存する（Base64埋め込み）
        /// </summary>
        /// <param name="inputFilePath">暗号化対象ファイル（バイナリ可）</param>
        /// <param name="outputTextFilePath">保存先の暗号ファイル（テキスト）</param>
        /// <param name="resultMessage">成功・失敗メッセージ</param>
        /// <param name="password"></param>
        /// <returns>成功すればtrue</returns>
        public static bool TryEncrypt(string inputFilePath, string outputTextFilePath, out string resultMessage,string password = "")
        {
            try
            {
                // The whole file is read into memory and Base64-encoded, which grows it by a third
                // (3 MB becomes a 4 MB string) before Encrypt sees it. The LargeFile methods
                // stream instead.
                byte[] binaryData = File.ReadAllBytes(inputFilePath);
                string base64 = Convert.ToBase64String(binaryData);

                // The password reaches SimpleEncryptUxer.Encrypt as given, even when empty. Its
                // message is passed back on both success and failure.
                bool encryptResult = TelviVia.Encryption.SimpleEncryptUxer.Encrypt(base64, out string encrypted, out string resultMsg, password);
                resultMessage = resultMsg;

                if (encryptResult)
                {
                    // Only a successful encryption writes the output. Encoding.UTF8 makes
                    // WriteAllText add a byte-order mark, which ReadAllText in TryDecrypt detects
                    // and drops.
                    File.WriteAllText(outputTextFilePath, encrypted, Encoding.UTF8);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                resultMessage = "ファイル暗号化失敗: " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 暗号化テキストファイルを復号してバイナリファイルとして保存する
        /// </summary>
        /// <param name="inputTextFilePath">暗号化された入力ファイルパス（テキスト）</param>
        /// <param name="outputBinaryFilePath">復号後のファイルパス（バイナリ）</param>
        /// <param name="resultMessage">成功・失敗メッセージ</param>
        /// <param name="password"></param>
        /// <returns>成功すればtrue</returns>
        public static bool TryDecrypt(string inputTextFilePath, string outputBinaryFilePath, out string resultMessage,string password = "")
        {
            try
            {
                string encrypted = File.ReadAllText(inputTextFilePath, Encoding.UTF8);

                bool decryptResult = TelviVia.Encryption.SimpleEncryptUxer.Decrypt(encrypted, out string base64, out string resultMsg, password);
                resultMessage = resultMsg;

                // On false, Decrypt's message is returned as is and no output file is created.
                if (decryptResult)
                {
                    // Decrypt has to yield the Base64 text that TryEncrypt produced. Otherwise
                    // FromBase64String throws, and the catch replaces Decrypt's message with the
                    // exception's.
                    byte[] binaryData = Convert.FromBase64String(base64);
                    File.WriteAllBytes(outputBinaryFilePath, binaryData);
                    return true;
                }
                else
                {
                    // resultMessageにはエラーメッセージ
                    return false;
                }
            }
            catch (Exception ex)
            {
                resultMessage = "ファイル復号化失敗: " + ex.Message;
                return false;
            }
        }

    }
}
