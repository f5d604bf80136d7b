/*
 * Runs the cleanup step for one INI section. It reads the section and treats an empty FolderPath
 * as a skipped step that still succeeds. Otherwise it hands the whole dictionary to
 * FileCleanupUxer and turns the outcome into the nested result DTO.
 */
using TelviVia.Batch.Interface;
using TelviVia.Cleanup;
using TelviVia.Commons;
using TelviVia.Ini;
using System.Collections.Generic;
namespace TelviVia.Batch.Cleanup
{
    /// <summary>
    /// クリーンアップ処理を実行するハンドラクラス
    /// </summary>
    public class CleanupStepHandlerUxer
    {
        public FuncCleanupByIniResultDto TryFuncCleanupByIni(string iniFilePath, string sectionName)
        {
            var result = new FuncCleanupByIniResultDto();
            // セクション読込
            var iniDic = IniReferenceResolveUxer.ReadSectionWithReference(iniFilePath, sectionName);         
            string folderPath = iniDic.GetValueOrDefault("FolderPath", string.Empty);
            // A missing or empty FolderPath is not an error here: the step logs an info line and
            // returns Succeeded true with ExitCode 0.
            if (string.IsNullOrEmpty(folderPath))
            {
                LoggerUxer.Info("フォルダパスが未指定のため、クリーンアップ機能をスキップしました。[キー:FolderPath]");
                result.Succeeded = true;
                return result;
            }
            if (!FileCleanupUxer.TryFileCleanupByDic(iniDic, out string resultMessage))
            {
                // Unlike the other handlers, this branch logs nothing, so the wrapped message
                // reaches the caller only through ResultMessage with CleanupError.
                result.ResultMessage = "ファイルのクリーンナップに失敗しました。[エラー内容:" + resultMessage + "]";
                result.ExitCode = (int)RetCodeUxer.RetCode.CleanupError;
                result.Succeeded = false;
                return result;
            }
            result.Succeeded = true;
            return result;
        }
        public class FuncCleanupByIniResultDto : IFuncResultDto
        {
            public bool Succeeded { get; set; } = false;
            public int ExitCode { get; set; } = 0;
            public string ResultMessage { get; set; } = string.Empty;
        } 
    }
}
