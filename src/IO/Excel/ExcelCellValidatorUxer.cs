/*
 * Checks whether a string is an A1-style cell reference within the sheet limits of column XFD
 * (16384) and row 1048576, using ColumnNameToNumber for the letters.
 */
using System;
using System.Text.RegularExpressions;

namespace TelviVia.IO.Excel
{
    /// <summary>
    /// Excel用 サンクUxerクラス。Excelセル（A1番地）をチェックする。
    /// </summary>
    public static class ExcelCellValidatorUxer
    {
        /// <summary>
        /// A1形式の番地「いずれか16,384以下の列番号（1,2,3,…16,383,16,384）＋1～1,048,576以下の行番号（1,2,3…,1,048,575,1,048,576）の組」かどうかを確認する。
        /// </summary>
        /// <param name="cellRef"></param>
        /// <returns> true・・・セル（A1番地）である、false・・・Excelのセル（A1番地）ではない。</returns>
        public static bool IsValidA1Format(string cellRef)
        {



            if (string.IsNullOrWhiteSpace(cellRef))
                return false;

            // Uppercasing first lets "b12" match; the pattern allows one to three letters and up
            // to seven row digits with no leading zero, so "A0" and "A01" fail here.
            var match = Regex.Match(cellRef.ToUpperInvariant(), @"^([A-Z]{1,3})([1-9][0-9]{0,6})$");
            if (!match.Success)
                return false;

            string colStr = match.Groups[1].Value;
            string rowStr = match.Groups[2].Value;

            // 列チェック（XFDまで）
            int colNum = ColumnNameToNumber(colStr);
            // Three letters reach 18278 (ZZZ), so this rejects names past XFD such as "XFE".
            if (colNum > 16384)
                return false;

            // 行チェック
            if (int.TryParse(rowStr, out int row))
            {
                // Seven digits always fit an int, so only the upper bound matters; "A1048577"
                // fails.
                return row >= 1 && row <= 1048576;
            }

            return false;

        }



        /// <summary>
        /// 列の論理名（A1番地の列位置的な名称）を列番号に変換する。
        /// </summary>
        /// <param name="columnName">Aとか</param>
        /// <returns>A形式の時は1が返る。</returns>
        public static int ColumnNameToNumber(string columnName)
        {
            // Base 26 with no zero digit: "AB" gives 1*26+2 = 28. Characters are not checked, and
            // an empty string gives 0.
            int number = 0;
            foreach (char c in columnName)
            {
                number *= 26;
                number += (c - 'A' + 1);
            }

            return number;
        }



    }
}
