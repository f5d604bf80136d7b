/*
 * Deletes all but the newest KeepCount files for each wildcard pattern in a folder, reading its
 * settings from an INI section dictionary. Each pattern is a separate pass through
 * FileUxer.TryApplyActionToFiles with skip set to KeepCount, and each pass logs its own delete
 * count.
 */
using System;
using System.Collections.Generic;
using TelviVia.Commons;
using TelviVia.IO.File;

namespace TelviVia.Cleanup
{
    /// <summary>
    /// パターンにマッチする古いファイルの削除
    /// </summary>
    public static class FileCleanupUxer
    {
        /// <summary>
        /// FolderPathでFileNamePatterns（カンマ区切り）のパターン毎に、更新日時の新しいKeepCount件を残して削除する。
        /// </summary>
        public static bool TryFileCleanupByDic(Dictionary<string, string> iniDic, out string resultMessage)
        {
            resultMessage = string.Empty;
            string folderPath = iniDic.GetValueOrDefault("FolderPath", string.Empty);
            string fileNamePatterns = iniDic.GetValueOrDefault("FileNamePatterns", string.Empty);
            if (string.IsNullOrEmpty(fileNamePatterns))
            {
                resultMessage = "設定ファイルのファイル名パターンが指定されていません。[キー:FileNamePatterns]";
                return false;
            }
            string keepCountStr = iniDic.GetValueOrDefault("KeepCount", string.Empty);
            // KeepCount must parse as an integer of zero or more; a missing key gives an empty
            // string and fails here.
            if (!int.TryParse(keepCountStr, out int keepCount) || keepCount < 0)
            {
                resultMessage = "設定ファイルの保持件数が未指定または不正です。[キー:KeepCount,値:" + keepCountStr + "]";
                return false;
            }

            // Patterns run one by one, so KeepCount applies per pattern. With four .log files and
            // KeepCount 2, BatchTests expects 1.log and 2.log deleted and 3.log and 4.log kept.
            foreach (var pattern in fileNamePatterns.Split(','))
            {
                if (!FileUxer.TryApplyActionToFiles<DateTime>(folderPath,
                                                              f => StringUxer.WildcardMatch(f.Name, pattern.Trim()),
                                                              f => f.Delete(),
                                                              out int deleteCount,
                                                              out resultMessage,
                                                              "削除",
                                                              skip: keepCount))
                {
                    // Files deleted by earlier patterns stay deleted when a later pattern fails.
                    return false;
                }
                LoggerUxer.Info($"[ファイル名パターン:{pattern},保持件数:{keepCount},削除件数:{deleteCount}]");
            }
            return true;
        }
    }
}
