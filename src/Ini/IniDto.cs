/*
 * Reads and writes INI values through the Windows profile API, with typed wrappers for bool and
 * date values and a dialog for picking an INI file. ReadValue first looks in IniList, an in-memory
 * list of section/key/value entries, and reads the file only when no entry matches. An empty path
 * falls back to INI_PATH for both reading and writing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using TelviVia.Ini;

namespace TelviVia.Ini {
    /// <summary>
    /// One entry of IniHelper.IniList. ReadValue matches Section and Key exactly.
    /// </summary>
    public class IniDto {
        public string Section { get; set; } = string.Empty;
        public string Key { get; set; } = string.Empty;
        public string Value { get; set; } = string.Empty;
    }

    /// <summary>
    /// Ini取り込みヘルパ
    /// </summary>
    public static class IniHelper {

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, int nSize, string lpFileName);
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern bool WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFileName);

        //------------------------------------------------------------------
        public static List<IniDto> IniList = new List<IniDto>();
        //-------------------------------


        public static string ReadValue(string iniPath, string section, string key, string defaultValue = "") {
            // A list entry with the same section and key wins over the file whatever iniPath is.
            // WriteValue does not touch the list, so after a write ReadValue keeps returning the
            // list entry.
            var value = IniList.FirstOrDefault(m => m.Section == section && m.Key == key)?.Value;
            if (value != null) return value;


            if (string.IsNullOrEmpty(iniPath)) iniPath = INI_PATH;
            // The buffer holds 1024 characters, and the API cuts longer values to fit. A missing
            // key yields defaultValue from the API, and an empty stored value is also replaced by
            // defaultValue.
            var sb = new StringBuilder(1024);
            GetPrivateProfileString(section, key, defaultValue, sb, sb.Capacity, iniPath);
            var rtn = sb.ToString();
            rtn = string.IsNullOrEmpty(rtn) ? defaultValue : rtn;
            return rtn;
        }
        public static bool ReadBoolValue(string iniPath, string section, string key, bool defaultValue = false) {
            var value = ReadValue(iniPath, section, key, defaultValue.ToString());
            // bool.TryParse accepts only "True" or "False" in any case, so "1" or "yes" falls back
            // to defaultValue.
            return bool.TryParse(value, out var b) ? b : defaultValue;
        }

        public static DateTime ReadDateValue(string iniPath, string section, string key, DateTime? defaultDate = null) {
            // With no default given, DateTime.MinValue is used. Text that DateTime.TryParse cannot
            // read returns defValue with its time of day intact.
            var defValue = defaultDate ?? DateTime.MinValue;
            var value = ReadValue(iniPath, section, key, defValue.ToString("yyyy/MM/dd"));
            return DateTime.TryParse(value, out var b) ? b : defValue;
        }

        public static bool WriteValue(string iniPath, string section, string key, string value) {
            if (string.IsNullOrEmpty(iniPath)) iniPath = INI_PATH;
            // Returns the API's success flag. The IniList entries are left unchanged.
            return WritePrivateProfileString(section, key, value, iniPath);
        }
        public static bool WriteBoolValue(string iniPath, string section, string key, bool value) {
            return WriteValue(iniPath, section, key, value.ToString());
        }
        public static bool WriteDateValue(string iniPath, string section, string key, DateTime value) {
            // Only the date part is written, so the time of day is lost and ReadDateValue returns
            // midnight.
            return WriteValue(iniPath, section, key, value.ToString("yyyy/MM/dd"));
        }


        public const string INI_PATH = @".\Settings.ini";

        /// <summary>
        /// Iniファイルを開く
        /// </summary>
        /// <returns>フルパスのファイルパス</returns>
        public static string OpenIni(string initialFolderPath = "") {
            using (var fd = new OpenFileDialog()) {
                fd.Multiselect = false;
                fd.Title = "Settings.ini ファイルを選択してください。";
                fd.AddExtension = true;
                fd.CheckFileExists = true;
                fd.CheckPathExists = true;
                fd.RestoreDirectory = true;
                fd.Filter = "設定ファイル(*.ini)|*.ini";
                if (!string.IsNullOrEmpty(initialFolderPath)) {
                    fd.InitialDirectory = initialFolderPath;
                }

                // Returns an empty string on cancel. Otherwise CheckFileExists ensures the
                // returned full path names an existing file.
                if (fd.ShowDialog() == DialogResult.Cancel) return string.Empty;
                return fd.FileName;
            }

        }
    }


}
