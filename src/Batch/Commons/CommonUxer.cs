/*
 * Works out the date window used by steps. TryGetStartDate takes the start date from the second
 * launch argument when there is one, and otherwise from today plus the DaysToStartOffset INI
 * value. TryGetEndDate adds DaysToEndOffset to a given start date, so the start date is resolved
 * first and then fed in. Both methods report problems through a false return and resultMessage
 * instead of throwing.
 */
using TelviVia.Commons;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
namespace TelviVia.Batch.Commons
{
    /// <summary>
    /// 共通利用クラス
    /// </summary>
    public static class CommonUxer
    {
        public const string DIC_KEY_TITLE = "Title";
        /// <summary>
        /// DaysToStartOffset and DaysToEndOffset are whole-day counts parsed with int.TryParse, so
        /// negative values are accepted.
        /// </summary>
        public const string DIC_KEY_DAYS_TO_START_OFFSET = "DaysToStartOffset";
        public const string DIC_KEY_DAYS_TO_END_OFFSET = "DaysToEndOffset";
        #region 起動日から計算した条件を取得
        /// <summary>
        /// 起動日から計算した条件を取得
        /// </summary>
        public static bool TryGetStartDate(Dictionary<string, string> iniDic,
                                             out DateTime startDate ,
                                             out string resultMessage)
        {
            startDate = DateTime.Today;
            resultMessage = string.Empty;
            /* 引数渡し(起動時第2引数), ini渡し 合わせて開始日を確定 */
            DateTime? targetStartDate = null;
            #region 起動時パラメータ（第2引数：開始日）指定対応
            // A launch argument beats the INI offset. With two or more arguments the second one
            // alone decides the start date, and a bad value fails rather than falling back to the
            // offset.
            if (TelviVia.Commons.VariableUxer.Args.Count >= 2)
            {
                // The first character of the argument is dropped, and the rest must match
                // yyyy/MM/dd exactly under the invariant culture, giving a date at midnight. An
                // empty argument makes Substring throw instead of returning false.
                string argStartDate = TelviVia.Commons.VariableUxer.Args[1].Substring(1);
                if (!DateTime.TryParseExact(
                    argStartDate,
                    "yyyy/MM/dd",
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.None,
                    out DateTime argParsedDate))
                {
                    resultMessage = "起動時パラメータの開始日（第2引数）が不正です。[起動時パラメータ:"
                                    + string.Join(",", TelviVia.Commons.VariableUxer.Args) + "]";
                    return false;
                }
                targetStartDate = argParsedDate;
            }
            if (targetStartDate != null)
            {
                startDate = (DateTime)targetStartDate;
                return true;
            }
            else
            {
                // Without an argument the offset defaults to "0", so a missing key means today. A
                // non-integer value such as "abc" fails.
                string daysToStartOffset = iniDic.GetValueOrDefault(DIC_KEY_DAYS_TO_START_OFFSET, "0");
                if (!int.TryParse(daysToStartOffset, out int daysToStartOffsetInt))
                {
                    resultMessage = "設定ファイルの開始日オフセット（加算日数）の設定値が不正です。[" + daysToStartOffset + "]";

                    return false;
                }
                // For example, DaysToStartOffset -1 yields yesterday at midnight, and 3 yields
                // three days after today.
                startDate = DateTime.Today.AddDays(daysToStartOffsetInt);
                return true;
            }
            #endregion
        }
        #endregion
        #region 開始日＋オフセットで確定した日付を終了日として取得する
        /// <summary>
        /// 開始日＋オフセットで確定した日付を終了日として取得する
        /// </summary>
        public static bool TryGetEndDate(Dictionary<string, string> iniDic, 
                                       DateTime startDate , 
                                       out DateTime? endDate,
                                       out string resultMessage)
        {
            endDate = null;
            resultMessage = string.Empty;
            string daysToEndOffset = iniDic.GetValueOrDefault(DIC_KEY_DAYS_TO_END_OFFSET, string.Empty);
            // An empty or absent DaysToEndOffset counts as success with endDate left null, so
            // callers must accept an open-ended range.
            if (string.IsNullOrEmpty(daysToEndOffset))
            {
                return true;
            }
            if (!int.TryParse(daysToEndOffset, out int daysToEndOffsetInt))
            {
                resultMessage = "設定ファイルの終了日オフセット（加算日数）の設定値が不正です。[" + daysToEndOffset + "]";
                return false;
            }
            // For example, a start of today with DaysToEndOffset 7 gives today plus seven days,
            // while -2 gives a date before the start.
            endDate = startDate.AddDays(daysToEndOffsetInt);
            return true;
            #endregion
        }
    }
}
