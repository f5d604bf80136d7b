/*
 * Copies every file in a folder that matches any of several wildcard patterns into a backup folder
 * under a time-stamped name. Settings come from an INI section dictionary, and
 * FileUxer.TryApplyActionToFiles walks the folder and counts the files. The number of files copied
 * is logged only on success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TelviVia.Commons;
using TelviVia.IO.File;

namespace TelviVia.Backup
{
    /// <summary>
    /// パターンにマッチするファイルのバックアップ
    /// </summary>
    public static class FileBackupUxer
    {
        /// <summary>
        /// FolderPathでFileNamePatterns（カンマ区切り）にマッチするファイルを、
        /// BackupFolderPathへ日時付きのファイル名（yyyyMMddHHmmss＋元のファイル名）でコピーする。
        /// </summary>
        public static bool TryBackupPatternFilesByDic(Dictionary<string, string> iniDic, out string resultMessage)
        {
            resultMessage = string.Empty;
            string folderPath = iniDic.GetValueOrDefault("FolderPath", string.Empty);
            string fileNamePatterns = iniDic.GetValueOrDefault("FileNamePatterns", string.Empty);
            string backupFolderPath = iniDic.GetValueOrDefault("BackupFolderPath", string.Empty);
            // All three keys are required, and an empty value counts as unset.
            if (string.IsNullOrEmpty(folderPath) || string.IsNullOrEmpty(fileNamePatterns) || string.IsNullOrEmpty(backupFolderPath))
            {
                resultMessage = "設定ファイルにバックアップの設定がありません。[キー:FolderPath,FileNamePatterns,BackupFolderPath]";
                return false;
            }
            // コピー先フォルダは無ければ作成する。元フォルダが無い場合はTryApplyActionToFilesが失敗を返す。
            string[] patterns = fileNamePatterns.Split(',').Select(p => p.Trim()).ToArray();
            // Taken once so every copy from one run shares the same 14-digit yyyyMMddHHmmss
            // prefix; a.csv becomes that prefix followed by a.csv, which is the length the test
            // checks.
            DateTime now = DateTime.Now;
            // The backup folder is created inside the per-file action, so it appears only once a
            // file matches. The overwrite flag lets a rerun within the same second replace its
            // earlier copy.
            if (!FileUxer.TryApplyActionToFiles<DateTime>(folderPath,
                                                          f => patterns.Any(p => StringUxer.WildcardMatch(f.Name, p)),
                                                          f => f.CopyTo(Path.Combine(Directory.CreateDirectory(backupFolderPath).FullName,
                                                                                     FileUxer.GetTimestampedFileName(f.Name, now, "yyyyMMddHHmmss", null)), true),
                                                          out int count,
                                                          out resultMessage,
                                                          "バックアップ"))
            {
                return false;
            }
            LoggerUxer.Info($"[バックアップ件数:{count},バックアップ先:{backupFolderPath}]");
            return true;
        }
    }
}
