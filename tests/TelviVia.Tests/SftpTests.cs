/*
 * Drives the batch program's Main end to end against an SFTP server whose connection details come
 * from TELVIVIA_TEST_SFTP_ environment variables. Each fact writes a Settings.ini with one step in
 * category Run, runs Main with that category, and checks the exit code and the resulting files.
 * RemotePath is a folder inside the work folder, so the server and the test see the same files.
 */
using System;
using System.IO;
using TelviVia.BatchApp;
using TelviVia.Encryption;
using Xunit;

namespace TelviVia.Tests
{
    /// <summary>
    /// The SFTP steps through the batch program, against the sshd that test.sh starts on loopback.
    /// </summary>
    public class SftpTests
    {
        /// <summary>
        /// Returns null when the variable is not set.
        /// </summary>
        private static string Env(string name) => Environment.GetEnvironmentVariable("TELVIVIA_TEST_SFTP_" + name);

        /// <summary>Settings.ini with one step in category Run, its section holding the server keys and these lines.</summary>
        private static void WriteStep(WorkFolder work, string step, string settings, string key = null, string port = null, string hostKey = null)
        {
            // Any override left null falls back to the environment value. The settings lines come
            // last, so a key repeated there, such as an empty RemotePath, takes the place of the
            // one above.
            work.WriteIni($@"[Run]
010={step}(S)
[S]
Host={Env("HOST")}
Port={port ?? Env("PORT")}
UserName={Env("USER")}
PrivateKeyFilePath={key ?? Env("KEY")}
HostKeyFingerprint={hostKey ?? Env("HOSTKEY")}
RemotePath={work.PathOf("remote")}
{settings}");
        }

        [Fact]
        public void UploadSendsMatchingFiles()
        {
            using (var work = new WorkFolder())
            {
                Directory.CreateDirectory(work.PathOf("remote"));
                work.Write("out/a.csv", "a");
                work.Write("out/b.csv", "b");
                work.Write("out/c.txt", "c");
                // Only names matching the pattern are sent, so c.txt stays behind.
                WriteStep(work, "SFTPUpload", "InFolderPath=.\\out\nFileNamePatterns=*.csv");
                Assert.Equal(0, Program.Main(new[] { "Run" }));
                Assert.Equal(new[] { "a.csv", "b.csv" }, work.Files("remote"));
                // The uploaded file keeps its content.
                Assert.Equal("b", File.ReadAllText(work.PathOf("remote/b.csv")));
            }
        }

        [Fact]
        public void DownloadFetchesMatchingFiles()
        {
            using (var work = new WorkFolder())
            {
                work.Write("remote/a.csv", "a");
                work.Write("remote/B.CSV", "b");
                work.Write("remote/c.txt", "c");
                // Matching ignores case, so B.CSV is fetched, while the folder named sub.csv is
                // not.
                Directory.CreateDirectory(work.PathOf("remote/sub.csv"));
                Directory.CreateDirectory(work.PathOf("in"));
                WriteStep(work, "SFTPDownload", "OutFolderPath=.\\in\nFileNamePatterns=*.csv");
                Assert.Equal(0, Program.Main(new[] { "Run" }));
                Assert.Equal(new[] { "B.CSV", "a.csv" }, work.Files("in"));
                Assert.Equal("a", File.ReadAllText(work.PathOf("in/a.csv")));
            }
        }

        [Fact]
        public void DeleteRemovesMatchingRemoteFiles()
        {
            using (var work = new WorkFolder())
            {
                work.Write("remote/a.csv", "a");
                work.Write("remote/b.csv", "b");
                work.Write("remote/c.txt", "c");
                WriteStep(work, "SFTPDelete", "FileNamePatterns=*.csv");
                Assert.Equal(0, Program.Main(new[] { "Run" }));
                Assert.Equal(new[] { "c.txt" }, work.Files("remote"));

                // an empty RemotePath is the login folder, as for upload and download
                var loginFile = Path.Combine(Env("HOME"), "x.csv");
                File.WriteAllText(loginFile, "x");
                WriteStep(work, "SFTPDelete", "RemotePath=\nFileNamePatterns=x.csv");
                Assert.Equal(0, Program.Main(new[] { "Run" }));
                Assert.False(File.Exists(loginFile));
            }
        }

        [Fact]
        public void NoHostSkipsAndRefusedConnectionFails()
        {
            using (var work = new WorkFolder())
            {
                // With no Host in the section, both steps are passed over and Main returns 0, even
                // though the input folder does not exist.
                work.WriteIni("[Run]\n010=SFTPUpload(S)\n020=SFTPDownload(S)\n[S]\nInFolderPath=.\\nowhere\n");
                Assert.Equal(0, Program.Main(new[] { "Run" }));

                Directory.CreateDirectory(work.PathOf("out"));
                // A connection to port 1 is refused, and Main returns -23.
                WriteStep(work, "SFTPUpload", "InFolderPath=.\\out", port: "1");
                Assert.Equal(-23, Program.Main(new[] { "Run" }));

                // a server whose host key is not the one set is refused
                WriteStep(work, "SFTPUpload", "InFolderPath=.\\out", hostKey: "SHA256:AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA");
                Assert.Equal(-23, Program.Main(new[] { "Run" }));
            }
        }

        [Fact]
        public void EncryptedPassPhraseOpensItsKey()
        {
            using (var work = new WorkFolder())
            {
                Directory.CreateDirectory(work.PathOf("remote"));
                work.Write("out/a.csv", "a");
                // The passphrase is stored encrypted with the default password, and the step must
                // decrypt it before it can open the key.
                Assert.True(SimpleEncryptUxer.Encrypt(Env("PASSPHRASE"), out string encrypted, out _));
                WriteStep(work, "SFTPUpload", $"PassPhrase={encrypted}\nInFolderPath=.\\out\nFileNamePatterns=*.csv", key: Env("KEY_PP"));
                Assert.Equal(0, Program.Main(new[] { "Run" }));
                Assert.Equal(new[] { "a.csv" }, work.Files("remote"));

                // the same key without its passphrase does not open
                WriteStep(work, "SFTPUpload", "InFolderPath=.\\out", key: Env("KEY_PP"));
                Assert.Equal(-23, Program.Main(new[] { "Run" }));
            }
        }
    }
}
