/*
 * Calls library helpers directly, one fact per area: INI reading and references, CSV and file
 * utilities, JSON settings files, Excel addresses, name filters, start and end dates,
 * SimpleEncryptUxer and the UI test mode loader. Facts that use files run inside a WorkFolder. The
 * date and test-mode facts change static state, and the date fact restores it in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Newtonsoft.Json.Linq;
using TelviVia.AutoTest.Core;
using TelviVia.AutoTest.Script.Parse.Function;
using TelviVia.AutoTest.Script.Storage;
using TelviVia.Batch.Commons;
using TelviVia.Commons;
using TelviVia.Encryption;
using TelviVia.Exchange.Interfaces;
using TelviVia.InBox;
using TelviVia.Ini;
using TelviVia.IO.Excel;
using TelviVia.IO.File;
using Xunit;

namespace TelviVia.Tests
{
    /// <summary>
    /// Library calls that no step or screen covers.
    /// </summary>
    public class LibraryTests
    {
        [Fact]
        public void IniReadersResolveReferencesUpToTheDepthLimit()
        {
            using (var work = new WorkFolder())
            {
                // Db.Host is padded and ;Port=1 is a comment. App chains C through H to probe the
                // lookup depth, G names an absent section, and =empty has an empty key.
                work.WriteIni("[Db]\nHost = db.local \n;Port=1\nName={[Db]Host}\n[App]\nA={[Db]Host}\nB=x{[Db]Host}\nC={[App]D}\nD={[App]E}\nE={[App]F}\nF={[App]H}\nH=end\nG={[None]K}\n=empty\n");
                var db = IniReaderUxer.ReadSection(work.PathOf("Settings.ini"), "Db");
                // ReadSection trims, skips comments and leaves references as written.
                Assert.Equal(new Dictionary<string, string> { { "Host", "db.local" }, { "Name", "{[Db]Host}" } }, db);

                var app = IniReferenceResolveUxer.ReadSectionWithReference(work.PathOf("Settings.ini"), "App");
                Assert.Equal("db.local", app["A"]);
                // Only a value that is wholly one reference is replaced.
                Assert.Equal("x{[Db]Host}", app["B"]);
                // At most three lookups are followed: D goes {[App]E}, {[App]F}, {[App]H}, end,
                // while C, one link further back, stops at {[App]H}.
                Assert.Equal("{[App]H}", app["C"]);
                Assert.Equal("end", app["D"]);
                // A reference to an absent section is kept as written.
                Assert.Equal("{[None]K}", app["G"]);
                Assert.Equal("empty", app[""]);
                Assert.Empty(IniReferenceResolveUxer.ReadSectionWithReference(work.PathOf("Settings.ini"), "Missing"));
                Assert.True(IniReaderUxer.IsEmptyByIniDic(app, "Nothing"));
            }
        }

        /// <summary>
        /// CsvHeader also gives the column names that each imported record is keyed by.
        /// </summary>
        private class Row : ICsvExportableUxer
        {
            public string A, B;
            public string CsvHeader => "a,b";
            public string ToCsvLine() => CsvUxer.Join(A, B);
        }

        [Fact]
        public void CsvFileAndPathHelpersDoWhatTheySay()
        {
            using (var work = new WorkFolder())
            {
                var csv = work.PathOf("rows.csv");
                // Commas, quotes and a null field must survive the Shift_JIS round trip; the null
                // comes back as an empty string.
                Assert.True(CsvUxer.ExportToCsv(new List<Row> { new Row { A = "1, \"one\"", B = "x\"" }, new Row { A = "2", B = null } }, csv, out _, EncodingUxer.EncodingType.ShiftJis));
                Assert.True(CsvUxer.ImportFromCsv(csv, out var records, out _, EncodingUxer.EncodingType.ShiftJis));
                Assert.Equal(new[] { "1, \"one\"|x\"", "2|" }, records.Select(r => r["a"] + "|" + r["b"]));
                work.Write("bad.csv", "a,b\n1,2,3\n");
                Assert.False(CsvUxer.ImportFromCsv(work.PathOf("bad.csv"), out _, out string message));
                Assert.Contains("行番号:2", message);
                // Blank lines are skipped, a lone key maps to an empty value, a third field is
                // ignored and the last repeat wins, so k1 ends as v3.
                work.Write("dic.csv", "k1,v1\n\nk2\nk1,v3,x\n");
                Assert.True(CsvUxer.TryGetDictionaryFromCsv(work.PathOf("dic.csv"), out var dic, out _));
                Assert.Equal(new Dictionary<string, string> { { "k1", "v3" }, { "k2", "" } }, dic);

                for (int i = 1; i <= 3; i++)
                {
                    work.Write($"f/{i}.tmp", "x");
                    File.SetLastWriteTime(work.PathOf($"f/{i}.tmp"), new DateTime(2026, 1, i));
                }
                work.Write("f/keep.txt", "x");
                var touched = new List<string>();
                // Times and names rise together. The default order is descending, keep.txt is
                // filtered out, and skip: 1 passes over 3.tmp.
                Assert.True(FileUxer.TryApplyActionToFiles<DateTime>(work.PathOf("f"), f => f.Extension == ".tmp", f => touched.Add(f.Name), out int count, out _, skip: 1));
                Assert.Equal(new[] { "2.tmp", "1.tmp" }, touched);
                // A null filter passes every file, here in ascending name order; Skip(2) drops the
                // two names from the call above.
                Assert.True(FileUxer.TryApplyActionToFiles<string>(work.PathOf("f"), null, f => touched.Add(f.Name), out count, out _, isDescending: false, sortKey: f => f.Name));
                Assert.Equal(new[] { "1.tmp", "2.tmp", "3.tmp", "keep.txt" }, touched.Skip(2));
                // A missing folder gives false rather than an exception, here and for
                // TryDeletePatternFiles.
                Assert.False(FileUxer.TryApplyActionToFiles<DateTime>(work.PathOf("none"), null, f => { }, out _, out _));
                Assert.True(FileUxer.TryDeletePatternFiles(work.PathOf("f"), "*.tmp", out count, out _));
                Assert.Equal(3, count);
                Assert.Equal(new[] { "keep.txt" }, work.Files("f"));
                Assert.False(FileUxer.TryDeletePatternFiles(work.PathOf("none"), "*", out _, out _));
                // The first format goes before the name, the second before the extension.
                Assert.Equal("20250812120744test_0812.txt", FileUxer.GetTimestampedFileName("test.txt", new DateTime(2025, 8, 12, 12, 7, 44), "yyyyMMddHHmmss", "_MMdd"));

                // The current time in the given format is prefixed and .txt appended, so the
                // expected value is built from DateTime.Now.
                var stamped = PathUxer.CreateFullPathEx(work.PathOf("f"), "log", "yyyy");
                Assert.Equal(Path.Combine(work.PathOf("f"), DateTime.Now.Year + "log.txt"), stamped);
                // The join always has exactly one forward slash.
                Assert.Equal("/srv/data/a.csv", PathUxer.CombineUnixPath("/srv/data/", "/a.csv"));
                Assert.Equal("in/a.csv", PathUxer.CombineUnixPath("in", "a.csv"));
                // Names resolve beside the library assembly. A path that climbs out with .. is
                // refused, as is a file that is absent.
                Assert.True(PathUxer.TryResolveInAssemblyFolder("TelviVia.dll", out var found));
                Assert.True(File.Exists(found));
                Assert.False(PathUxer.TryResolveInAssemblyFolder("../TelviVia.dll", out _));
                Assert.False(PathUxer.TryResolveInAssemblyFolder("nothing.dll", out _));
            }
        }

        [Fact]
        public void JsonSettingsAreUpdatedWithABackupAndRead()
        {
            using (var work = new WorkFolder())
            {
                var path = work.Write("config.json", "{ \"test\": { \"db\": \"old\" }, \"count\": \"12\", \"flag\": true }");
                // A dotted key walks nested objects and creates the missing ones, as deep.er.limit
                // shows.
                JsonFileUxer.UpdateJsonKeyAtomic(path, "test.db", "new");
                JsonFileUxer.UpdateJsonKeyAtomic(path, "deep.er.limit", 42);

                Assert.True(JsonFileUxer.TryGetJsonString(path, "test.db", out var db));
                Assert.Equal("new", db);
                Assert.True(JsonFileUxer.TryGetJsonInt64(path, "deep.er.limit", out long limit));
                Assert.Equal(42, limit);
                // A numeric string reads as Int64, but a boolean does not read as a string.
                Assert.True(JsonFileUxer.TryGetJsonInt64(path, "count", out long count));
                Assert.Equal(12, count);
                Assert.False(JsonFileUxer.TryGetJsonString(path, "flag", out _));
                Assert.False(JsonFileUxer.TryGetJsonString(path, "missing", out _));
                // The stored value is returned when it converts to the default's type, otherwise
                // the default, as "new" to int shows.
                Assert.True(JsonFileUxer.GetJsonKeyOrDefault(path, "flag", false));
                Assert.Equal(7, JsonFileUxer.GetJsonKeyOrDefault(path, "test.db", 7));
                Assert.False(JsonFileUxer.TryGetJsonKey(work.PathOf("none.json"), "a", out _));
                // A malformed path gives false; a bracketed one that finds nothing gives the
                // default.
                Assert.False(JsonFileUxer.TryGetJsonKey(path, "db[", out _));
                Assert.Equal(9, JsonFileUxer.GetJsonKeyOrDefault(path, "db[x]", 9));
                // Setting a child beneath a string value throws instead of replacing it.
                Assert.Throws<InvalidOperationException>(() => JsonFileUxer.UpdateJsonKeyAtomic(path, "test.db.x", 1));

                // the newest backup (one per second) holds the file as it was before the last update
                var backup = Directory.GetFiles(work.Root, "config.json_*.bak").OrderBy(f => f).Last();
                var before = JObject.Parse(File.ReadAllText(backup));
                // test.db is already new and deep is absent, so the update that threw wrote no
                // backup after this one.
                Assert.Equal("new", (string)before["test"]["db"]);
                Assert.Null(before["deep"]);
                Assert.False(File.Exists(work.PathOf(".tmp_config.json")));
            }
        }

        [Fact]
        public void ExcelHelpersFollowMergedCellsAndA1Rules()
        {
            using (var book = new XLWorkbook())
            {
                var sheet = book.Worksheets.Add("S");
                sheet.Cell("B2").Value = "merged";
                sheet.Range("B2:D3").Merge();
                // An address anywhere in a merged range, by name or by row and column, resolves to
                // the range's top-left cell.
                Assert.Equal("B2", XlUxer.GCell(sheet, "C3").Address.ToString());
                Assert.Equal("merged", XlUxer.GCell(sheet, 3, 4).GetString());
                Assert.Equal("E5", XlUxer.GCell(sheet, "E5").Address.ToString());
            }
            Assert.True(XlUxer.TryValidateA1CellAddress("ab12", out var address));
            Assert.Equal("AB12", address);
            Assert.False(XlUxer.TryValidateA1CellAddress("A0", out _));
            // Columns count in base 26 from A as 1: AB is 1×26+2 = 28, and XFD is the last, 16384.
            // Anything past it, or holding digits, gives int.MinValue.
            Assert.Equal((28, 16384, int.MinValue, int.MinValue), (XlUxer.GetColNo("ab"), XlUxer.GetColNo("XFD"), XlUxer.GetColNo("XFE"), XlUxer.GetColNo("A1")));

            // Case is ignored, and the bounds are column XFD and row 1048576.
            Assert.True(ExcelCellValidatorUxer.IsValidA1Format("xfd1048576"));
            Assert.False(ExcelCellValidatorUxer.IsValidA1Format("XFE1"));
            Assert.False(ExcelCellValidatorUxer.IsValidA1Format("A1048577"));
            Assert.False(ExcelCellValidatorUxer.IsValidA1Format(" "));
            Assert.Equal(16384, ExcelCellValidatorUxer.ColumnNameToNumber("XFD"));

            // 27 becomes AA after one run of A to Z; 0 lies outside the 1-based range.
            Assert.Equal(new[] { "A", "Z", "AA", "AB", "XFD" }, new[] { 1, 26, 27, 28, 16384 }.Select(ExcelColumnHelperUxer.GetExcelColumnLetter));
            Assert.Throws<ArgumentOutOfRangeException>(() => ExcelColumnHelperUxer.GetExcelColumnLetter(0));
        }

        [Fact]
        public void FiltersLetIncludesWinOverExcludes()
        {
            var names = new[] { "Line1", "Line2", "Sheet_A", "Sheet_B", "集計" };
            // The first list includes and the second excludes. Line1 is in both and passes, and
            // once includes exist, unlisted names are dropped.
            var lines = new LineFilterUxer(new[] { "Line1" }, new[] { "Line1", "Line2" });
            Assert.Equal(new[] { "Line1" }, lines.ApplyFilter(names));
            // With no includes, only the exclusions are removed.
            lines = new LineFilterUxer(null, new[] { "Line2" });
            Assert.Equal(new[] { "Line1", "Sheet_A", "Sheet_B", "集計" }, lines.ApplyFilter(names));
            Assert.False(lines.CanPass("Line2"));
            Assert.False(new LineFilterUxer(null, null).HasAnyPass(new string[0]));

            // Patterns take * and ? and ignore case, so sheet_? matches Sheet_A despite its
            // exclusion.
            var sheets = new SheetFilterUxer(new[] { "sheet_?", "Sheet*" }, new[] { "Sheet_A" });
            Assert.Equal(new[] { "Sheet_A", "Sheet_B" }, sheets.ApplyFilter(names));
            // 集? matches the two characters of 集計.
            sheets = new SheetFilterUxer(null, new[] { "Line*", "集?" });
            Assert.Equal(new[] { "Sheet_A", "Sheet_B" }, sheets.ApplyFilter(names));
            Assert.True(sheets.CanPass("Sheet_C"));
            Assert.False(sheets.HasAnyPass(new[] { "Line9", "集計" }));
        }

        [Fact]
        public void StartAndEndDatesComeFromTheArgumentOrTheOffsets()
        {
            var ini = new Dictionary<string, string> { { "DaysToStartOffset", "-1" }, { "DaysToEndOffset", "6" } };
            try
            {
                // With no date argument, the start is today plus DaysToStartOffset. A missing key
                // counts as zero, and a non-numeric value fails.
                VariableUxer.Args = new List<string> { "Daily" };
                Assert.True(CommonUxer.TryGetStartDate(ini, out var start, out _));
                Assert.Equal(DateTime.Today.AddDays(-1), start);
                Assert.True(CommonUxer.TryGetStartDate(new Dictionary<string, string>(), out start, out _));
                Assert.Equal(DateTime.Today, start);
                Assert.False(CommonUxer.TryGetStartDate(new Dictionary<string, string> { { "DaysToStartOffset", "x" } }, out _, out _));

                // A /yyyy/MM/dd argument is the start itself, and the start offset is not applied.
                VariableUxer.Args = new List<string> { "Daily", "/2026/12/10" };
                Assert.True(CommonUxer.TryGetStartDate(ini, out start, out _));
                Assert.Equal(new DateTime(2026, 12, 10), start);
                // The end is the start plus DaysToEndOffset, so day 10 plus 6 gives day 16. With
                // no key the end is null and the call still succeeds.
                Assert.True(CommonUxer.TryGetEndDate(ini, start, out var end, out _));
                Assert.Equal(new DateTime(2026, 12, 16), end);
                Assert.True(CommonUxer.TryGetEndDate(new Dictionary<string, string>(), start, out end, out _));
                Assert.Null(end);
                Assert.False(CommonUxer.TryGetEndDate(new Dictionary<string, string> { { "DaysToEndOffset", "x" } }, start, out _, out _));

                // For a hyphenated date, the message repeats the arguments joined by commas.
                VariableUxer.Args = new List<string> { "Daily", "/2026-12-10" };
                Assert.False(CommonUxer.TryGetStartDate(ini, out _, out string message));
                Assert.Contains("Daily,/2026-12-10", message);
            }
            finally
            {
                // Args is static, so it is reset even when an assertion fails.
                VariableUxer.Args = new List<string>();
            }
        }

        [Fact]
        public void SimpleEncryptRoundTripsAndRefusesAWrongPassword()
        {
            Assert.True(SimpleEncryptUxer.Encrypt("秘密のパスフレーズ", out var encrypted, out _, "pw"));
            Assert.True(SimpleEncryptUxer.Decrypt(encrypted, out var plain, out _, "pw"));
            Assert.Equal("秘密のパスフレーズ", plain);
            // A different password fails with a message, as does the default one that is used when
            // none is given.
            Assert.False(SimpleEncryptUxer.Decrypt(encrypted, out _, out var message, "other"));
            Assert.NotEmpty(message);
            Assert.False(SimpleEncryptUxer.Decrypt(encrypted, out _, out _));
            Assert.False(SimpleEncryptUxer.Decrypt("not base64!", out _, out _));
            Assert.True(SimpleEncryptUxer.Encrypt("x", out encrypted, out _));
            // Encrypt without a password uses FixedPassword.
            Assert.True(SimpleEncryptUxer.Decrypt(encrypted, out plain, out _, SimpleEncryptUxer.FixedPassword));
        }

        [Fact]
        public void UiTestModeLoadsAliasesAndScript()
        {
            using (var work = new WorkFolder())
            {
                // Arguments are split on commas without trimming, so the second keeps its space.
                // Text with no parentheses is refused.
                Assert.True(FunctionTryUxer.TryFunction("寝る(1000, 2)", out var name, out var args, out _));
                Assert.Equal("寝る", name);
                Assert.Equal(new List<string> { "1000", " 2" }, args);
                Assert.False(FunctionTryUxer.TryFunction("Sleep 1000", out _, out _, out _));

                // Each alias line adds a spelling to a known command, and a repeated key adds
                // several. Lines starting with ; or # are comments.
                work.Write("command_alias.ini", "; alias\n寝る=ねんね\nボタン押す=おす\nボタン押す=push\n", WorkFolder.ShiftJis);
                work.Write("test_script.ini", "# script\n010=ねんね(500)\n020=おす(OkButton)\n030=push()\n", WorkFolder.ShiftJis);
                // The flag may appear anywhere and in either case. Script commands are stored
                // under their command names.
                Assert.True(TestModeInitializerUxer.TryInitialize(new[] { "x", "--UITEST" }, out _));
                Assert.True(TestModeUxer.IsTestMode);
                var steps = TestScriptStorageUxer.StepInfo.StepList;
                Assert.Equal(new[] { "010 Sleep 500", "020 PushButton OkButton", "030 PushButton " },
                    steps.Select(s => $"{s.StepNo} {s.Command} {string.Join(",", s.Parameters)}"));

                // Each failure names its cause: a duplicated step number, an undefined command, or
                // an alias for an unknown command.
                work.Write("test_script.ini", "010=ねんね(1)\n010=おす(2)\n", WorkFolder.ShiftJis);
                Assert.False(TestModeInitializerUxer.TryInitialize(new[] { "--uitest" }, out var message));
                Assert.Contains("010", message);
                work.Write("test_script.ini", "010=ねる(1)\n", WorkFolder.ShiftJis);
                Assert.False(TestModeInitializerUxer.TryInitialize(new[] { "--uitest" }, out message));
                Assert.Contains("ねる", message);
                work.Write("command_alias.ini", "走る=はしる\n", WorkFolder.ShiftJis);
                Assert.False(TestModeInitializerUxer.TryInitialize(new[] { "--uitest" }, out message));
                Assert.Contains("走る", message);

                // Initializing without the flag turns test mode back off.
                Assert.True(TestModeInitializerUxer.TryInitialize(new string[0], out _));
                Assert.False(TestModeUxer.IsTestMode);
            }
        }
    }
}
