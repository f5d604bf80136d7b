/*
 * Runs the SFTP upload, download and delete steps of a batch, each driven by one INI section read
 * through IniReferenceResolveUxer. Every method builds a SftpUxer from the section's key-value
 * pairs and reports through a FuncSftpByIniResultDto: Succeeded is true on success or on a
 * deliberate skip; otherwise Succeeded is false, with a stage-specific exit code from RetCodeUxer
 * and a message. The methods share no state, so each call reads its own section and creates its
 * own connection object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TelviVia.Commons;
using TelviVia.Communications;
using TelviVia.Ini;
using TelviVia.Batch.Interface;

namespace TelviVia.Batch.Sftp
{
    public class SftpStepHandlerUxer
    {

        /// <summary>
        /// FuncStepHandlerUxerの返却用パタメタクラス。
        /// </summary>
        public class FuncSftpByIniResultDto : IFuncResultDto
        {
            /// <summary>
            /// 成功したかどうか。
            /// </summary>
            public bool Succeeded { get; set; } = false;

            /// <summary>
            /// 失敗した時の終了コード。
            /// </summary>
            public int ExitCode { get; set; } = 0;

            /// <summary>
            /// run.cmdの最後の関数で使用する実処理結果メッセージ。
            /// </summary>
            public string ResultMessage { get; set; } = string.Empty;
        }

        /// <summary>
        /// SFTPアップロードを実行します。
        /// </summary>
        /// <param name="iniFilePath"></param>
        /// <param name="sectionName"></param>
        /// <returns></returns>
        public FuncSftpByIniResultDto TryFuncSftpUploadByIni(string iniFilePath, string sectionName)
        {
            // 返却用のパラメタ。
            var result = new FuncSftpByIniResultDto();

            // SFTPアップロード関係の設定。
            var sftpDic = IniReferenceResolveUxer.ReadSectionWithReference(iniFilePath, sectionName);

            // ホストが設定されていない場合はSFTPアップロード処理は実行しない。
            var host = sftpDic.GetValueOrDefault(nameof(SftpUxer.Host), string.Empty);
            // An empty or missing Host key means upload is not configured, so the method returns
            // success without creating a connection, leaving ExitCode at 0 and ResultMessage
            // empty.
            if (string.IsNullOrEmpty(host))
            {
                // ロガー。
                LoggerUxer.Info($"ホストが未指定のためSFTPアップロード機能をスキップしました。");
                // 正常終了。
                result.Succeeded = true;
                return result;
            }

            // SFTP機能・インスタンス作成。
            if (!SftpUxer.TryCreateByDic(sftpDic, out var sftp, out string resultMessage))
            {
                // Failure paths in upload only fill the result: nothing is logged as an error, and
                // no try/catch surrounds the calls, so an exception from reading the section or
                // from SftpUxer reaches the caller.
                result.ResultMessage = $"SFTPアップロード機能でオブジェクト生成に失敗しました。[エラー内容:{resultMessage}]";
                // 終了コードを設定。
                result.ExitCode = (int)RetCodeUxer.RetCode.SftpObjectCreateError;
                // エラー終了とする。
                result.Succeeded = false;
                return result;
            }

            // テスト接続。
            if (!sftp.TestConnect(out resultMessage))
            {
                result.ResultMessage = $"SFTPアップロード機能でテスト接続に失敗しました。[エラー内容:{resultMessage}]";
                // Each failing stage has its own exit code, so the code alone tells which stage
                // stopped the upload.
                result.ExitCode = (int)RetCodeUxer.RetCode.SftpTestConnectError;
                result.Succeeded = false;
                return result;
            }
            LoggerUxer.Info($"SFTPテスト接続成功");

            // RemotePath defaults to empty and InFolderPath to the current directory when the keys
            // are missing.
            var remotePath = sftpDic.GetValueOrDefault(nameof(SftpUxer.RemotePath), string.Empty);
            // SFTPアップロード機能対象フォルダ。
            var inFolderPath = sftpDic.GetValueOrDefault(nameof(SftpUxer.InFolderPath), ".");

            // SFTPアップロード対象フォルダの存在チェック。対象フォルダが見つからない場合、スレッド停止の可能性が出るので、ここで確認する。
            if (!Directory.Exists(inFolderPath))
            {
                // Checking the folder first turns a missing folder into a handled error instead of
                // the exception Directory.GetFiles would throw for it.
                result.ResultMessage = $"SFTPアップロード機能で入力フォルダパスが存在しません。[InFolderPath:{inFolderPath}]";
                result.ExitCode = (int)RetCodeUxer.RetCode.SftpInFolderPathNotExist;
                result.Succeeded = false;
                return result;
            }

            // カンマ区切りのパターン（例: "*.txt,*.png"）
            var patternList = sftpDic.GetValueOrDefault(nameof(SftpUxer.FileNamePatterns), "*").Split(',').ToList();

            // Without the FileNamePatterns key every file matches; patterns are split on commas
            // without trimming, and each is matched in the top folder only, not in its subfolders.
            var targetFiles = new List<string>();
            // SFTPアップロード対象ファイルの取得。
            foreach (var pattern in patternList)
            {
                foreach (var file in Directory.GetFiles(inFolderPath, pattern))
                {
                    // A file that matches two patterns is added once.
                    if (!targetFiles.Contains(file)) targetFiles.Add(file);
                }
            }
            // Files are listed in pattern order, so with *.txt,*.png all .txt files come before
            // any .png file.
            LoggerUxer.Info($"[対象ファイル数:{targetFiles.Count},対象ファイルパス:{string.Join(",", targetFiles)}]");

            // 対象ファイルがない場合。
            if (targetFiles.Count == 0)
            {
                // Finding no matching file counts as success, with the message set but no upload
                // attempted.
                var message = $"SFTPアップロード機能で対象ファイルが無かったためSTFPアップロードは実行されませんでした。";
                LoggerUxer.Info(message);
                result.ResultMessage = message;
                result.Succeeded = true;
                return result;
            }

            // 対象ファイルをSFTP機能でアップロード。
            if (!sftp.Upload(targetFiles, remotePath, out resultMessage))
            {
                // A failed upload reports SftpUploadError; this method removes no file from the
                // input folder, whether the upload succeeds or fails.
                result.ResultMessage = $"SFTPアップロード機能のアップロードに失敗しました。[エラー内容:{resultMessage}]";
                result.ExitCode = (int)RetCodeUxer.RetCode.SftpUploadError;
                result.Succeeded = false;
                return result;
            }

            // 結果出力。
            LoggerUxer.Info($"SFTPアップロード機能完了" +
                $"[対象ファイル数:{targetFiles.Count},対象ファイル:{string.Join(",", targetFiles)},リモートパス:{remotePath},ファイル名パターン:{string.Join(",", patternList)}]");

            // 正常終了（EXITCODE指定なし）。
            result.Succeeded = true;
            return result;
        }

        /// <summary>
        /// SFTPダウンロード処理を実行します。
        /// </summary>
        /// <param name="iniFilePath"></param>
        /// <param name="sectionName"></param>
        /// <returns></returns>
        public FuncSftpByIniResultDto TryFuncSftpDownloadByIni(string iniFilePath, string sectionName)
        {
            // Unlike upload, download wraps everything after the Host check in a try/catch, logs
            // each failure as an error, and turns any exception into SftpDownloadException.
            var result = new FuncSftpByIniResultDto();

            // ホストが入っていなければSFTPダウンロード処理は実行しない。
            var dic = IniReferenceResolveUxer.ReadSectionWithReference(iniFilePath, sectionName);
            var host = dic.GetValueOrDefault(nameof(SftpUxer.Host), string.Empty);
            // An empty Host skips the download and reports success, as upload does.
            if (string.IsNullOrEmpty(host))
            {
                LoggerUxer.Info($"SFTP処理の設定がないため、スキップします。");
                result.Succeeded = true;
                return result;
            }

            LoggerUxer.Info("SFTPダウンロード処理を開始します。");

            // ダウンロード処理開始。
            try
            {
                // SFTP機能・インスタンス作成。
                if (!SftpUxer.TryCreateByDic(dic, out var sftp, out string resultMessage))
                {
                    LoggerUxer.Error(resultMessage);
                    result.Succeeded = false;
                    result.ExitCode = (int)RetCodeUxer.RetCode.SftpObjectCreateError;
                    result.ResultMessage = resultMessage;
                    return result;
                }

                // テスト接続。
                if (!sftp.TestConnect(out resultMessage))
                {
                    LoggerUxer.Error(resultMessage);
                    result.Succeeded = false;
                    result.ExitCode = (int)RetCodeUxer.RetCode.SftpTestConnectError;
                    result.ResultMessage = resultMessage;
                    return result;
                }
                LoggerUxer.Info($"SFTPテスト接続成功");

                // 文字列のチェック。
                var patterns = dic.GetValueOrDefault(nameof(SftpUxer.FileNamePatterns), string.Empty);
                // No default pattern is applied here: a missing or empty FileNamePatterns key is
                // an error.
                if (string.IsNullOrEmpty(patterns))
                {
                    var message = $"SFTPのファイル名パターンが設定されていません。[キー:{nameof(SftpUxer.FileNamePatterns)}]";
                    LoggerUxer.Error(message);
                    result.Succeeded = false;
                    result.ExitCode = (int)RetCodeUxer.RetCode.SftpCsvFileNamePatternsNotSetting;
                    result.ResultMessage = message;
                    return result;
                }
                // RemotePath and OutFolderPath default to empty strings, and the local folder is
                // not checked for existence here.
                var remotePath = dic.GetValueOrDefault(nameof(SftpUxer.RemotePath), string.Empty);
                var fileDir = dic.GetValueOrDefault(nameof(SftpUxer.OutFolderPath), string.Empty);
                // 文字列のログ出力。
                LoggerUxer.Info($"[リモートパス:{remotePath},CSV一時フォルダ:{fileDir}]");

                // Patterns are tried one at a time and are not trimmed; the first failing pattern
                // ends the loop, and files already downloaded for earlier patterns stay in place.
                foreach (var pattern in patterns.Split(','))
                {
                    LoggerUxer.Info($"[ファイルパターン:{pattern}]");

                    if (!sftp.DownloadMatchingFiles(remotePath, fileDir, out int downloadedCount, out resultMessage, pattern))
                    {
                        var message = $"STFPでのダウンロードに失敗しました。[エラー内容:{resultMessage}]";
                        LoggerUxer.Error(message);
                        result.Succeeded = false;
                        result.ExitCode = (int)RetCodeUxer.RetCode.SftpMatchFilesDownloadError;
                        result.ResultMessage = message;
                        return result;
                    }

                    // downloadedCount is only logged; the result keeps no total across patterns.
                    LoggerUxer.Info($"[ダウンロードしたファイル数:{downloadedCount}]");
                }

                // 正常終了。
                result.Succeeded = true;
                return result;
            }
            catch (Exception e)
            {
                var message = $"SFTPダウンロードでエラーが発生しました。[エラー内容:{e.Message}]";
                LoggerUxer.Error(message);
                result.Succeeded = false;
                result.ExitCode = (int)RetCodeUxer.RetCode.SftpDownloadException;
                result.ResultMessage = message;
                return result;
            }
        }

        /// <summary>
        /// SFTP削除処理を実行します
        /// </summary>
        /// <param name="iniFilePath"></param>
        /// <param name="sectionName"></param>
        /// <returns></returns>
        public FuncSftpByIniResultDto TryFuncSftpDeleteByIni(string iniFilePath, string sectionName)
        {
            // 返却用のパラメタ。
            var result = new FuncSftpByIniResultDto();

            // iniから、Dictionaryへ取込。
            var dic = IniReferenceResolveUxer.ReadSectionWithReference(iniFilePath, sectionName);

            // SFTP機能・インスタンス作成。
            if (!SftpUxer.TryCreateByDic(dic, out var sftp, out string resultMessage))
            {
                // ロガー。
                LoggerUxer.Error(resultMessage);
                // エラー終了とする。
                result.Succeeded = false;
                // 終了コードを設定。
                result.ExitCode = (int)RetCodeUxer.RetCode.SftpObjectCreateError;
                // Delete has no Host check and no test connection, unlike upload and download, so
                // object creation is the first point that can stop it.
                result.ResultMessage = resultMessage;
                return result;
            }

            // カンマ区切りのパターン（例: "*.csv,*.txt"）
            var patterns = dic.GetValueOrDefault(nameof(SftpUxer.FileNamePatterns), string.Empty);
            if (string.IsNullOrEmpty(patterns))
            {
                // Succeeded is not assigned on this path and keeps its default of false, so a
                // missing pattern list still reports failure.
                result.ResultMessage = $"SFTPのファイル名パターンが設定されていません。[キー:{nameof(SftpUxer.FileNamePatterns)}]";
                LoggerUxer.Error(result.ResultMessage);
                result.ExitCode = (int)RetCodeUxer.RetCode.SftpCsvFileNamePatternsNotSetting;
                return result;
            }

            foreach (var pattern in patterns.Split(','))
            {
                // RemotePath is read again for each pattern and defaults to empty; deletion stops
                // at the first failing pattern, and files deleted for earlier patterns stay
                // deleted.
                if (!sftp.DeleteMatchingFiles(dic.GetValueOrDefault(nameof(SftpUxer.RemotePath), string.Empty), out int deletedCount, out resultMessage, pattern))
                {
                    LoggerUxer.Error(resultMessage);
                    // エラー終了とする。
                    result.Succeeded = false;
                    // 終了コードを設定。
                    result.ExitCode = (int)RetCodeUxer.RetCode.SftpDeleteMatchingFilesError;
                    result.ResultMessage = resultMessage;
                    return result;
                }

                // ロガー。
                LoggerUxer.Info($"SFTPのファイルを削除しました。[ファイル名パターン:{pattern},削除ファイル数:{deletedCount}]");
            }

            // 正常終了（EXITCODE指定なし）。
            result.Succeeded = true;
            // No try/catch surrounds this method, so exceptions from the section read or from
            // SftpUxer reach the caller.
            return result;
        }
    }
}
