/*
 * Builds SFTP connection settings from a key/value dictionary, then runs single operations against
 * the server with key-file login. The operations are a connection test, uploading a list of local
 * files, downloading one file or every file whose name matches a wildcard, and deleting matching
 * remote files. TryCreateByDic is the only way to get an instance: it checks host, port, user and
 * key file, and decrypts the optional pass phrase. Each operation opens its own SftpClient from
 * the stored fields, hooks the host key check, does its work and disconnects. Exceptions raised
 * inside an operation come back as a false return plus a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;
using TelviVia.Encryption;
using TelviVia.Commons;
using TelviVia.IO.File;

namespace TelviVia.Communications {

    /// <summary>
    /// SFTPによるファイルアップロード操作を行うユーティリティクラス
    /// </summary>
    public class SftpUxer {
        // Iniファイルの下部に記述するキー値群
        public const string INIDIC_KEY_HOST = "Host";
        /// <summary>
        /// Read with int.TryParse in TryCreateByDic, so a missing or non-numeric value stops
        /// creation. The port range is not checked there.
        /// </summary>
        public const string INIDIC_KEY_PORT = "Port";
        public const string INIDIC_KEY_USERNAME = "UserName";
        public const string INIDIC_KEY_PRIVATE_KEY_FILE_PATH = "PrivateKeyFilePath";
        /// <summary>
        /// The stored text is passed through SimpleEncryptUxer.Decrypt, and only the decrypted
        /// result is kept and handed to PrivateKeyFile.
        /// </summary>
        public const string INIDIC_KEY_PASS_PHRASE = "PassPhrase";
        // 任意：サーバのホストキーのフィンガープリント（ssh-keygen -lf の表示 "SHA256:..."）
        public const string INIDIC_KEY_HOST_KEY_FINGERPRINT = "HostKeyFingerprint";
        // 処理ハンドラ（SftpStepHandlerUxer）がnameofで参照するキー値群
        public const string Host = INIDIC_KEY_HOST;
        /// <summary>
        /// Each of these constants is its own name as a string, e.g. RemotePath is "RemotePath".
        /// </summary>
        public const string RemotePath = nameof(RemotePath);
        public const string InFolderPath = nameof(InFolderPath);
        public const string OutFolderPath = nameof(OutFolderPath);
        public const string FileNamePatterns = nameof(FileNamePatterns);

        /// <summary>
        /// Fixed at construction. Every operation rebuilds its key file and client from these
        /// fields, so one instance can serve any number of calls.
        /// </summary>
        private readonly string _host;
        private readonly int _port;
        private readonly string _username;
        private readonly string _privateKeyPath;
        private readonly string _passPhrase;
        private readonly string _hostKeyFingerprint;

        /// <summary>
        /// iniDicから必要なキーを取り出しSFTP接続設定を作成する
        /// </summary>
        /// <param name="iniDic"></param>
        /// <param name="sftp"></param>
        /// <param name="resultMessage"></param>
        /// <returns></returns>
        public static bool TryCreateByDic(Dictionary<string, string> iniDic,out SftpUxer sftp, out string resultMessage) {
            // Outputs are cleared first so that every early return leaves sftp null.
            resultMessage = string.Empty;
            sftp = null;
            var host = DictionaryUxer.GetValueOrDefault(iniDic,INIDIC_KEY_HOST, string.Empty);
            if (string.IsNullOrEmpty(host)) {
                resultMessage = $"SFTPのホスト名が指定されていません。[キー:{INIDIC_KEY_HOST}]";
                return false;
            }
            var port_Str = DictionaryUxer.GetValueOrDefault(iniDic,INIDIC_KEY_PORT, string.Empty);
            // An empty or missing value fails TryParse just like non-numeric text.
            if (!int.TryParse(port_Str, out int port)) {
                LoggerUxer.Error($"SFTPのポート番号が未指定または数値でありません。[キー:{INIDIC_KEY_PORT},ポート番号:{port_Str}]");
                return false;
            }
            var username = DictionaryUxer.GetValueOrDefault(iniDic,INIDIC_KEY_USERNAME, string.Empty);
            if (string.IsNullOrEmpty(username)) {
                LoggerUxer.Error($"SFTPのユーザ名が指定されていません。[キー:{INIDIC_KEY_USERNAME}]");
                return false;
            }
            var privateKeyPath = DictionaryUxer.GetValueOrDefault(iniDic,INIDIC_KEY_PRIVATE_KEY_FILE_PATH, string.Empty);
            if (string.IsNullOrEmpty(privateKeyPath)) {
                LoggerUxer.Error($"SFTPのプライベートキーファイルパスが指定されていません。[キー:{INIDIC_KEY_PRIVATE_KEY_FILE_PATH}]");
                return false;
            }
            // Only existence is checked here. Whether the file is a usable key and fits the pass
            // phrase is found out when an operation loads it.
            if (!File.Exists(privateKeyPath)) {
                LoggerUxer.Error($"SFTPのプライベートキーファイルパスが存在しません。[キー:{INIDIC_KEY_PRIVATE_KEY_FILE_PATH},パス:{privateKeyPath}]");
                return false;
            }
            var passPhrase_Base64 = DictionaryUxer.GetValueOrDefault(iniDic,INIDIC_KEY_PASS_PHRASE, string.Empty);
            var passPhrase = string.Empty;
            // An absent or empty PassPhrase leaves passPhrase empty, which TestConnect, Upload and
            // both download methods take to mean an unencrypted key file.
            if (!string.IsNullOrEmpty(passPhrase_Base64)) {
                if (!SimpleEncryptUxer.Decrypt(passPhrase_Base64,out passPhrase,out var deDescription,"")) {
                    LoggerUxer.Error($"SFTPのパスフレーズ復号化で失敗しました。[キー:{INIDIC_KEY_PASS_PHRASE},エラー内容:{deDescription}]");
                    return false;
                }
            }

            // Optional and not validated; the text is compared as given in CheckHostKey.
            var hostKeyFingerprint = DictionaryUxer.GetValueOrDefault(iniDic,INIDIC_KEY_HOST_KEY_FINGERPRINT, string.Empty);

            // 生成
            sftp = new SftpUxer(host, port, username, privateKeyPath, passPhrase, hostKeyFingerprint);
            return true;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="host"></param>
        /// <param name="port"></param>
        /// <param name="username"></param>
        /// <param name="privateKeyPath"></param>
       private SftpUxer(string host, int port, string username, string privateKeyPath,string passPhrase,string hostKeyFingerprint) {
            _host = host;
            _port = port;
            _username = username;
            _privateKeyPath = privateKeyPath;
            _passPhrase = passPhrase;
            _hostKeyFingerprint = hostKeyFingerprint;
        }

        /// <summary>
        /// ホストキー確認：フィンガープリントが指定されていれば、一致するサーバだけを信頼する
        /// </summary>
        private void CheckHostKey(object sender, HostKeyEventArgs e) {
            // FingerPrintSHA256 from SSH.NET has no prefix, so the configured value must carry
            // "SHA256:" as ssh-keygen -lf prints it. For example, a configured "SHA256:abc"
            // matches only a server reporting "abc". The comparison is exact and case-sensitive.
            e.CanTrust = string.IsNullOrEmpty(_hostKeyFingerprint) || _hostKeyFingerprint == "SHA256:" + e.FingerPrintSHA256;
        }

        /// <summary>
        /// 接続テスト
        /// </summary>
        /// <returns></returns>
        public bool TestConnect(out string resultMessage) {
            resultMessage = string.Empty;
            try {
                // ファイルパスワードがあればセットする
                PrivateKeyFile privateKey;
                // PrivateKeyFile parses the file here, so a wrong pass phrase or an unreadable key
                // ends in the catch below, the same as a connection error.
                if (!string.IsNullOrEmpty(_passPhrase)) {
                    privateKey = new PrivateKeyFile(_privateKeyPath, _passPhrase);
                }else {
                    privateKey = new PrivateKeyFile(_privateKeyPath);
                }
                var keyFiles = new[] { privateKey };

                // HostKeyReceived must be hooked before Connect because the key is checked during
                // the handshake, and a rejected key makes Connect throw. The using block disposes
                // the client even then.
                using (var client = new SftpClient(_host, _port, _username, keyFiles)) {
                    client.HostKeyReceived += CheckHostKey;
                    client.Connect();
                    client.Disconnect();
                }
                return true;
            } catch (Exception ex) {
                resultMessage = $"SFTPのテスト接続に失敗しました。[ホスト:{_host},ポート:{_port},ユーザ名:{_username},プライベートキーファイルパス：{_privateKeyPath},エラー内容：{ex.Message}]";
                return false;
            }
        }

        // ローカルファイル → SFTPサーバへアップロード
        public bool Upload(List<string> filePathList, string remotePath, out string resultMessage) {
            resultMessage = string.Empty;

            // An empty target becomes "." and then "./", the login directory on the server.
            if (string.IsNullOrEmpty(remotePath)) remotePath = ".";
            try {
                if (!remotePath.EndsWith("/")) remotePath += "/";

                // ファイルパスワードがあればセットする
                PrivateKeyFile privateKey;
                if (!string.IsNullOrEmpty(_passPhrase)) {
                    privateKey = new PrivateKeyFile(_privateKeyPath, _passPhrase);
                } else {
                    privateKey = new PrivateKeyFile(_privateKeyPath);
                }
                var keyFiles = new[] { privateKey };

                using (var client = new SftpClient(_host, _port, _username, keyFiles)) {
                    client.HostKeyReceived += CheckHostKey;
                    client.Connect();

                    // Only the file name is kept: with remotePath "in", C:\data\a.csv goes to
                    // "in/a.csv", so two local files with the same name target one remote path.
                    // Files go one by one on the same session; if one fails, those already sent
                    // stay on the server, the rest are skipped and the method returns false.
                    foreach (var filePath in filePathList) {
                        // FileMode.Open throws when the local file is missing, and each stream is
                        // closed before the next file.
                        using (var fs = new FileStream(filePath, FileMode.Open))
                            client.UploadFile(fs, remotePath + System.IO.Path.GetFileName(filePath));
                    }

                    client.Disconnect();
                }
                return true;
            } catch (Exception ex) {
                resultMessage = $"SFTPのアップロードでエラーが発生しました。[ファイル:{string.Join(",", filePathList)},リモートパス:{remotePath},エラー内容:{ex.Message}]";
                return false;
            }
        }

        /// <summary>
        /// SFTPサーバからローカルへファイルをダウンロードする
        /// </summary>
        /// <param name="remotePath"></param>
        /// <param name="localPath"></param>
        /// <param name="resultMessage"></param>
        /// <returns></returns>
        public bool Download(string remotePath, string localPath, out string resultMessage) {
            resultMessage = string.Empty;

            try {
                PrivateKeyFile keyFile;
                if (!string.IsNullOrEmpty(_passPhrase)) {
                    keyFile = new PrivateKeyFile(_privateKeyPath, _passPhrase);
                } else {
                    keyFile = new PrivateKeyFile(_privateKeyPath);
                }
                var keyFiles = new[] { keyFile };

                using (var client = new SftpClient(_host , _port , _username , keyFiles)) {
                    client.HostKeyReceived += CheckHostKey;
                    client.Connect();
                    // The local file is created only after Connect succeeds, so a failed
                    // connection touches no local file. FileMode.Create truncates an existing file
                    // of that name.
                    using (var fs = new FileStream(localPath, FileMode.Create)) {
                        client.DownloadFile(remotePath, fs);
                    }
                    client.Disconnect();
                }
                return true;
            } catch (Exception ex) {
                resultMessage = $"SFTPのダウンロード（Download）でエラーが発生しました。[エラー内容：{ex.Message}]";
                return false;
            }
        }

        /// <summary>
        /// SFTPサーバからローカルへファイルをダウンロードする
        /// </summary>
        /// <param name="remoteDir"></param>
        /// <param name="localDir"></param>
        /// <param name="resultMessage"></param>
        /// <returns></returns>
        public bool DownloadMatchingFiles(
            string remoteDir,
            string localDir,
            out int downloadedFileCount,
            out string resultMessage,
            string pattern = "*.txt") {
            resultMessage = string.Empty;
            downloadedFileCount = 0;
            // Empty directories fall back to ".": the login directory on the server and the
            // current directory locally.
            if (string.IsNullOrEmpty(remoteDir)) remoteDir = ".";
            if (string.IsNullOrEmpty(localDir)) localDir = ".";

            // localDirの存在確認
            if (!Directory.Exists(localDir)) {
                resultMessage = $"ダウンロード先のローカルフォルダが存在しません。[ローカルフォルダ:{localDir}]";
                return false;
            }

            try {
                PrivateKeyFile privateKey;
                if (!string.IsNullOrEmpty(_passPhrase)) {
                    privateKey = new PrivateKeyFile(_privateKeyPath, _passPhrase);
                } else {
                    privateKey = new PrivateKeyFile(_privateKeyPath);
                }
                var keyFiles = new[] { privateKey };

                using (var client = new SftpClient(_host, _port, _username, keyFiles)) {
                    client.HostKeyReceived += CheckHostKey;
                    client.Connect();

                    // ListDirectory also returns "." and ".." and subfolders, and the IsDirectory
                    // test drops them. The query is lazy and runs during the foreach while the
                    // session is open.
                    var files = client.ListDirectory(remoteDir)
                        .Where(f => !f.IsDirectory &&　StringUxer.WildcardMatch(f.Name,pattern));

                    foreach (var file in files) {
                        // file.Name is the bare remote name, so each file lands directly in
                        // localDir and replaces any local file of the same name. file.FullName
                        // gives the server path to download.
                        var localPath = Path.Combine(localDir, file.Name);
                        using (var fs = new FileStream(localPath, FileMode.Create)) {
                            client.DownloadFile(file.FullName, fs);
                            Console.WriteLine($"1ファイルダウンロードしました。[ファイル名:{file.Name}]");
                            // Counted only after DownloadFile returns. If an exception occurs, the
                            // count still holds the files already finished even though the method
                            // returns false.
                            downloadedFileCount += 1;
                        }
                    }

                    client.Disconnect();
                }

                return true;
            }catch (Exception ex) {
                resultMessage = $"SFTPのダウンロード（DownloadMatchingFiles）でエラーが発生しました。[エラー内容：{ex.Message}]";
                return false;
            }
        }

        public bool DeleteMatchingFiles(string remoteDir,out int deletedFileCount, out string resultMessage, string pattern = "*.txt") {
            deletedFileCount = 0;
            resultMessage = string.Empty;
            // An empty remoteDir means the login directory.
            if (string.IsNullOrEmpty(remoteDir)) remoteDir = ".";
            try {
                var privateKey = new PrivateKeyFile(_privateKeyPath, _passPhrase);
                var keyFiles = new[] { privateKey };


                using (var client = new SftpClient(_host, _port, _username, keyFiles)) {
                    client.HostKeyReceived += CheckHostKey;
                    client.Connect();

                    // Same listing and pattern filter as DownloadMatchingFiles, so the same
                    // pattern selects the same files there.
                    var files = client.ListDirectory(remoteDir)
                        .Where(f => !f.IsDirectory && StringUxer.WildcardMatch(f.Name, pattern));

                    foreach (var file in files) {
                        // The path is built from remoteDir and the name with
                        // PathUxer.CombineUnixPath rather than taken from file.FullName.
                        var targetFilePath = PathUxer.CombineUnixPath(remoteDir, file.Name);
                        client.DeleteFile(targetFilePath);
                        // Counted after each delete succeeds. A failure stops the loop with
                        // earlier files already removed and counted.
                        deletedFileCount += 1;
                    }

                    client.Disconnect();
                }
                return true;
            } catch (Exception ex) {
                resultMessage = $"SFTPのファイル削除でエラーが発生しました。[エラー内容：{ex.Message}]";
                return false;
            }
        }
    }
}
