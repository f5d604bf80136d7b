/*
 * Turns a 1-based column number into its Excel letters, the reverse of ColumnNameToNumber.
 */
using System;

namespace TelviVia.IO.Excel
{
    /// <summary>
    /// Excelの列操作ユーティリティ
    /// </summary>
    public static class ExcelColumnHelperUxer
    {
        /// <summary>
        /// 指定されたExcelのセルの列番号を列記号に変換する。
        /// </summary>
        /// <param name="columnNumber">列番号</param>
        /// <returns>列記号</returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public static string GetExcelColumnLetter(int columnNumber)
        {
            if (columnNumber < 1)
                throw new ArgumentOutOfRangeException(nameof(columnNumber), "Column number must be >= 1");

            string columnLetter = string.Empty;
            while (columnNumber > 0)
            {
                // Subtracting one first maps 1–26 onto A–Z; for 28 the first pass gives 27 % 26 =
                // 1, "B", then 27 / 26 = 1 gives "A", so "AB". No upper limit is checked.
                columnNumber--; // ゼロベースに直す
                columnLetter = (char)('A' + (columnNumber % 26)) + columnLetter;
                columnNumber /= 26;
            }
            return columnLetter;
        }




    }
}
