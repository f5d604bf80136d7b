/*
 * Maps a step name to the handler that runs it. The constructor registers one delegate per
 * supported name. TryDispatch looks the name up, runs the handler with the INI path and section
 * name, and hands back both the Succeeded flag and the full result DTO so the caller can use its
 * exit code.
 */
using TelviVia.Batch.Backup;
using TelviVia.Batch.Cleanup;
using TelviVia.Batch.Exchange;
using TelviVia.Batch.Interface;
using TelviVia.Batch.IO;
using TelviVia.Batch.Sftp;
using TelviVia.Commons;
using System;
using System.Collections.Generic;

namespace TelviVia.Batch.Dispatch
{
    public class StepDispatcherUxer
    {
        /// <summary>
        /// Keys are matched with the default string comparer, so lookup is case-sensitive and
        /// "backup" does not find "Backup". Each delegate builds a new handler object per call, so
        /// no handler state carries over between steps.
        /// </summary>
        private readonly Dictionary<string, Func<string, string, IFuncResultDto>> _handlers;
        public StepDispatcherUxer()
        {
            _handlers = new Dictionary<string, Func<string, string, IFuncResultDto>>
            {
                { "Cleanup",     (iniPath, section) => new CleanupStepHandlerUxer().TryFuncCleanupByIni(iniPath, section) },
                { "SFTPUpload",  (iniPath, section) => new SftpStepHandlerUxer().TryFuncSftpUploadByIni(iniPath, section) },
                { "SFTPDownload",(iniPath, section) => new SftpStepHandlerUxer().TryFuncSftpDownloadByIni(iniPath, section) },
                { "SFTPDelete",  (iniPath, section) => new SftpStepHandlerUxer().TryFuncSftpDeleteByIni(iniPath, section) },
                { "Backup",      (iniPath, section) => new BackupStepHandlerUxer().TryFuncBackupByIni(iniPath, section) },
                { "CsvToDb",     (iniPath, section) => new CsvToDbStepHandlerUxer().TryFuncCsvToDbByIni(iniPath, section) },
                { "Delete",      (iniPath, section) => new FileStepHandlerUxer().TryFuncFileDeleteByIni(iniPath, section) },
            };
        }
        #region 処理名に対応する処理をディスパッチ
        /// <summary>
        /// 処理名に対応する処理をディスパッチ
        /// </summary>
        public bool TryDispatch(string stepName, string iniPath, string sectionName, out string resultMessage, out IFuncResultDto funcResultDto)
        {
            resultMessage = string.Empty;
            funcResultDto = null;
            // An unknown name returns false with a message and leaves funcResultDto null, so
            // callers must check for null before reading ExitCode.
            if (_handlers.TryGetValue(stepName, out var handler))
            {
                funcResultDto = handler(iniPath, sectionName);
                // The handler's message is passed through unchanged, and the return value simply
                // mirrors the DTO's Succeeded flag.
                resultMessage = funcResultDto.ResultMessage;
                return funcResultDto.Succeeded;
            }
            else
            {
                resultMessage = "機能名が登録されていません。[機能名:" + stepName + "]";
                return false;
            }
        }
        #endregion
    }
}
