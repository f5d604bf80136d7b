/*
 * Checks IniHelper against the Settings.ini it creates in a WorkFolder when given a null path:
 * values round-trip, section and key names match without regard to case, and the file stays
 * Shift_JIS text that IniReaderUxer can read back.
 */
using System.Collections.Generic;
using TelviVia.Ini;
using Xunit;

namespace TelviVia.Tests
{
    public class IniTests
    {
        [Fact]
        public void IniHelperWritesAndReadsBackTheRealFile()
        {
            using (var work = new WorkFolder())
            {
                Assert.True(IniHelper.WriteValue(null, "画面", "タイトル", "売上一覧"));
                Assert.True(IniHelper.WriteValue(null, "画面", "Width", "640"));
                Assert.True(IniHelper.WriteValue(null, "Other", "Flag", "True"));
                // Lower-case width rewrites the existing Width entry in place; the final text
                // shows the key keeps its first spelling and its position.
                Assert.True(IniHelper.WriteValue(null, "画面", "width", "800"));

                Assert.Equal("売上一覧", IniHelper.ReadValue(null, "画面", "タイトル"));
                Assert.Equal("800", IniHelper.ReadValue(null, "画面", "Width"));
                Assert.True(IniHelper.ReadBoolValue(null, "other", "FLAG"));
                Assert.Equal("既定", IniHelper.ReadValue(null, "画面", "Missing", "既定"));
                // A file that does not exist yields the default.
                Assert.Equal("既定", IniHelper.ReadValue(@".\NoSuchFile.ini", "画面", "Width", "既定"));

                // the file is Shift_JIS text, and the rewritten key kept its line
                var section = IniReaderUxer.ReadSection(work.PathOf("Settings.ini"), "画面");
                Assert.Equal(new Dictionary<string, string> { { "タイトル", "売上一覧" }, { "Width", "800" } }, section);
                Assert.Equal("[画面]\r\nタイトル=売上一覧\r\nWidth=800\r\n[Other]\r\nFlag=True\r\n", work.Read("Settings.ini"));
            }
        }
    }
}
