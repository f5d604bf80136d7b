using System;
using System.Collections.Generic;
using System.IO;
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
            if (string.IsNullOrEmpty(folderPath) || string.IsNullOrEmpty(fileNamePatterns) || string.IsNullOrEmpty(backupFolderPath))
            {
                resultMessage = "設定ファイルにバックアップの設定がありません。[キー:FolderPath,FileNamePatterns,BackupFolderPath]";
                return false;
            }
            if (!Directory.Exists(folderPath))
            {
                resultMessage = "バックアップ元フォルダが存在しません。[キー:FolderPath,値:" + folderPath + "]";
                return false;
            }

            try
            {
                Directory.CreateDirectory(backupFolderPath);
                DateTime now = DateTime.Now;
                int count = 0;
                foreach (var pattern in fileNamePatterns.Split(','))
                {
                    foreach (var filePath in Directory.GetFiles(folderPath, pattern.Trim()))
                    {
                        string backupFileName = FileUxer.GetTimestampedFileName(Path.GetFileName(filePath), now, "yyyyMMddHHmmss", null);
                        System.IO.File.Copy(filePath, Path.Combine(backupFolderPath, backupFileName), true);
                        count++;
                    }
                }
                LoggerUxer.Info($"[バックアップ件数:{count},バックアップ先:{backupFolderPath}]");
                return true;
            }
            catch (Exception ex)
            {
                resultMessage = "バックアップ中にエラーが発生しました。[エラー内容:" + ex.Message + "]";
                return false;
            }
        }
    }
}
