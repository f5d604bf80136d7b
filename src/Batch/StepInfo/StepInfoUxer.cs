/*
 * Builds a batch step list from one INI section's key-value pairs: keys become step numbers and
 * values become signatures, except for comment keys and the Title key. It fails when no step
 * remains.
 */
using System.Collections.Generic;
using System.Linq;
using TelviVia.Batch.DTO;

namespace TelviVia.Batch.StepInfo
{
    public static class StepInfoUxer
    {
        /// <summary>
        /// INIの辞書からステップ情報を作成します。
        /// </summary>
        public static bool TryCreateStepInfoFromIniDic(Dictionary<string,string> iniDic, out StepInfoDto stepInfo, out string resultMessage)
        {
            stepInfo = new StepInfoDto()
            {
                StepList = new List<StepDto>()
            };
            resultMessage = string.Empty;

            // Keys are sorted as strings with the default culture-aware comparison, not as
            // numbers, so keys 1, 2 and 10 run in the order 1, 10, 2.
            var list = iniDic.Keys.OrderBy(m => m);

            // ステップ情報は、ステップ番号の昇順で呼んでいくので、ここではステップ情報を入れる器の確定と、ステップ情報の順次追加のみを担当する。
            foreach (var key in list)
            {
                // コメントはスキップ。
                if (key.Trim().StartsWith(";")) continue;

                // タイトルだけは、ステップ情報ではないので、ここで例外を作っておく。
                if (key.Trim() == "Title")
                {
                    // Title is matched after trimming and is case-sensitive; without it, Title
                    // stays null and the error message shows an empty title.
                    stepInfo.Title = iniDic[key];
                    continue;
                }

                // ここからStepへの登録処理。

                // Trimしておく。キーで登録してしまっているので。
                stepInfo.StepList.Add(new StepDto
                {
                    StepNo = key.Trim(),
                    StepSignature = iniDic[key].Trim(),
                });
            }

            // 判定。
            if(stepInfo.StepList.Count == 0)
            {
                resultMessage = $"設定ファイルに処理区分のステップ情報が登録されていません。[タイトル:{stepInfo.Title}]";
                return false;
            }

            // 完了。
            return true;
        }
    }
}
