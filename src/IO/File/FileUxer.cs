/*
 * Wraps common file-system jobs: writing text in a chosen encoding, deleting or otherwise
 * processing groups of files in one folder, and composing file names and parent paths. The writing
 * and group methods catch exceptions and report them as false plus a message, while the name
 * helpers return their value directly. TryApplyActionToFiles logs each file it handles through
 * LoggerUxer. The methods share no state and can be called in any order.
 */
using System;
using System.IO;
using System.Linq;

using TelviVia.Commons;

namespace TelviVia.IO.File
{
    /// <summary>
    ///  ファイル操作ユーティリティクラス
    /// </summary>
    public static class FileUxer
    {
        /// <summary>
        /// 指定ファイルに文字列を出力する。
        /// </summary>
        /// <param name="allLineText">出力文字列</param>
        /// <param name="filePath">ファイルパス</param>
        /// <param name="resultMessage">失敗時の理由メッセージ（成功時は空文字）</param>
        /// <param name="encodingType">エンコーディング指定</param>
        /// <returns></returns>
        public static bool WriteAllText(string allLineText, string filePath, out string resultMessage, EncodingUxer.EncodingType encodingType = EncodingUxer.EncodingType.Utf8WithoutBom)
        {
            resultMessage = string.Empty;

            try
            {
                // An existing file at filePath is overwritten.
                System.IO.File.WriteAllText(filePath, allLineText, EncodingUxer.GetEncoding(encodingType));

                return true;

            }
            catch (Exception ex)
            {
                resultMessage = $"CSV出力に失敗しました。[ファイルパス:{filePath},エラー内容:{ex.Message}]";
                return false;
            }
        }

        /// <summary>
        /// パターンマッチするファイル名一覧の取得し、削除する。
        /// </summary>
        /// <param name="folderPath">フォルダパス</param>
        /// <param name="fileNamePattern">ファイル名のパターン（ワイルドカード可）</param>
        /// <param name="fileCount">削除対象の件数</param>
        /// <param name="resultMessage">失敗時の理由メッセージ（成功時は空文字）</param>
        /// <returns></returns>
        public static bool TryDeletePatternFiles(string folderPath, string fileNamePattern, out int fileCount, out string resultMessage)
        {
            fileCount = 0;
            resultMessage = string.Empty;

            // The folder check runs before the try, so a missing folder gets its own message and
            // fileCount stays 0.
            if (!Directory.Exists(folderPath))
            {
                resultMessage = $"フォルダが存在しません。[フォルダパス:{folderPath}]";
                return false;
            }

            try
            {
                // 指定パターンにマッチするファイルを取得
                string[] files = Directory.GetFiles(folderPath, fileNamePattern);

                // Only the top folder is searched. Files are deleted one at a time; if a deletion
                // throws, the method returns false and fileCount tells how many were already
                // deleted.
                foreach (string file in files)
                {
                    System.IO.File.Delete(file);
                    fileCount += 1;
                }

                return true;
            }
            catch (Exception ex)
            {
                resultMessage = $"ファイル削除中にエラーが発生しました。[フォルダパス:{folderPath},ファイル名パターン:{fileNamePattern},エラー内容:{ex.Message}]";
                return false;
            }
        }


