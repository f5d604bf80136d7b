/*
 * Runs Program.Main end to end inside a temporary WorkFolder and checks exit codes and the files
 * left behind. The batch tests write a settings file with numbered steps, then check step order,
 * per-pattern cleanup and how a failing step ends the run. The tool tests round-trip encryption,
 * split and merge, and namespace rewriting through the command-line switches.
 */
using System;
using System.IO;
using System.Linq;
using TelviVia.BatchApp;
using Xunit;

namespace TelviVia.Tests
{
    public class BatchTests
    {
        [Fact]
        public void CategoryRunsBackupCleanupAndDeleteInStepOrder()
        {
            using (var work = new WorkFolder())
            {
                work.Write(@"in/a.csv", "x");
                work.Write(@"in/b.txt", "y");
                for (int i = 1; i <= 4; i++)
                {
                    work.Write($"logs/{i}.log", "old");
                    // Distinct modification times give the cleanup a fixed order, with 4.log
                    // newest and 1.log oldest.
                    File.SetLastWriteTime(work.PathOf($"logs/{i}.log"), new DateTime(2026, 1, i));
                }
                // The keys are out of order and one line is commented out with a semicolon. The
                // asserts pass only if the steps run as 010 Backup, 020 Cleanup, 030 Delete and
                // the commented step is ignored.
                work.WriteIni(@"[Daily]
Title=日次
; 020=Delete(NotAStep)
030=Delete(Del)
010=Backup(Bk)
020=Cleanup(Cl)
[Bk]
FolderPath=.\in
FileNamePatterns=*.csv,*.txt
BackupFolderPath=.\backup
[Cl]
FolderPath=.\logs
FileNamePatterns=*.log
KeepCount=2
[Del]
FolderPath=.\in
FileNamePatterns=*.csv
");
                Assert.Equal(0, Program.Main(new[] { "Daily" }));

                // backup ran before delete: both files copied under time-stamped names
                var backups = work.Files("backup");
                Assert.Equal(2, backups.Length);
                // The length check proves that a.csv got a 14-character timestamp prefix.
                Assert.Contains(backups, n => n.Length == "yyyyMMddHHmmssa.csv".Length && n.EndsWith("a.csv"));
                Assert.Contains(backups, n => n.EndsWith("b.txt"));
                // KeepCount=2 leaves the two newest logs.
                Assert.Equal(new[] { "3.log", "4.log" }, work.Files("logs"));
                // Delete ran last, removing a.csv only after the backup had copied it.
                Assert.Equal(new[] { "b.txt" }, work.Files("in"));
            }
        }

        [Fact]
        public void FailingStepGivesItsCodeAndStopsTheRun()
        {
            using (var work = new WorkFolder())
            {
                work.Write("in/a.csv", "x");
                work.WriteIni(@"[Bad]
Title=失敗
010=Delete(Missing)
020=Delete(Del)
[Missing]
FolderPath=.\nowhere
FileNamePatterns=*.csv
[Del]
FolderPath=.\in
FileNamePatterns=*.csv
[Unknown]
010=Copy(Del)
[NoSection]
010=Delete()
[Backup]
010=Backup(NoSettings)
");
                // Step 010 points at a folder that does not exist, so the run returns that step's
                // exit code. Step 020 therefore never deletes a.csv, as the next assert checks.
                Assert.Equal(-13, Program.Main(new[] { "Bad" }));
                Assert.Equal(new[] { "a.csv" }, work.Files("in"));

                // Backup fails on a section without its three keys, and as a step failure its code
                // differs from the start-up failures below.
                Assert.Equal(-1, Program.Main(new[] { "Backup" }));
                // An unknown step name, a step without a section, a section absent from the file
                // and no arguments at all each end through Fail with one shared code.
                Assert.Equal(-24, Program.Main(new[] { "Unknown" }));
                Assert.Equal(-24, Program.Main(new[] { "NoSection" }));
                Assert.Equal(-24, Program.Main(new[] { "Empty" }));
                Assert.Equal(-24, Program.Main(new string[0]));
                // None of the failed runs touched the input.
                Assert.Equal(new[] { "a.csv" }, work.Files("in"));
            }
        }

        [Fact]
        public void NoSettingsFileEndsTheRun()
        {
            using (new WorkFolder())
            {
                // With no settings file, the run fails before any section is read.
                Assert.Equal(-24, Program.Main(new[] { "Daily" }));
            }
        }

        [Fact]
        public void EncFileThenDecFileGivesTheSameBytes()
        {
            using (var work = new WorkFolder())
            {
                // 5000 bytes of varied values, so the round trip has to preserve more than plain
                // text.
                var bytes = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
                File.WriteAllBytes(work.PathOf("data.bin"), bytes);
                Assert.Equal(0, Program.Main(new[] { "/encfile", "data.bin", "data.enc", "secret" }));
                Assert.Equal(0, Program.Main(new[] { "/decfile", "data.enc", "back.bin", "secret" }));
                Assert.Equal(bytes, File.ReadAllBytes(work.PathOf("back.bin")));

                // a wrong password writes nothing
                Program.Main(new[] { "/decfile", "data.enc", "wrong.bin", "other" });
                Assert.False(File.Exists(work.PathOf("wrong.bin")));

                // no password: the fixed default, and the default output names
                Assert.Equal(0, Program.Main(new[] { "/encfile", "data.bin" }));
                File.Move(work.PathOf("data.bin"), work.PathOf("orig.bin"));
                Assert.Equal(0, Program.Main(new[] { "/decfile", "data.bin.enc" }));
                Assert.Equal(bytes, File.ReadAllBytes(work.PathOf("data.bin")));
            }
        }

        [Fact]
        public void EncBigFileThenDecBigFileGivesTheSameBytes()
        {
            using (var work = new WorkFolder())
            {
                // 300000 bytes exercise the big-file switches with a larger input.
                var bytes = Enumerable.Range(0, 300000).Select(i => (byte)(i % 251)).ToArray();
                File.WriteAllBytes(work.PathOf("big.bin"), bytes);
                Assert.Equal(0, Program.Main(new[] { "/encbigfile", "big.bin", "big.enc" }));
                Assert.Equal(0, Program.Main(new[] { "/decbigfile", "big.enc", "back.bin" }));
                Assert.Equal(bytes, File.ReadAllBytes(work.PathOf("back.bin")));
            }
        }

        [Fact]
        public void FileSplitThenFileMergeRebuildsTheFile()
        {
            using (var work = new WorkFolder())
            {
                var bytes = Enumerable.Range(0, 2500).Select(i => (byte)i).ToArray();
                var path = work.PathOf("data.bin");
                File.WriteAllBytes(path, bytes);
                // Size 1 gives 1024-byte parts, so 2500 bytes split into 1024, 1024 and 452 bytes,
                // named .001 to .003.
                Assert.Equal(0, Program.Main(new[] { "/filesplit", path, "1" }));
                Assert.Equal(new[] { "data.bin", "data.bin.001", "data.bin.002", "data.bin.003" }, work.Files("."));
                Assert.Equal(1024, new FileInfo(path + ".001").Length);
                // The original is removed, so the merge has to rebuild it from the parts alone.
                File.Delete(path);
                Assert.Equal(0, Program.Main(new[] { "/filemerge", path }));
                Assert.Equal(bytes, File.ReadAllBytes(path));

                // a new split into fewer parts leaves none of the old ones to merge
                Assert.Equal(0, Program.Main(new[] { "/filesplit", path, "2" }));
                Assert.Equal(new[] { "data.bin", "data.bin.001", "data.bin.002" }, work.Files("."));
                Assert.Equal(0, Program.Main(new[] { "/filemerge", path }));
                Assert.Equal(bytes, File.ReadAllBytes(path));

                // a handled switch that fails never falls through to the batch run
                Assert.Equal(-24, Program.Main(new[] { "/filesplit", path, "ten" }));
            }
        }

        [Fact]
        public void NamespaceAdjusterMakesNamespacesFollowFolders()
        {
            using (var work = new WorkFolder())
            {
                // The root file should take the root namespace exactly, and the nested file should
                // take the root plus its folder names.
                work.Write("proj/Root.cs", "namespace Old\n{\n    class A { }\n}\n");
                work.Write("proj/Sub/Deep/B.cs", "namespace Old.Wrong\n{\n    class B { }\n}\n");
                Assert.Equal(0, Program.Main(new[] { "/namespaceadjuster", work.PathOf("proj"), "My.App" }));
                Assert.StartsWith("namespace My.App\n", File.ReadAllText(work.PathOf("proj/Root.cs")));
                Assert.StartsWith("namespace My.App.Sub.Deep\n", File.ReadAllText(work.PathOf("proj/Sub/Deep/B.cs")));

                // a root given with a trailing separator
                Assert.Equal(0, Program.Main(new[] { "/namespaceadjuster", work.PathOf("proj") + Path.DirectorySeparatorChar, "Other" }));
                Assert.StartsWith("namespace Other\n", File.ReadAllText(work.PathOf("proj/Root.cs")));
                Assert.StartsWith("namespace Other.Sub.Deep\n", File.ReadAllText(work.PathOf("proj/Sub/Deep/B.cs")));
            }
        }
    }
}
