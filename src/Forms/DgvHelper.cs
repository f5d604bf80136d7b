/*
 * Configures WinForms DataGridView controls and saves and restores their column layout, fonts,
 * header colours and row data. Settings go through IniHelper under a section built from the grid's
 * parent name and grid name, except header colours, which use the form's name. Save methods write
 * values, mostly comma-separated, that the matching Load methods parse back. Row data goes to a
 * TSV file named after the form and grid. BindListWithAttributeHeaders wires CellFormatting and
 * DataBindingComplete so that each bind runs ApplyAttributeHeaders, which sets header text,
 * alignment, visibility and read-only state from T's property attributes and an ini CSV; the Load
 * methods walk existing columns, so they have effect only once columns exist.
 */
using TelviVia.Commons;
using TelviVia.Ini;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace TelviVia.Forms
{
    /// <summary>
    /// All members are static and the class keeps no state of its own; each call works only on the
    /// grid and form passed in, plus the ini values or TSV file it reads or writes.
    /// </summary>
    public class DgvHelper
    {
        #region DataGridView系
        /// <summary>
        /// DataGridView 標準初期化処理関数
        /// </summary>
        /// <param name="dgv">DataGridView</param>
        public static void Initialize(DataGridView dgv)
        {
            // With full-row selection, setting CurrentCell, as SearchGrid and MoveRow do,
            // highlights the whole row.
            dgv.SelectionMode = DataGridViewSelectionMode.FullRowSelect;

            dgv.RowHeadersVisible = false;
            // The grid is read-only and users cannot add or delete rows or drag columns into a new
            // order, but they can widen columns, which DgvSaveColWidth can persist.
            dgv.ReadOnly = true;
            dgv.AllowUserToAddRows = false;
            dgv.AllowUserToDeleteRows = false;
            dgv.AllowUserToOrderColumns = false;
            dgv.AllowUserToResizeColumns = true;
            dgv.AllowUserToResizeRows = false;

            dgv.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dgv.DefaultCellStyle.Padding = new Padding(0);
            // Rows size to their tallest cell content, so a font change followed by AutoResizeRows
            // recomputes heights.
            dgv.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;

            // ちらつき防止属性
            // DoubleBuffered is a non-public property of Control, so it can only be set through
            // reflection; it reduces flicker when the grid is redrawn.
            var propertyInfo = typeof(DataGridView).GetProperty("DoubleBuffered", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            propertyInfo.SetValue(dgv, true, null);
        }

        /// <summary>
        /// Attribute(DisplayName, Browsable, ReadOnly) バインド＋ヘッダ適用。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="grid"></param>
        /// <param name="source"></param>
        /// <param name="isForce"></param>
        public static void BindListWithAttributeHeaders<T>(DataGridView grid, IList<T> source, bool isForce = false)
        {
            // すでにバインド済みなら何もしない（多重登録防止）
            if (grid.DataSource != null && !isForce) { return; }

            grid.DataBindingComplete += (_, __) => ApplyAttributeHeaders<T>(grid);
            // Formats every cell as it is painted. Null becomes an empty string, and bools pass
            // through untouched so a check box column still receives a bool. Other values are
            // turned into text with ToString only when the column has no Format string; with a
            // Format set, the grid applies that format itself.
            grid.CellFormatting += (_, e) =>
            {
                try
                {
                    // null はそのまま表示（""）
                    if (e.Value == null)
                    {
                        e.Value = string.Empty;
                        // Setting FormattingApplied stops the grid from formatting the value
                        // again.
                        e.FormattingApplied = true;
                        return;
                    }

                    // bool 型は文字列変換しない（チェックボックスになる）
                    if (e.Value is bool)
                    {
                        // 何もしない（そのままチェックボックスに）
                        return;
                    }
                    // Format が指定されてない場合にだけ ToString() する
                    if (string.IsNullOrEmpty(grid.Columns[e.ColumnIndex].DefaultCellStyle.Format))
                    {
                        e.Value = e.Value.ToString();
                        e.FormattingApplied = true;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception while formatting is reported in a message box rather than
                    // propagated out of the event.
                    MessageBox.Show(ex.Message);
                }
            };
            // Columns are generated from T's public properties when the data source is assigned
            // below, and that assignment is what fires DataBindingComplete.
            grid.AutoGenerateColumns = true;
            // Attribute付きBindingList作成
            var blist = source as BindingList<T> ?? new BindingList<T>(source);

            // A list that is already a BindingList<T> is used as is, so change notifications
            // raised through it reach the grid. Any other IList<T> is wrapped in a new
            // BindingList<T>. The BindingSource sits between the list and the grid.
            var bs = new BindingSource { DataSource = blist };
            grid.DataSource = bs;
            //指定する場合は、DisplayName属性値、BrowsableAttribute属性値、ReadOnlyAttribute,TagにPropertyDescriptor
            //適用方法は、Formから、公開プロパティーに属性を設定して使います。
        }
        /// <summary>
        /// DataGridView に Attribute ヘッダを適用（T の属性から）
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="grid"></param>
        public static void ApplyAttributeHeaders<T>(DataGridView grid)
        {
            // Per-column header text is a comma-separated list read from section
            // "ParentName.GridName", key DisplayNameCsv, and looked up by column Index. A comma
            // inside a header is stored as @@@COMMA@@@ and turned back into a comma below. A
            // missing key or empty entry keeps the attribute name.
            var csv = IniHelper.ReadValue(null, $"{grid.Parent.Name}.{grid.Name}", KEY_NAME_DISPLAY_NAME_CSV, "");
            // Property descriptors are keyed by name so each column can find the property it is
            // bound to. They carry DisplayName, Browsable and ReadOnly from T's attributes.
            Dictionary<string , PropertyDescriptor> props = TypeDescriptor.GetProperties(typeof(T)).Cast<PropertyDescriptor>().ToDictionary(p => p.Name);

            foreach (DataGridViewColumn col in grid.Columns)
            {
                // Bound columns are matched by DataPropertyName. Columns with no matching property
                // of T are left untouched.
                var key = col.DataPropertyName ?? col.Name;
                if (key == null) continue;

                if (props.TryGetValue(key, out var prop))
                {
                    // Tag keeps the descriptor so other code can reach the bound property from the
                    // column.
                    col.Tag = prop;
                    col.HeaderText = prop.DisplayName;
                    // Header text priority: the non-empty ini entry at this column's index,
                    // otherwise DisplayName, which is the property name when no DisplayName
                    // attribute is set.
                    string headerText = StringUxer.GetStringByIndexFormCsv(csv, col.Index, string.Empty).Replace("@@@COMMA@@@", ",");

                    if (!string.IsNullOrEmpty(headerText)) col.HeaderText = headerText;

                    // 方向指定（L/C/R）
                    DataGridViewContentAlignment alignment =
                        col.HeaderText.IndexOf("[R]") >= 0 ? DataGridViewContentAlignment.MiddleRight :
                        col.HeaderText.IndexOf("[C]") >= 0 ? DataGridViewContentAlignment.MiddleCenter :
                        DataGridViewContentAlignment.MiddleLeft;
                    // Tags in the header text set the cell alignment, not the header alignment,
                    // which Initialize centres. [R] wins over [C], and anything else gives left
                    // alignment. Example: ini entry "Amount[R]" right-aligns the cells and shows
                    // the header "Amount".
                    col.DefaultCellStyle.Alignment = alignment;

                    // 方向指定パターンを除去
                    col.HeaderText = col.HeaderText.Replace("[L]", "").Replace("[C]", "").Replace("[R]", "");

                    // 表示・編集可否属性を反映
                    var browsable = prop.Attributes.OfType<BrowsableAttribute>().FirstOrDefault();
                    // A property marked [Browsable(false)] hides its column and skips the
                    // read-only step below.
                    if (browsable != null && !browsable.Browsable)
                    {
                        col.Visible = false;
                        // 以下は不要になるので処理から外してよい
                        continue;
                    }

                    // Read-only follows the descriptor, which is true for [ReadOnly(true)] or a
                    // property without a public setter. Initialize also makes the whole grid
                    // read-only, so this only matters once dgv.ReadOnly is turned off.
                    col.ReadOnly = prop.IsReadOnly;

                }
            }
        }
        /// <summary>
        /// Writes each column's width in column Index order, not display order, as comma-separated
        /// numbers. For example, three columns save as "120,80,200" in section
        /// "ParentName.GridName".
        /// </summary>
        public static void DgvSaveColWidth(DataGridView dgv)
        {
            var section = $"{dgv.Parent.Name}.{dgv.Name}";
            List<int> list = new List<int>();
            foreach (DataGridViewColumn column in dgv.Columns)
                list.Add(column.Width);
            IniHelper.WriteValue(null, section, INI_KEY_COL_WIDTH_CSV, string.Join(",", list));
        }
        public static void DgvLoadColWidth(DataGridView dgv)
        {
            var section = $"{dgv.Parent.Name}.{dgv.Name}";
            // A missing key gives "", which splits into one empty entry. That entry fails to parse
            // at the first column, so no widths change.
            List<string> list = IniHelper.ReadValue(null, section, INI_KEY_COL_WIDTH_CSV, "").Split(new char[1] { ',' }).ToList();
            foreach (DataGridViewColumn column in dgv.Columns)
            {
                // Stops at the first column with no saved entry or an unparsable one. Earlier
                // columns take the saved widths and later ones keep their current widths. Example:
                // "120,abc" on three columns sets only column 0.
                if (list.Count - 1 < column.Index)
                {
                    break;
                }
                if (!int.TryParse(list[column.Index], out var result))
                {
                    break;
                }
                column.Width = result;
            }
        }
        private const string INI_KEY_COL_WIDTH_CSV = "ColWidthCsv";
        /// <summary>
        /// DGVのフォントを選択してIniファイルに保存
        /// </summary>
        /// <param name="form"></param>
        /// <param name="dgv"></param>
        public static void DgvSelectFont(Form form, DataGridView dgv)
        {
            // SelectFont is given the form name and the key "GridName.Font". When it returns
            // false, the grid keeps its font and nothing is written.
            if (!ContextMenuFunction.FontUxer.SelectFont(form, form.Name, dgv.Name + ".Font", dgv.DefaultCellStyle.Font, out var font))
            {
                return;
            }
            // The font is applied first and then saved, so the ini holds what the header style now
            // carries: name, size and bold only.
            DgvSetFontFromFont(dgv, font);

            // iniに保存
            DgvSaveFontToIni(dgv);
        }
        /// <summary>
        /// These keys are ini entry names. ColDisplayIndexCsv holds "Name=Index" pairs for
        /// DgvLoadColDisplayIndex, while KEY_NAME_DISPLAY_INDEX_CSV holds plain indices for
        /// SetColumnDisplayIndexFromIni.
        /// </summary>
        private const string INI_KEY_COL_FROZEN_CSV = "ColFrozenCsv";
        private const string INI_KEY_COL_VISIBLE_CSV = "ColVisibleCsv";
        private const string INI_KEY_DGV_HEADER_BACK_COLOR = "DgvHeaderBackColor";
        private const string INI_KEY_COL_DISPLAY_INDEX_CSV = "ColDisplayIndexCsv";
        private const string INI_KEY_DGV_ROW_HEADER_HEIGHT = "DgvRowHeaderHeight";
        private const string INI_KEY_FONT_CSV = "Font";
        /// <summary>
        /// 指定フォントをDGVに設定
        /// </summary>
        /// <param name="dgv"></param>
        /// <param name="font"></param>
        public static void DgvSetFontFromFont(DataGridView dgv, Font font)
        {
            // Only family, size and bold carry over, so italic, underline and strikeout in the
            // chosen font are dropped. Cells and headers share one Font instance.
            var dgvFont = new Font(font.Name, font.Size, font.Bold ? FontStyle.Bold : FontStyle.Regular);
            dgv.DefaultCellStyle.Font = dgvFont;
            dgv.ColumnHeadersDefaultCellStyle.Font = dgvFont;
            // Rows are resized so their heights fit the new font.
            dgv.AutoResizeRows();
        }
        /// <summary>
        /// DGVフォント情報のiniへの保存
        /// </summary>
        /// <param name="dgv"></param>
        public static void DgvSaveFontToIni(DataGridView dgv)
        {
            // フォント情報をiniに保存
            var font =
                dgv.ColumnHeadersDefaultCellStyle.Font.Name + "," +
                dgv.ColumnHeadersDefaultCellStyle.Font.Size.ToString() + "," +
                dgv.ColumnHeadersDefaultCellStyle.Font.Bold.ToString();

            // The stored value is "Name,Size,Bold" taken from the header font. For example, a bold
            // 10.5-point font saves as its family name followed by ",10.5,True", which
            // DgvLoadFontFromIni splits back into three parts.
            IniHelper.WriteValue(null, dgv.Parent.Name + "." + dgv.Name, INI_KEY_FONT_CSV, font);
        }
        /// <summary>
        /// DGVのフォント情報をのiniから復帰
        /// </summary>
        /// <param name="dgv"></param>
        public static void DgvLoadFontFromIni(DataGridView dgv)
        {
            // The current header font, in the same format, is the default for a missing key and
            // the fallback for a malformed value.
            var defaultFont =
                dgv.ColumnHeadersDefaultCellStyle.Font.Name + "," +
                dgv.ColumnHeadersDefaultCellStyle.Font.Size.ToString() + "," +
                dgv.ColumnHeadersDefaultCellStyle.Font.Bold.ToString();

            var iniFont = IniHelper.ReadValue(null, dgv.Parent.Name + "." + dgv.Name, INI_KEY_FONT_CSV, defaultFont);
            var fontParts = iniFont.Split(',');

            // A value that does not split into exactly three parts is replaced as a whole by the
            // current font. Within three parts, a bad size or bold flag falls back on its own.
            // Example: "X,big,True" keeps the current size but sets bold.
            if (fontParts.Length != 3) fontParts = defaultFont.Split(new char[] { ',' });

            if (!float.TryParse(fontParts[1], out var size)) size = dgv.ColumnHeadersDefaultCellStyle.Font.Size;
            if (!bool.TryParse(fontParts[2], out var bold)) bold = dgv.ColumnHeadersDefaultCellStyle.Font.Bold;

            // The name is passed to Font as read. Cells and headers then get the same font, and
            // rows are resized to it.
            Font font = new Font(fontParts[0], size, bold ? FontStyle.Bold : FontStyle.Regular);

            dgv.DefaultCellStyle.Font = font;
            dgv.ColumnHeadersDefaultCellStyle.Font = font;
            dgv.AutoResizeRows();
        }
        private const string KEY_NAME_DISPLAY_INDEX_CSV = "DisplayIndexCsv";
        private const string KEY_NAME_DISPLAY_NAME_CSV = "DisplayNameCsv";
        private const string KEY_NAME_COLUMN_VISIBLE_CSV = "ColumnVisibleCsv";
        /// <summary>
        /// データグリッドビューの列の順序、表示・非表示をiniファイルから復帰
        /// </summary>
        /// <param name="dgv"></param>
        public static void SetColumnDisplayIndexFromIni(DataGridView dgv)
        {
            // Restores column order from key DisplayIndexCsv, which holds one display index per
            // column in Index order, then visibility from ColumnVisibleCsv. Any early return in
            // the order step also skips the visibility step.
            List<int> list;
            //列の順序
            var displayIndexCsv = IniHelper.ReadValue(null, $"{dgv.Parent.Name}.{dgv.Name}", KEY_NAME_DISPLAY_INDEX_CSV, "");
            if (string.IsNullOrEmpty(displayIndexCsv)) return;

            var displayIndexs = displayIndexCsv.Split(',');
            // The saved list must have exactly one entry per column; otherwise the order and
            // visibility are left unchanged.
            if (displayIndexs.Length != dgv.Columns.Count)
            {
                return;
            }

            list = new List<int>();
            // int.Parse throws on a non-numeric entry.
            foreach (var displayIndex in displayIndexs) list.Add(int.Parse(displayIndex));

            // Display positions are assigned in ascending order, each to the column whose stored
            // value equals it, so shifts caused by earlier assignments are settled by later ones.
            // Example: "2,0,1" gives position 0 to column 1, position 1 to column 2 and position 2
            // to column 0.
            for (var i = 0; i < dgv.Columns.Count; i++)
            {
                var columnIndex = list.IndexOf(i);
                dgv.Columns[columnIndex].DisplayIndex = i;
            }

            //列の表示・非表示
            var columnVisibleCsv = IniHelper.ReadValue(null, $"{dgv.Parent.Name}.{dgv.Name}", KEY_NAME_COLUMN_VISIBLE_CSV, "");

            if (string.IsNullOrEmpty(columnVisibleCsv)) return;

            var columnVisibles = columnVisibleCsv.Split(',');

            if (columnVisibles.Length != dgv.Columns.Count)
            {
                return;
            }

            var columnVisibleList = new List<bool>();
            foreach (var columnVisible in columnVisibles)
            {
                // An entry that is not a valid bool shows the column. By contrast,
                // DgvLoadColVisible stops at the first bad entry.
                columnVisibleList.Add(bool.TryParse(columnVisible, out var visible) ? visible : true);
            }

            for (var i = 0; i < dgv.Columns.Count; i++)
            {
                dgv.Columns[i].Visible = columnVisibleList[i];
            }
        }
        /// <summary>
        /// データグリッドビューの行をIndexで指定して上下に移動
        /// </summary>
        /// <param name="dgv"></param>
        /// <param name="rowIndex"></param>
        /// <param name="moveUp"></param>
        public static void MoveRow(DataGridView dgv, int rowIndex, bool moveUp)
        {
            int newIndex = moveUp ? rowIndex - 1 : rowIndex + 1;

            // The upper bound leaves out the new-row placeholder when AllowUserToAddRows is on.
            // Example: five rows including the placeholder allow targets 0 to 3, so moving row 3
            // down does nothing.
            if (newIndex < 0 || newIndex >= dgv.Rows.Count - (dgv.AllowUserToAddRows ? 1 : 0))
            {
                return; // 範囲外なら移動しない
            }

            DataGridViewRow row = dgv.Rows[rowIndex];
            // The same row object is removed and reinserted, so its cell values move with it.
            dgv.Rows.RemoveAt(rowIndex);
            dgv.Rows.Insert(newIndex, row);
            // Selection and the current cell follow the moved row. Cells[0] is the first column by
            // Index, not by display order.
            dgv.ClearSelection();
            dgv.Rows[newIndex].Selected = true;
            dgv.CurrentCell = dgv.Rows[newIndex].Cells[0];

        }
        /// <summary>
        /// DGVのヘッダー行の高さを iniファイルに保存
        /// </summary>
        /// <param name="dgv"></param>
        public static void DgvSaveHeaderHeight(DataGridView dgv)
        {
            var section = $"{dgv.Parent.Name}.{dgv.Name}";
            // Stores the column header height as an integer string.
            IniHelper.WriteValue(null, section, INI_KEY_DGV_ROW_HEADER_HEIGHT, dgv.ColumnHeadersHeight.ToString());
        }
        /// <summary>
        /// DGVのヘッダー行の高さを iniファイルから復帰
        /// </summary>
        /// <param name="dgv"></param>
        public static void DgvLoadHeaderHeight(DataGridView dgv)
        {
            var section = $"{dgv.Parent.Name}.{dgv.Name}";
            var iniHeight = IniHelper.ReadValue(null, section, INI_KEY_DGV_ROW_HEADER_HEIGHT, dgv.ColumnHeadersHeight.ToString());

            // A missing or non-integer value keeps the current height.
            dgv.ColumnHeadersHeight = int.TryParse(iniHeight, out var height) ? height : dgv.ColumnHeadersHeight;
        }
        /// <summary>
        /// データグリッドビューの列を全て表示状態にする
        /// </summary>
        /// <param name="dgv"></param>
        public static void DgvRedispAllColumn(DataGridView dgv)
        {
            // Only Visible changes here; the ini keeps the old flags until DgvSaveColVisible is
            // called.
            foreach (DataGridViewColumn dgvColumn in dgv.Columns) dgvColumn.Visible = true;
        }
        /// <summary>
        /// iniに列の表示・非表示を保存
        /// </summary>
        /// <param name="dgv"></param>
        public static void DgvSaveColVisible(DataGridView dgv)
        {
            var section = $"{dgv.Parent.Name}.{dgv.Name}";
            List<bool> list = new List<bool>();
            foreach (DataGridViewColumn column in dgv.Columns)
                list.Add(column.Visible);
            // Writes one flag per column in Index order, for example "True,False,True".
            IniHelper.WriteValue(null, section, INI_KEY_COL_VISIBLE_CSV, string.Join(",", list));
        }
        /// <summary>
        /// iniから列の表示・非表示を復帰
        /// </summary>
        /// <param name="dgv"></param>
        public static void DgvLoadColVisible(DataGridView dgv)
        {
            var section = $"{dgv.Parent.Name}.{dgv.Name}";
            List<string> list = IniHelper.ReadValue(null, section, INI_KEY_COL_VISIBLE_CSV, "").Split(new char[1] { ',' }).ToList();
            foreach (DataGridViewColumn column in dgv.Columns)
            {
                // Uses the same stop-at-first-gap rule as DgvLoadColWidth: a missing or invalid
                // entry leaves that column and all later ones as they are.
                if (list.Count - 1 < column.Index)
                {
                    break;
                }
                if (!bool.TryParse(list[column.Index], out var result))
                {
                    break;
                }
                column.Visible = result;
            }
        }
        /// <summary>
        /// DGVの列の表示順序を iniファイルに保存
        /// </summary>
        /// <param name="dgv"></param>
        public static void DgvSaveColDisplayIndex(DataGridView dgv)
        {
            var section = $"{dgv.Parent.Name}.{dgv.Name}";
            List<string> list = new List<string>();
            foreach (DataGridViewColumn column in dgv.Columns)
                list.Add($"{column.Name}={column.DisplayIndex}");
            IniHelper.WriteValue(null, section, INI_KEY_COL_DISPLAY_INDEX_CSV, string.Join(",", list));
        }
        /// <summary>
        /// DGVの列の表示順序を iniファイルから復帰
        /// </summary>
        /// <param name="dgv"></param>
        public static void DgvLoadColDisplayIndex(DataGridView dgv)
        {
            var section = $"{dgv.Parent.Name}.{dgv.Name}";
            List<string> list = IniHelper.ReadValue(null, section, INI_KEY_COL_DISPLAY_INDEX_CSV, "").Split(new char[1] { ',' }).ToList();
            // A missing key yields a single empty entry, which means nothing was saved.
            if (list.Count == 1 && string.IsNullOrEmpty(list[0])) return;

            //iniには書き込んだ時点での列名と表示インデックスを格納してるので、先に表示インデックスと列名の辞書を作る
            var dictionary = new Dictionary<int, string>();
            foreach (string colInfo in list)
            {
                // The dictionary is keyed by display index. A duplicate index, an entry without
                // '=' or a non-numeric index throws here.
                dictionary.Add(int.Parse(colInfo.Split(new char[1] { '=' })[1]), colInfo.Split(new char[1] { '=' })[0]);
            }
            // Indices are assigned in ascending order, so the shifting caused by each assignment
            // is settled by later ones. With "colA=1,colB=0", colB gets 0 and then colA gets 1.
            foreach (var colIndex in dictionary.Keys.OrderBy(m => m))
            {
                dgv.Columns[dictionary[colIndex]].DisplayIndex = colIndex;
            }
        }

        /// <summary>
        /// すべてのセル内容に基づいて列幅を自動調整
        /// </summary>
        /// <param name="dgv"></param>
        public static void DgvColumnWidthAutoAdjust(DataGridView dgv)
        {
            //すべてのセル内容に基づいて列幅を自動調整
            dgv.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
        }
        /// <summary>
        /// すべてのセル内容に基づいて行の高さを自動調整
        /// </summary>
        /// <param name="dgv"></param>
        public static void DgvRowHeightAutoAdjust(DataGridView dgv)
        {
            dgv.AutoResizeRows(DataGridViewAutoSizeRowsMode.AllCells);
        }
        /// <summary>
        /// 選択中のセルの位置まで列を固定
        /// </summary>
        public static void DgvColumnFix(DataGridView dgv)
        {
            if (dgv.CurrentCell == null) return;

            // The current column's display position is read before unfreezing. Every column at or
            // left of it in display order is then frozen. Example: a current cell at DisplayIndex
            // 2 freezes display positions 0, 1 and 2.
            var cellDisplayIndex = dgv.CurrentCell.OwningColumn.DisplayIndex;
            // Clearing first removes a wider earlier freeze, so the frozen area can also shrink.
            DgvColumnFixKaijo(dgv);

            foreach (var column in dgv.Columns.Cast<DataGridViewColumn>().OrderBy(c => c.DisplayIndex))
            {
                if (column.DisplayIndex > cellDisplayIndex) { continue; }
                column.Frozen = true;
            }
        }

        /// <summary>
        /// 固定を解除
        /// </summary>
        public static void DgvColumnFixKaijo(DataGridView dgv)
        {
            foreach (DataGridViewColumn col in dgv.Columns)
            {
                col.Frozen = false;
            }
        }
        /// <summary>
        /// DGVの列の固定フラグを iniファイルに保存
        /// </summary>
        /// <param name="dgv"></param>
        public static void DgvSaveColFrozen(DataGridView dgv)
        {
            var section = $"{dgv.Parent.Name}.{dgv.Name}";
            List<bool> list = new List<bool>();
            foreach (DataGridViewColumn column in dgv.Columns)
                list.Add(column.Frozen);
            // Writes one flag per column in Index order; DgvLoadColFrozen reads them back with the
            // same stop-at-first-gap rule.
            IniHelper.WriteValue(null, section, INI_KEY_COL_FROZEN_CSV, string.Join(",", list));
        }
        /// <summary>
        /// DGVの列の固定フラグを iniファイルから復帰
        /// </summary>
        /// <param name="dgv"></param>
        public static void DgvLoadColFrozen(DataGridView dgv)
        {
            var section = $"{dgv.Parent.Name}.{dgv.Name}";
            List<string> list = IniHelper.ReadValue(null, section, INI_KEY_COL_FROZEN_CSV, "").Split(new char[1] { ',' }).ToList();
            foreach (DataGridViewColumn column in dgv.Columns)
            {
                // Stops at the first missing or non-bool entry.
                if (list.Count - 1 < column.Index)
                {
                    break;
                }
                if (!bool.TryParse(list[column.Index], out var result))
                {
                    break;
                }
                column.Frozen = result;
            }
        }
        /// <summary>
        /// DGVヘッダー背景色設定
        /// </summary>
        /// <param name="form"></param>
        /// <param name="dgv"></param>
        public static void DgvSelectHeaderBackColor(Form form, DataGridView dgv)
        {
            using (ColorDialog colorDialog = new ColorDialog())
            {
                // The dialog opens on the current header colour. Cancel leaves both the grid and
                // the ini unchanged.
                colorDialog.Color = dgv.ColumnHeadersDefaultCellStyle.BackColor;

                if (colorDialog.ShowDialog() == DialogResult.OK)
                {
                    dgv.ColumnHeadersDefaultCellStyle.BackColor = colorDialog.Color;
                    // The header text colour is taken from ColorHelper.GetContrastColor of the new
                    // background.
                    dgv.ColumnHeadersDefaultCellStyle.ForeColor = ColorHelper.GetContrastColor(dgv.ColumnHeadersDefaultCellStyle.BackColor);
                    var iniColor = System.Drawing.ColorTranslator.ToHtml(colorDialog.Color);
                    // The colour is saved under the form's section, not the grid's, so every grid
                    // on the form restored with DgvSetHeaderBackColorFromIni reads the same value.
                    // The value is ColorTranslator's HTML form, for example "#336699".
                    IniHelper.WriteValue(null, form.Name, INI_KEY_DGV_HEADER_BACK_COLOR, iniColor);
                }
            }
        }
        /// <summary>
        /// DGVヘッダー背景色設定
        /// </summary>
        /// <param name="form"></param>
        /// <param name="dgv"></param>
        public static void DgvSelectHeaderBackColorWithNameMatch(Form form, DataGridView dgv, string colNamePattern, string iniKey)
        {
            // The starting colour comes from the last column whose Name matches the wildcard
            // pattern. No match shows a message and returns before any dialog opens.
            Color? defaultColor = null;
            foreach (DataGridViewColumn column in dgv.Columns)
            {
                if (StringUxer.WildcardMatch(column.Name, colNamePattern))
                {
                    defaultColor = column.HeaderCell.Style.BackColor;
                }
            }
            if (!defaultColor.HasValue)
            {
                MessageBox.Show(form, $"パターンにマッチする列なし[パターン:{colNamePattern}]");
                return;
            }

            using (ColorDialog colorDialog = new ColorDialog())
            {
                colorDialog.Color = defaultColor.Value;

                if (colorDialog.ShowDialog() == DialogResult.OK)
                {
                    // Every matching column gets the chosen background and its contrast text
                    // colour, set on each header cell rather than on the shared header style.
                    Color selectedColor = colorDialog.Color;
                    Color foreColor = ColorHelper.GetContrastColor(selectedColor);
                    foreach (DataGridViewColumn column in dgv.Columns)
                    {
                        if (StringUxer.WildcardMatch(column.Name, colNamePattern))
                        {
                            column.HeaderCell.Style.BackColor = selectedColor;
                            column.HeaderCell.Style.ForeColor = foreColor;
                        }
                    }
                    var color = ColorTranslator.ToHtml(colorDialog.Color); // #RRGGBB形式
                    // The colour is stored in the form's section under the caller's key, so
                    // different patterns can keep different colours.
                    IniHelper.WriteValue(null, form.Name, iniKey, color);
                }
            }
        }
        /// <summary>
        /// IniファイルからDGVヘッダー背景色設定を復帰
        /// </summary>
        /// <param name="form"></param>
        /// <param name="dgv"></param>
        public static void DgvSetHeaderBackColorFromIni(Form form, DataGridView dgv)
        {
            // With no saved value, the current header colour round-trips through HTML form and is
            // reapplied. Either way, the text colour is recomputed from the background.
            var iniColor = IniHelper.ReadValue(null, form.Name, INI_KEY_DGV_HEADER_BACK_COLOR, ColorTranslator.ToHtml(dgv.ColumnHeadersDefaultCellStyle.BackColor));
            dgv.ColumnHeadersDefaultCellStyle.BackColor = ColorTranslator.FromHtml(iniColor);
            dgv.ColumnHeadersDefaultCellStyle.ForeColor = ColorHelper.GetContrastColor(dgv.ColumnHeadersDefaultCellStyle.BackColor);
        }
        /// <summary>
        /// Iniファイルからパターンにマッチする列のDGVヘッダー背景色設定を復帰
        /// </summary>
        /// <param name="form"></param>
        /// <param name="dgv"></param>
        public static void DgvSetHeaderBackColorFromIniWithNameMatch(Form form, DataGridView dgv, string colNamePattern, string iniKey)
        {
            // As in DgvSelectHeaderBackColorWithNameMatch, the last matching column's colour is
            // the default, and no match shows a message even during this restore.
            Color? defaultColor = null;
            foreach (DataGridViewColumn column in dgv.Columns)
            {
                if (StringUxer.WildcardMatch(column.Name, colNamePattern))
                {
                    defaultColor = column.HeaderCell.Style.BackColor;
                }
            }
            if (!defaultColor.HasValue)
            {
                MessageBox.Show(form, $"パターンにマッチする列なし[パターン:{colNamePattern}]");
                return;
            }

            var iniColor = IniHelper.ReadValue(null, form.Name, iniKey, ColorTranslator.ToHtml(defaultColor.Value));
            Color selectedColor = ColorTranslator.FromHtml(iniColor);
            var foreColor = ColorHelper.GetContrastColor(selectedColor);
            foreach (DataGridViewColumn column in dgv.Columns)
            {
                if (StringUxer.WildcardMatch(column.Name, colNamePattern))
                {
                    column.HeaderCell.Style.BackColor = selectedColor;
                    column.HeaderCell.Style.ForeColor = foreColor;
                }
            }
        }
        /// <summary>
        /// The path is relative, so the file lands in the current working directory. The
        /// placeholder becomes "FormName.GridName"; for example, form MainForm and grid dgvList
        /// give ".\MainForm.dgvList.tsv".
        /// </summary>
        public const string TSV_PATH = @".\@@@DGV@@@.tsv";
        /// <summary>
        /// DGVのデータをTSVファイルに保存
        /// </summary>
        /// <param name="form"></param>
        /// <param name="dgv"></param>
        public static void SaveGridDataToTsv(Form form, DataGridView dgv)
        {
            string path = TSV_PATH.Replace("@@@DGV@@@", form.Name + "." + dgv.Name);

            try
            {
                // Any existing file is overwritten, and the text is written as UTF-8.
                using (var writer = new System.IO.StreamWriter(path, false, Encoding.UTF8))
                {
                    foreach (DataGridViewRow row in dgv.Rows)
                    {
                        // The add-row placeholder is skipped so it is not saved as an empty line.
                        if (row.IsNewRow) continue;

                        // Cells are written in column Index order, with null written as an empty
                        // field. LoadGridDataToTsv fills cells back in the same order.
                        var line = row.Cells.Cast<DataGridViewCell>()
                            .Select(c => c.Value?.ToString() ?? string.Empty);

                        writer.WriteLine(string.Join("\t", line));
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("DGVのTSV保存に失敗しました: " + ex.Message);
            }
        }
        /// <summary>
        /// TSVファイルからDGVのデータを復帰
        /// </summary>
        /// <param name="form"></param>
        /// <param name="dgv"></param>
        public static void LoadGridDataToTsv(Form form, DataGridView dgv)
        {
            string path = TSV_PATH.Replace("@@@DGV@@@", form.Name + "." + dgv.Name);
            // If the file does not exist, nothing changes and the existing rows stay.
            if (!System.IO.File.Exists(path)) return;

            try
            {
                // Rows are cleared before the file is read. A failure after this point leaves only
                // the rows added before the error.
                dgv.Rows.Clear();

                var lines = System.IO.File.ReadAllLines(path, Encoding.UTF8);

                foreach (var line in lines)
                {
                    if (string.IsNullOrWhiteSpace(line)) continue;
                    var cells = line.Split('\t');

                    // Each tab-separated field fills the cell at the same column Index. Rows.Add
                    // accepts values only when the grid is not data-bound, and any exception is
                    // shown in the message box below.
                    dgv.Rows.Add(cells);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("DGVのTSVによる復元に失敗しました: " + ex.Message);
            }
        }
        #endregion

        #region 検索系
        /// <summary>
        /// 現在のセルから検索文字列を循環検索（forward: true で次、false で前）
        /// </summary>
        /// <param name="dgv"></param>
        /// <param name="searchText"></param>
        /// <param name="forward"></param>
        public static void SearchGrid(DataGridView dgv, string searchText, bool forward)
        {
            // An empty search string does nothing.
            if (string.IsNullOrEmpty(searchText)) return;

            int rowCount = dgv.RowCount;
            int colCount = dgv.ColumnCount;
            // Without a current cell, the search starts from cell (0,0).
            int currentRow = dgv.CurrentCell?.RowIndex ?? 0;
            int currentCol = dgv.CurrentCell?.ColumnIndex ?? 0;

            // 検索開始位置を計算
            int totalCells = rowCount * colCount;
            // Cells are numbered row by row as row * columns + column. For example, row 1, column
            // 2 in a four-column grid is index 6.
            int startIndex = (currentRow * colCount) + currentCol;

            // 総セル数ループして循環検索
            for (int i = 1; i < totalCells; i++)
            {
                int offset = forward ? i : -i;
                // Adding totalCells before the modulo keeps backward steps non-negative, so the
                // search wraps around. Example with 3 rows and 4 columns starting at index 0:
                // backward step 1 gives (0 - 1 + 12) % 12 = 11, which is row 2, column 3. The loop
                // stops one short of totalCells, so the starting cell itself is never tested.
                int checkIndex = (startIndex + offset + totalCells) % totalCells;
                // Row and column are recovered from the flat index. Hidden columns and rows are
                // still counted, but their cells are passed over.
                int rowIndex = checkIndex / colCount;
                int colIndex = checkIndex % colCount;

                var cell = dgv[colIndex, rowIndex];
                // Matching is a case-sensitive substring test on the value's ToString text, not on
                // the formatted display text.
                if (cell.Visible && cell.Value != null && cell.Value.ToString().Contains(searchText))
                {
                    dgv.CurrentCell = cell;
                    return;
                }
            }

            // This is reached when no other cell matches, including an empty grid where totalCells
            // is 0.
            MessageBox.Show("他には見つかりませんでしたにゃ！🐾");
        }
        #endregion
    }
}