        /// <summary>
        /// 日時を拡張子の前に挿入したファイル名を作る
        /// 例）test.txt で、prefixにyyyyMMddHHmmss、suffixにnullをいれると
        /// 20250812120744test.txt が返る。
        /// </summary>
        /// <param name="originalName">元のファイル名</param>
        /// <param name="dt">挿入する日時</param>
        /// <param name="prefixDtFormat">ファイル名（拡張子が相当）の前に付与する日時フォーマット。要らなければnullを指定する。</param>
        /// <param name="suffixDtFormat">ファイル名（拡張子より前で拡張子が相当）の後に付与する日時フォーマット。要らなければnullを指定する。</param>
        /// <returns>合成したファイル名</returns>
        public static string GetTimestampedFileName(string originalName, DateTime dt, string prefixDtFormat, string suffixDtFormat)
        {
            // Any folder part of originalName is dropped, so the result is a bare file name; for
            // "report.csv" with no prefix and suffix format "_HH" at nine o'clock the result is
            // "report_09.csv".
            string name = Path.GetFileNameWithoutExtension(originalName);
            string ext = Path.GetExtension(originalName); // ".txt" を含む

            // A null or empty format adds nothing on that side.
            string prefixDt = string.IsNullOrEmpty(prefixDtFormat) ? "" : dt.ToString(prefixDtFormat);
            string suffixDt = string.IsNullOrEmpty(suffixDtFormat) ? "" : dt.ToString(suffixDtFormat);
            string dtFormatName = prefixDt + name + suffixDt;

            // 結果：yyyyMMddHHmmssname.txt
            return dtFormatName + ext;

        }


        /// <summary>
        /// ファイルに対しての親フォルダの存在チェック
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="parentPath"></param>
        /// <returns></returns> true:親フォルダが存在する、false:親フォルダが存在しない
        public static bool CheckParentFolderExists(string folderPath, out string parentPath)
        {
            // For a bare name such as "a.txt" the directory name is empty, and for a root path it
            // is null; Directory.Exists gives false for both.
            parentPath = Path.GetDirectoryName(folderPath);
            return Directory.Exists(parentPath);
        }


        /// <summary>
        /// 条件やソートキーを指定してファイル群操作 
        /// </summary>
        /// <typeparam name="T">ソートキーの型</typeparam>
        /// <param name="folderPath">対象フォルダパス</param>
        /// <param name="condition">ファイルフィルタ（null の場合は全件対象）</param>
        /// <param name="action">ファイルごとに実行する安全なアクション</param>
        /// <param name="fileCount">対象ファイル数</param>
        /// <param name="resultMessage">失敗時メッセージ</param>
        /// <param name="actionName">ログ用操作名</param>
        /// <param name="isDescending">ソート降順かどうか</param>
        /// <param name="sortKey">ソートキー（null の場合は更新日時）</param>
        /// <param name="skip">操作対象から最終n件を除外する場合は件数n、除外しない場合は0を指定する。</param>
        public static bool TryApplyActionToFiles<T>(
            string folderPath,
            Func<FileInfo, bool> condition,
            Action<FileInfo> action,
            out int fileCount,
            out string resultMessage,
            string actionName = "操作",
            bool isDescending = true,
            Func<FileInfo, T> sortKey = null,
            int skip = 0)
        {
            fileCount = 0;
            resultMessage = string.Empty;

            try
            {
                // 条件未指定なら全件対象
                condition ??= _ => true;

                var directory = new DirectoryInfo(folderPath);
                // Only files directly inside folderPath are taken, and the filter runs lazily
                // during the sort below.
                var files = directory.GetFiles().Where(condition);

                // ソートキーが指定されていない場合は更新日時
                Func<FileInfo, object> sortKeyFunc = sortKey != null
                    ? f => sortKey(f)
                    : f => f.LastWriteTime;

                // Skip drops the first skip files in sorted order; with the default newest-first
                // order, skip 2 over five files leaves the two newest alone and runs the action on
                // the other three. ToList fixes the set before any action runs, so actions that
                // delete or move files do not disturb the loop.
                var sorted = (isDescending
                        ? files.OrderByDescending(sortKeyFunc)
                        : files.OrderBy(sortKeyFunc)
                    ).Skip(skip).ToList();

                foreach (var file in sorted)
                {
                    // If an action throws, the method returns false and fileCount stays 0 even
                    // though earlier files were already handled.
                    action(file);
                    LoggerUxer.Info($"{actionName}しました。[{file}]");
                }

                fileCount = sorted.Count;
                return true;
            }
            catch (Exception ex)
            {
                resultMessage = $"ファイル群の{actionName}に失敗しました。[エラー内容:{ex.Message}]";
                return false;
            }
        }

    }


}
