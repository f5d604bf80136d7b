/*
 * Reads the test script from a fixed relative path as Shift_JIS, turns each "number = signature"
 * line into a parsed step through ParseTryUxer, and collects the steps in file order. It rejects
 * duplicate step numbers and any step that fails to parse, and turns exceptions into a false
 * result with a message.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using TelviVia.AutoTest.Script.Models;
using TelviVia.AutoTest.Script.Parse;

namespace TelviVia.AutoTest.Script.Load
{
    public static class LoadTryUxer
    {
        /// <summary>
        /// UIテストスクリプトファイルパス。
        /// </summary>
        private const string UITEST_SCRIPT_FILE_PATH = "./test_script.ini";

        /// <summary>
        /// ロード処理。
        /// </summary>
        /// <param name="stepInfo"></param>
        /// <param name="resultMessage"></param>
        /// <returns></returns>
        public static bool TryLoad(out StepInfoDTO stepInfo, out string resultMessage)
        {
            // エラー時のロード情報オブジェクト。
            stepInfo = new StepInfoDTO();
            // On a false return, stepInfo still holds the steps accepted before the failing line,
            // or is empty if none were.
            resultMessage = string.Empty;

            try
            {
                // スクリプトファイル取得。
                if (!File.Exists(UITEST_SCRIPT_FILE_PATH))
                {
                    resultMessage = $"スクリプトファイルが存在しません。";
                    return false;
                }
                var lines = File.ReadAllLines(UITEST_SCRIPT_FILE_PATH, Encoding.GetEncoding("shift_jis"));

                // Description and InitialStepName are set to fixed strings here and are not read
                // from the script.
                stepInfo.Description = "なんか詳細...(笑)";
                stepInfo.InitialStepName = "なんか初期ステップ名...(笑)";

                // スクリプトファイル内容を１行ずつ処理。
                foreach (var line in lines)
                {
                    // コメント行、空行はスキップ。
                    if (line.StartsWith("#") || line.StartsWith(";") || string.IsNullOrWhiteSpace(line))
                        continue;

                    // Limiting the split to two parts keeps any later '=' in the signature, so 3 =
                    // SetText(a=b) gives number 3 and text SetText(a=b); a line with no '=' is
                    // skipped silently.
                    var parts = line.Split(new[] { '=' }, 2); // 最大2要素に分割。
                    if (parts.Length != 2)
                        continue;
                    // Step numbers are compared as exact strings after trimming, so 01 and 1 count
                    // as different steps.
                    var no = parts[0].Trim();
                    var text = parts[1].Trim();

                    // ステップNo重複確認チェック。
                    if (stepInfo.StepList.Any(m => m.StepNo == no))
                    {
                        resultMessage = $"ステップNoが重複しています。[ステップNo:{no}]";
                        return false;
                    }

                    // 生のステップ情報オブジェクトを作成。
                    var raw = new StepDTO(no, text);
                    // 変換対象のステップ情報オブジェクトを作成。
                    if (!ParseTryUxer.TryParse(raw, out ParsedStepDTO parsed, out string resultMessage2))
                    {
                        resultMessage = $"ステップエラーです。[行:{line},エラー内容:{resultMessage2}";
                        return false;
                    }
                    // Only steps that parsed are added, so every stored step has its Command and
                    // Parameters set.
                    stepInfo.StepList.Add(parsed);
                }
                // 正常終了。
                return true;
            }
            catch (Exception e)
            {
                resultMessage = $"スクリプトロードに失敗しました。[エラー内容:{e.Message}]";
                return false;
            }
        }
    }
}
