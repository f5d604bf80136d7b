/*
 * Runs the backup step for one INI section. The section is read with references resolved, and the
 * whole key/value dictionary is handed to FileBackupUxer. The outcome is packed into a result DTO
 * that the dispatcher reads through IFuncResultDto.
 */
using TelviVia.Backup;
using TelviVia.Batch.Interface;
using TelviVia.Commons;
using TelviVia.Ini;

namespace TelviVia.Batch.Backup
{
    public class BackupStepHandlerUxer
    {
        /// <summary>
        /// バックアップ処理を行います。
        /// </summary>
        /// <param name="iniFilePath">iniファイルパス</param>
        /// <param name="sectionName">セクション名</param>
        /// <returns>バックアップ処理結果</returns>
        public FuncBackupByIniResultDto TryFuncBackupByIni(string iniFilePath, string sectionName)
        {
            var result = new FuncBackupByIniResultDto() { 
                                Succeeded = false,
                                ResultMessage = string.Empty
                              };
            var iniDic = IniReferenceResolveUxer.ReadSectionWithReference(iniFilePath, sectionName);            
            LoggerUxer.Info("ローカルのCSVファイルのバックアップを実行");
            // Backup settings are not checked here, because the whole section dictionary is passed
            // on. On failure the step logs the message and returns FileBackupError. On success
            // ExitCode stays at its default of 0.
            if (!FileBackupUxer.TryBackupPatternFilesByDic(iniDic, out string resultMessage))
            {
                LoggerUxer.Error(resultMessage);
                result.Succeeded = false;
                result.ExitCode = (int)RetCodeUxer.RetCode.FileBackupError;
                result.ResultMessage = resultMessage;
                return result;
            }
            LoggerUxer.Info("ローカルのCSVファイルのバックアップを完了");
            result.Succeeded = true;
            return result;
        }
    }
}
