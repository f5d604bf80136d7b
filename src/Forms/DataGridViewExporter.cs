/*
 * Writes a DataGridView's contents to an .xlsx workbook with ClosedXML, as the user sees them.
 * Hidden columns, hidden rows and the new-row placeholder are left out, and columns follow display
 * order. Row 1 holds bold grey headers and data starts at row 2. Each cell is written as a number,
 * date, duration, boolean or text according to its type. ExportVisibleToExcelWithDialog asks for a
 * path and then calls ExportVisibleToExcel, which creates the target folder if needed and saves.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ClosedXML.Excel;

namespace TelviVia.Forms
{
    /// <summary>
    /// DataGridView の表示内容を Excel にエクスポート（ClosedXML 使用）
    /// - 非表示の列/行は除外
    /// - 列の表示順に従って出力
    /// - 型に応じて適切に書式設定
    /// </summary>
    public static class DataGridViewExporter
    {
        public static void ExportVisibleToExcel(DataGridView dgv, string filePath, string sheetName = "Export")
        {
            // Arguments are checked before any workbook is built, so bad input writes nothing.
            if (dgv == null) throw new ArgumentNullException(nameof(dgv));
            if (string.IsNullOrWhiteSpace(filePath)) throw new ArgumentException("filePath is required.", nameof(filePath));

            // 列: 表示中のみ / 表示順 (DisplayIndex) で並べる
            var visibleCols = dgv.Columns.Cast<DataGridViewColumn>()
                .Where(c => c.Visible)
                .OrderBy(c => c.DisplayIndex)
                .ToList();

            // 行: 表示中かつ New 行以外
            var visibleRows = dgv.Rows.Cast<DataGridViewRow>()
                .Where(r => r.Visible && !r.IsNewRow)
                .ToList();

            using (var wb = new XLWorkbook())
            {
                // A blank or whitespace sheet name falls back to "Sheet1".
                var ws = wb.Worksheets.Add(string.IsNullOrWhiteSpace(sheetName) ? "Sheet1" : sheetName);

                // ===== ヘッダー =====
                int headerRow = 1;
                int colOut = 1;
                foreach (var col in visibleCols)
                {
                    // HeaderText が空なら Name をフォールバック
                    ws.Cell(headerRow, colOut).Value = string.IsNullOrEmpty(col.HeaderText) ? col.Name : col.HeaderText;
                    ws.Cell(headerRow, colOut).Style.Font.Bold = true;
                    ws.Cell(headerRow, colOut).Style.Fill.BackgroundColor = XLColor.LightGray;
                    ws.Cell(headerRow, colOut).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                    colOut++;
                }

                // ===== データ本体 =====
                int rowOut = 2;
                foreach (var row in visibleRows)
                {
                    colOut = 1;
                    foreach (var col in visibleCols)
                    {
                        // Cells are read by the column's model Index while colOut follows display
                        // order; e.g. a column with Index 3 dragged to DisplayIndex 0 is read from
                        // Cells[3] and written to column A.
                        var cell = row.Cells[col.Index];
                        var value = cell.Value;

                        // セルの値を格納
                        if (value == null || value == DBNull.Value)
                        {
                            // Null and DBNull give an empty cell with no value or formatting.
                            ws.Cell(rowOut, colOut).Clear(XLClearOptions.All);
                        }
                        else
                        {
                            // The column's declared ValueType wins over the runtime type. Without
                            // a declared type (null, or object as a text-box cell reports), the
                            // value's own type decides, so a number stored as a string stays text.
                            var type = cell.ValueType != null && cell.ValueType != typeof(object) ? cell.ValueType : value.GetType();
                            // A nullable type (int? and the like) counts as its underlying type.
                            type = Nullable.GetUnderlyingType(type) ?? type;

                            // These four integer types are widened to Int64; other integer types
                            // such as uint or ulong fall through to the string branch.
                            if (type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(byte))
                            {
                                // Convert also parses a string value when the declared type is
                                // numeric, e.g. "42" in an int column is written as the number 42.
                                ws.Cell(rowOut, colOut).Value = Convert.ToInt64(value);
                            }
                            else if (type == typeof(decimal))
                            {
                                ws.Cell(rowOut, colOut).Value = Convert.ToDecimal(value);
                            }
                            else if (type == typeof(double) || type == typeof(float))
                            {
                                ws.Cell(rowOut, colOut).Value = Convert.ToDouble(value);
                            }
                            else if (type == typeof(DateTime))
                            {
                                ws.Cell(rowOut, colOut).Value = Convert.ToDateTime(value);
                            }
                            else if (type == typeof(TimeSpan))
                            {
                                // Excel には Duration（[h]:mm:ss）が望ましい
                                var ts = (TimeSpan)value;
                                // Excel stores a duration as a fraction of a day; the [h] format
                                // keeps counting hours past 24, so 1 day 2 hours shows as 26:00:00
                                // instead of 02:00:00.
                                ws.Cell(rowOut, colOut).Value = ts;                     // TimeSpan 直書き
                                ws.Cell(rowOut, colOut).Style.NumberFormat.Format = "[h]:mm:ss"; // 24時間超を表示
                            }
                            else if (type == typeof(bool))
                            {
                                ws.Cell(rowOut, colOut).Value = Convert.ToBoolean(value);
                            }
                            else
                            {
                                // それ以外は文字列に
                                ws.Cell(rowOut, colOut).Value = value.ToString();
                            }
                        }
                        colOut++;
                    }
                    rowOut++;
                }

                // rowOut is one past the last written row; with no visible rows it stays 2, so
                // lastRow is 1 and the range still covers the header.
                int lastRow = rowOut - 1;
                int lastCol = visibleCols.Count;

                // ===== 罫線＋オートフィルタ＋列幅 =====
                if (lastCol > 0 && lastRow > 0)
                {
                    // The range spans header plus data, e.g. 3 columns and 5 data rows give A1:C6;
                    // since lastRow is at least 1, only a grid without visible columns skips
                    // borders, filter and sizing.
                    var usedRange = ws.Range(1, 1, lastRow, lastCol);

                    // 罫線
                    usedRange.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
                    usedRange.Style.Border.InsideBorder = XLBorderStyleValues.Thin;

                    // オートフィルタ
                    usedRange.SetAutoFilter();

                    // 列幅を内容に合わせて
                    ws.Columns(1, lastCol).AdjustToContents();
                }

                // 出力先のフォルダが無ければ作成
                string outputDir = Path.GetDirectoryName(filePath);
                // GetDirectoryName gives an empty string for a bare name such as "out.xlsx", which
                // then saves relative to the current directory; CreateDirectory does nothing for a
                // folder that already exists.
                if (!string.IsNullOrEmpty(outputDir))
                    Directory.CreateDirectory(outputDir);

                // 保存
                wb.SaveAs(filePath);
            }
        }

        /// <summary>
        /// 保存ダイアログを表示して Excel へ出力する
        /// </summary>
        /// <param name="dgv"></param>
        /// <param name="defaultFileName"></param>
        public static void ExportVisibleToExcelWithDialog(DataGridView dgv, string defaultFileName = "export.xlsx")
        {
            // OverwritePrompt asks before replacing an existing file, and AddExtension appends
            // .xlsx when the typed name has no extension.
            using (var sfd = new SaveFileDialog
            {
                Filter = "Excel Workbook (*.xlsx)|*.xlsx",
                FileName = defaultFileName,
                OverwritePrompt = true,
                AddExtension = true
            })
            {
                // Cancelling exports nothing and shows no message; the sheet is always named
                // "Export".
                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    ExportVisibleToExcel(dgv, sfd.FileName, "Export");
                    MessageBox.Show("Excelにエクスポートしました。", "完了", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }
    }
}
