/*
 * Reads a Shift_JIS INI file in which each line pairs a command display name with an alias, checks
 * every display name against CommandTranslatorUxer, and builds an alias-to-command dictionary.
 * Failures come back as false plus a message instead of as an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using TelviVia.AutoTest.Command.Definition;
using TelviVia.AutoTest.Command.Translator;

namespace TelviVia.AutoTest.Command.Alias.Ini
{
    public static class IniReaderUxer
    {
        /// <summary>
        /// エイリアス設定ファイル（INIフォーマット）の読込。発生するエラーを判定に使います。
        /// </summary>
        /// <param name="iniFilePath">エイリアス定義設定ファイルのフルパス</param>
        /// <param name="dic">呼んだ内容を格納するパラメタ</param>
        /// <param name="resultMessage">エラー時のメッセージを格納するパラメタ</param>
        /// <returns></returns>
        public static bool Try(string iniFilePath, out Dictionary<string, CommandEnumUxer.Command> dic, out string resultMessage)
        {
            // 呼出しエラー時の同音を作成。
            dic = new Dictionary<string, CommandEnumUxer.Command>();
            // On any false return, dic is still a dictionary, either empty or holding the aliases
            // read before the failing line, and never null.
            resultMessage = string.Empty;

            // 例外の可能性。
            try
            {
                // エラー確認（ファイルが無い）。
                if (!File.Exists(iniFilePath))
                {
                    resultMessage = $"エイリアスファイルが存在しません。";
                    return false;
                }

                // エラー起こらない前提。
                var lines = File.ReadAllLines(iniFilePath, Encoding.GetEncoding("shift_jis"));
                // The comment and blank checks look at the raw line, so a line with leading spaces
                // before # or ; is not treated as a comment.
                foreach (var line in lines)
                {
                    // 行頭がセミコロン「;」、ハッシュ「#」、空行、用空白は無視。
                    if (line.StartsWith("#") || line.StartsWith(";") || string.IsNullOrWhiteSpace(line))
                    {
                        continue;
                    }

                    // Splitting on every '=' means a line with no '=' (such as a [section] header)
                    // or with more than one is skipped without an error.
                    var parts = line.Split(new[] { '=' });
                    if (parts.Length == 2)
                    {
                        var command = parts[0].Trim();
                        var alias = parts[1].Trim();
                        if (!CommandTranslatorUxer.TryTranslate(command, out var cEnum))
                        {
                            resultMessage = $"エイリアスファイルでコマンド名が不正です。[コマンド名:{command}]";
                            return false;
                        }
                        // The left side names the command and the right side is the alias key, so
                        // the line 寝る = nap stores nap mapped to Sleep; a repeated alias keeps the
                        // command from its last line.
                        dic[alias] = cEnum;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                resultMessage = $"エイリアスロードに失敗しました。[エラー内容:{e.Message}]";
                return false;
            }
        }
    }
}
