using System;

using ClosedXML.Excel;
using System.Text.RegularExpressions;

namespace TelviVia.IO.Excel
{
    /// <summary>
    /// Excel操作ユーティリティクラス
    /// </summary>
    public class XlUxer
    {


        /// <summary>
        /// セル参照等の取得用（制御用の設定等が効いてるセル等を一度確認してからか中央のセル参照するイメージ）
        /// ※記入用のセルの指定はそれ用の書く処理でやるため、この関数の用途はあくまでも参照だけなので注意。
        /// 例）セルが文字を記載可能な状態になってるかどうかは詳細情報が分からず、セル参照のみで判断したい場合、
        /// 記入制御セルが別に設定されてることも多い為、参照の前にこの関数を使って指す記録可能なセルかどうかを判断してからしよう。
        /// </summary>
        /// <param name="sheet">シート</param>
        /// <param name="a1Address">A1形式アドレス</param>
        /// <returns></returns>
        public static IXLCell GCell(IXLWorksheet sheet, string a1Address)
        {
            IXLCell cell = sheet.Cell(a1Address);
            return GCell(cell);
        }

        /// <summary>
        /// セル参照等の取得用（制御用の設定等が効いてるセル等を一度確認してからか中央のセル参照するイメージ）
        /// </summary>
        /// <param name="sheet">シート</param>
        /// <param name="row">行</param>
        /// <param name="col">列</param>
        /// <returns></returns>
        public static IXLCell GCell(IXLWorksheet sheet, int row, int col)
        {
            IXLCell cell = sheet.Cell(row, col);
            return GCell(cell);
        }

        /// <summary>
        /// セル参照等の取得用（制御用の設定等が効いてるセル等を一度確認してからか中央のセル参照するイメージ）
        /// </summary>
        /// <param name="cell">シートの座標指定のセル</param>
        /// <returns></returns>
        public static IXLCell GCell(IXLCell cell)
        {
            // Returns the top-left cell of the merge area, which holds the value of a merged
            // range; a cell that is not merged is returned as is.
            bool merge = cell.IsMerged();





            // すでに Empty 状態で取得できている場合でも、
            // もし結合セルならその一部とみなして「代表セル」を取得する
            if (merge)
            {

                return cell.MergedRange().FirstCell();
            }

            return cell;
        }


        /// <summary>
        /// 文字列がA1指定の文字列書式かどうか
        /// </summary>
        /// <param name="a1Address">文字列</param>
        /// <param name="normalizedAddress">入力がA1番地把握能だった時に、入力（a1Address）が小文字混じりでもと解釈できた時に大文字にして保持される。</param>
        /// <returns>true・・・正常なセル指定だった、false・・・正規表現エラー等</returns>
        public static bool TryValidateA1CellAddress(string a1Address, out string normalizedAddress)
        {
            normalizedAddress = null;

            if (string.IsNullOrWhiteSpace(a1Address))
                return false;

            // No upper range check is done here, so ZZZ99999999 passes; use IsValidA1Format for
            // Excel limits.
            var regex = new Regex("^[A-Z]{1,3}[1-9][0-9]*$", RegexOptions.IgnoreCase);
            if (!regex.IsMatch(a1Address))
                return false;

            normalizedAddress = a1Address.ToUpperInvariant();
            return true;
        }


        /// <summary>
        /// 列記号を列番号に変換
        /// </summary>
        /// <param name="colLetter">A A1番地的な文字列（1行目の事）</param>
        /// <returns></returns> 失敗時はint.MinValue、成功時は1以上が返る
        public static int GetColNo(string colLetter)
        {

            if (!TryConvertColLetterToNumber(colLetter, out var colNo))
            {

                // int.MinValue is returned on failure, so callers must check for it before using
                // the result as an index.
                return int.MinValue;
            }
            return colNo;
        }


        /// <summary>
        /// 列記号を列番号に変換
        /// </summary>
        /// <param name="colLetter">列記号</param>
        /// <param name="colNo">変換した列番号</param>
        /// <returns>true:変換成功、false:変換失敗（ExcelColLooseクラス定義範囲外の値etc）</returns>
        public static bool TryConvertColLetterToNumber(string colLetter, out int colNo)
        {
            colNo = int.MinValue;

            // The pattern allows names of one to three letters; the XFD limit of 16384 is then
            // enforced by the number check.
            if (!Regex.IsMatch(colLetter, @"^(?i)([A-Z]|[A-Z]{2}|[A-Z]{3})$"))
            {
                return false;
            }

            colLetter = colLetter.ToUpper();

            int num = 0;
            foreach (var ch in colLetter)
            {
                num = num * 26 + (ch - 'A' + 1);
            }

            if (num > (16384) || num < 1) return false;

            colNo = num;

            return true;
        }
    }
}
