/*
 * Runs the start-up sequence for test mode: it records the mode flag, and only in test mode loads
 * the alias table, loads and parses the script, stores it, then parses every stored step once
 * more. Each stage reports failure as false with a message and ends the sequence.
 */
using TelviVia.AutoTest.Command.Alias;
using TelviVia.AutoTest.Command.Alias.Loader;
using TelviVia.AutoTest.Command.Definition;
using TelviVia.AutoTest.Script.Load;
using TelviVia.AutoTest.Script.Parse;
using TelviVia.AutoTest.Script.Storage;

namespace TelviVia.AutoTest.Core
{
    public static class TestModeInitializerUxer
    {
        /// <summary>
        /// テスト用の初期化。
        /// </summary>
        /// <param name="args">mainのラッパー経由で受け取ります。テストモードの判定に使用します。</param>
        /// <param name="resultMessage">エラー発生時、エラー理由が返されます。</param>
        /// <returns></returns>
        public static bool TryInitialize(string[] args, out string resultMessage)
        {
            resultMessage = string.Empty;

            // テストモードチェック。
            var isTestMode = StepTestRunnerUxer.IsModeByArgs(args);
            // テストモードのセット。
            TestModeUxer.SetTestMode(isTestMode);
            // テストモードでないならここで終了。
            if (!isTestMode) return true;

            // テストモード判定。
            // 呼び出し元は、テストモードではない時は、何もしない事と想定する。
            // （特にリソースの無駄使いがないように。）

            // エイリアス定義ファイルの読込。
            if (!CommandAliasLoaderUxer.Try(out var aliasDic, out string resultMessage2))
            {
                resultMessage = resultMessage2;
                return false;
            }
            // 読み込んだ情報を保管。
            CommandAliasUxer.SetAleiasDic(aliasDic);

            // スクリプトファイルをメモリに読み込んで解析します。
            if (!LoadTryUxer.TryLoad(out var stepInfo, out resultMessage2))
            {
                resultMessage = resultMessage2;
                return false;
            }

            // テスト情報を設定
            TestScriptStorageUxer.SetStepInfo(stepInfo);

            // テストスクリプトの内容を評価。
            foreach (var parsed in stepInfo.StepList)
            {
                // Each step is parsed again from its raw text and the result is discarded; if this
                // fails, the steps and the alias table stay stored and IsTestMode stays true.
                if (!ParseTryUxer.TryParse(parsed.Raw, out _, out resultMessage2))
                {
                    // エラーがあった場合。読み取り失敗とする。
                    resultMessage = $"ステップ内容が不正です。[ステップNo:{parsed.StepNo},ステップテキスト:{parsed.Raw.StepText},エラー内容:{resultMessage2}]";
                    return false;
                }
            }
            // 正常終了。
            return true;
        }
    }
}
