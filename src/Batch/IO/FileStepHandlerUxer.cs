/*
 * Deletes files for one INI section. FolderPath must be set and must exist, and FileNamePatterns
 * must be set. Each comma-separated pattern is then passed to FileUxer.TryDeletePatternFiles
 * within that folder. Each failed check or pattern returns at once with its own exit code, and
 * per-pattern delete counts are logged.
 */
using TelviVia.Batch.Interface;
using TelviVia.Commons;
using TelviVia.Ini;
using TelviVia.IO.File;
using System;
using System.Collections.Generic;

namespace TelviVia.Batch.IO
{
    public class FileStepHandlerUxer
    {
        public FuncFileDeleteByIniResultDto TryFuncFileDeleteByIni(string iniFilePath, string sectionName)
        {
            #region 戻り値用
            FuncFileDeleteByIniResultDto funcResult = new FuncFileDeleteByIniResultDto();
            #endregion
            #region ini->変数
            Dictionary<string, string> iniDic = IniReferenceResolveUxer.ReadSectionWithReference(iniFilePath, sectionName);
            string folderPath = iniDic.GetValueOrDefault("FolderPath", string.Empty);
            // Unlike cleanup, an empty FolderPath here is an error with
            // FileDeleteFolderPathNotSetting, not a skip.
            if (string.IsNullOrEmpty(folderPath))
            {
                string exceptionMsg = "設定ファイルのフォルダパスが指定されていません。[キー:FolderPath]";
                LoggerUxer.Error(exceptionMsg);
                funcResult.Succeeded = false;
                funcResult.ExitCode = (int)RetCodeUxer.RetCode.FileDeleteFolderPathNotSetting;
                funcResult.ResultMessage = exceptionMsg;
                return funcResult;
            }
            else if (!System.IO.Directory.Exists(folderPath))
            {
                // The folder must already exist, and a missing one fails with
                // FileDeleteFolderPathNotExist before any pattern is tried.
                string exceptionMsg = "設定ファイルのフォルダパスが存在しません。[キー:FolderPath,値:" + folderPath + "]";
                LoggerUxer.Error(exceptionMsg);
                funcResult.Succeeded = false;
                funcResult.ExitCode = (int)RetCodeUxer.RetCode.FileDeleteFolderPathNotExist;
                funcResult.ResultMessage = exceptionMsg;
                return funcResult;
            }
            string fileNamePatterns
                = iniDic.GetValueOrDefault("FileNamePatterns", string.Empty);
            if (string.IsNullOrEmpty(fileNamePatterns))
            {
                string exceptionMsg = "設定ファイルのファイル名パターンが指定されていません。[キー:FileNamePatterns]";
                LoggerUxer.Error(exceptionMsg);
                funcResult.Succeeded = false;
                funcResult.ExitCode = (int)RetCodeUxer.RetCode.FileDeleteFileNamePatternNotSetting;
                funcResult.ResultMessage = exceptionMsg;
                return funcResult;
            }
            // Patterns are split on commas without trimming, so "a.csv,,b.csv" yields an empty
            // middle pattern that is still passed to the delete helper.
            string[] patterns = fileNamePatterns.Split(',');
            #endregion
            #region 削除処理
            LoggerUxer.Info("ファイルの削除を実行");
            // Patterns run in order and a failure stops the loop. Files removed by earlier
            // patterns stay deleted while the step reports FileDeletePatternFilesError.
            foreach (var pattern in patterns)
            {
                LoggerUxer.Info("[ファイル名パターン:" + pattern + "]");
                if (!FileUxer.TryDeletePatternFiles(folderPath, pattern, out int deleteCount, out string resultMsg))
                {
                    LoggerUxer.Error(resultMsg);
                    funcResult.Succeeded = false;
                    funcResult.ExitCode = (int)RetCodeUxer.RetCode.FileDeletePatternFilesError;
                    funcResult.ResultMessage = resultMsg;
                    return funcResult;
                }
                LoggerUxer.Info(string.Format("[削除件数:{0}]", deleteCount));
            }
            LoggerUxer.Info("ローカルのCSVファイルの削除を完了");
            #endregion
            funcResult.Succeeded = true;
            return funcResult;
        }
    }
}
