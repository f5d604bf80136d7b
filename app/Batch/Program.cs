/*
 * Runs either one file tool or a numbered batch, chosen by the first argument, and returns the
 * process exit code. A first argument found in TOOL_SWITCHES is offered to each tool's
 * TuckIntoMain in turn, and the process ends there. Any other first argument names a section of
 * the settings file, whose steps are parsed, logged and dispatched one by one. Every start-up
 * failure goes through Fail, and a failing step stops the run with that step's own exit code.
 */
using System;
using System.IO;
using System.Linq;
using TelviVia.AutoTest.Script.Parse.Function;
using TelviVia.Batch.Dispatch;
using TelviVia.Batch.Log;
using TelviVia.Batch.StepInfo;
using TelviVia.Commons;
using TelviVia.Encryption;
using TelviVia.Ini;
using TelviVia.Tools.ClaraHack.NamespaceAdjust;
using TelviVia.Tools.FileHack;

namespace TelviVia.BatchApp
{
    /// <summary>
    /// バッチ起動：ツールスイッチ（/encfile等）または処理区分（Settings.iniのセクション）のステップを順に実行する。
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// 各TuckIntoMainが処理するスイッチ
        /// </summary>
        private static readonly string[] TOOL_SWITCHES = { "/encfile", "/decfile", "/encbigfile", "/decbigfile", "/filesplit", "/filemerge", "/namespaceadjuster" };

        public static int Main(string[] args)
        {
            VariableUxer.Args = args.ToList();

            // ツールスイッチはここで終了（バッチ処理へは進まない）
            if (args.Length > 0 && TOOL_SWITCHES.Contains(args[0].ToLower()))
            {
                // The chain short-circuits: a later tool is asked only when the earlier ones
                // returned false. If every tool returns false, the tool failure below is returned
                // and the batch path is never reached.
                if (FIleEncryptUxer.TuckIntoMain(args)
                    || SplitFileBySizeUxer.TuckIntoMain(args)
                    || MergeSplitFilesUxer.TuckIntoMain(args)
                    || NamespaceAdjusterUxer.TuckIntoMain(args))
                {
                    return (int)RetCodeUxer.RetCode.Success;
                }
                return Fail("ツールの実行に失敗しました。[起動時パラメータ:" + string.Join(" ", args) + "]");
            }

            // Reached only when the first argument is not a tool switch; an empty argument list
            // fails here.
            if (args.Length < 1) return Fail("処理区分（第1引数）が指定されていません。");
            if (!File.Exists(IniHelper.INI_PATH)) return Fail("設定ファイルが存在しません。[設定ファイル:" + IniHelper.INI_PATH + "]");

            var iniDic = IniReferenceResolveUxer.ReadSectionWithReference(IniHelper.INI_PATH, args[0]);
            // BatchTests expects StepList in key order rather than file order, so 010, 020 and 030
            // run in that order even when written as 030, 010, 020.
            if (!StepInfoUxer.TryCreateStepInfoFromIniDic(iniDic, out var stepInfo, out string resultMessage)) return Fail(resultMessage);
            StepLogUxer.StepInfoLog(stepInfo);

            var dispatcher = new StepDispatcherUxer();
            foreach (var step in stepInfo.StepList)
            {
                // シグネチャ「処理名(セクション名)」
                if (!FunctionTryUxer.TryFunction(step.StepSignature, out string stepName, out var funcArgList, out resultMessage)) return Fail(resultMessage);
                // A signature such as Delete() parses but has no section name, so it is rejected
                // before anything is dispatched.
                if (funcArgList.Count < 1) return Fail("ステップのセクション名が指定されていません。[ステップ:" + step.StepNo + ":" + step.StepSignature + "]");

                LoggerUxer.Info("[ステップ開始:" + step.StepNo + ":" + step.StepSignature + "]");
                // Only the trimmed first argument is passed on as the section name; any further
                // arguments are not used here.
                if (!dispatcher.TryDispatch(stepName, IniHelper.INI_PATH, funcArgList[0].Trim(), out resultMessage, out var funcResultDto))
                {
                    // 処理名が未登録の場合は結果がない
                    if (funcResultDto == null) return Fail(resultMessage);
                    LoggerUxer.Error("[ステップ失敗:" + step.StepNo + ",終了コード:" + funcResultDto.ExitCode + "]" + resultMessage);
                    // The failing step's own exit code becomes the process result, and the
                    // remaining steps never run.
                    return funcResultDto.ExitCode;
                }
            }
            LoggerUxer.Info("【" + stepInfo.Title + "】正常終了");
            return (int)RetCodeUxer.RetCode.Success;
        }

        /// <summary>
        /// Start-up, parse and unknown-step failures all share the BatchStartError code, so only
        /// the logged message tells them apart.
        /// </summary>
        private static int Fail(string message)
        {
            LoggerUxer.Error(message);
            return (int)RetCodeUxer.RetCode.BatchStartError;
        }
    }
}
