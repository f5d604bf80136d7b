/*
 * Rebuilds a file from the numbered parts name.001, name.002 and so on lying beside it, appending
 * them in order until the first missing number. TuckIntoMain matches the /filemerge arguments and
 * prints the outcome, while Try does the merge and catches any exception into a message.
 */
using System;
using System.IO;

namespace TelviVia.Tools.FileHack
{
    public static class MergeSplitFilesUxer
    {
        /// <summary>
        /// メイン処理への取込。
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public static bool TuckIntoMain(string[] args)
        {
            // パタン：ファイル結合。
            if (args.Length != 2) return false;
            // False is returned both when the arguments are not this command and when the merge
            // fails.
            if (args[0].ToLower() != "/filemerge") return false;
            var baseFilePath = args[1];
            if (!Try(baseFilePath, out var resultMessage))
            {
                Console.WriteLine("ファイル結合に失敗しました。[エラー内容:" + resultMessage + "]");
                return false;
            }
            Console.WriteLine("ファイル結合が成功しました。");
            return true;
        }

        /// <summary>
        /// ファイル結合。
        /// </summary>
        /// <param name="baseFilePath"></param>
        /// <param name="resultMessage"></param>
        /// <returns></returns>
        public static bool Try(string baseFilePath, out string resultMessage)
        {
            try
            {
                var directory = Path.GetDirectoryName(baseFilePath);
                var baseFileName = Path.GetFileName(baseFilePath);

                // 結合先ファイルを作成（既存なら上書き）。
                var outputPath = Path.Combine(directory, baseFileName);
                int index = 1;
                // FileMode.Create empties an existing target before any part is looked for, so
                // with no .001 part the result is an empty file and a report of 0 parts.
                using (var output = new FileStream(outputPath, FileMode.Create, FileAccess.Write))
                {
                    while (true)
                    {
                        // Numbering must be consecutive: with .001, .002 and .004 present, only
                        // the first two are merged; D3 pads to three digits, and from 1000 on the
                        // number simply has four.
                        string partPath = Path.Combine(directory, $"{baseFileName}.{index:D3}");
                        if (!File.Exists(partPath))
                            break;

                        using (var input = new FileStream(partPath, FileMode.Open, FileAccess.Read))
                        {
                            input.CopyTo(output);
                        }

                        index++;
                    }
                }

                // index is one past the last part read, so after .001 and .002 it is 3, giving a
                // count of 2 parts.
                resultMessage = $"結合成功：{index - 1}個のパートを結合しました。";
                return true;
            }
            catch (Exception ex)
            {
                resultMessage = "結合失敗: " + ex.Message;
                return false;
            }
        }
    }
}
