/*
 * Lets the user reorder, hide and rename the columns of another DataGridView through a dialog in
 * which each row stands for one target column. The constructor fills the rows in the target's
 * on-screen order, tags each row with its column and restores saved display names. The buttons,
 * Alt+arrow keys and context menu then edit only this dialog's grid. On OK, three comma-separated
 * lists are written to an ini section named after the target's parent and the target itself. Each
 * list is indexed by column Index, not by row position, and the target grid is only read here.
 */
using TelviVia.Ini;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace TelviVia.Forms.ContextMenuFunction.Gamen
{
    public partial class DgvColumnEditorForm : Form
    {
        /// <summary>
        /// These names are also assigned as column Names in InitializeComponent, so cells can be
        /// addressed by them.
        /// </summary>
        private const string COL_NAME_PROPERTY_NAME = "colPropertyName";
        private const string COL_NAME_DEFAULT_DISPLAY_NAME = "colDefaultDisplayName";
        private const string COL_NAME_DISPLAY_NAME = "colDisplayName";

        /// <summary>
        /// Keys under the section "&lt;parent name&gt;.&lt;grid name&gt;". Each value holds one CSV
        /// entry per target column, in column Index order.
        /// </summary>
        private const string KEY_NAME_DISPLAY_INDEX_CSV = "DisplayIndexCsv";
        private const string KEY_NAME_COLUMN_VISIBLE_CSV = "ColumnVisibleCsv";
        private const string KEY_NAME_DISPLAY_NAME_CSV = "DisplayNameCsv";

        private DataGridView _targetDgv = null;
        /// <summary>
        /// Only the largest value here is used, as a row-count check in OkButton_Click. Add throws
        /// if two target columns share a Name.
        /// </summary>
        private readonly Dictionary<string, int> _colNameToRowIndexDic = null;

        public DgvColumnEditorForm(DataGridView dgv)
        {
            InitializeComponent();

            _targetDgv = dgv;
            _colNameToRowIndexDic = new Dictionary<string, int>();
            foreach (DataGridViewColumn col in _targetDgv.Columns) _colNameToRowIndexDic.Add(col.Name, col.Index);

            DialogResult = DialogResult.Cancel;

            //--------------------------------
            // DGVをフォーマット
            //--------------------------------
            DgvHelper.Initialize(ColumnDgv);
            ColumnDgv.Rows.Clear();

            //--------------------------------
            // 表示順に格納する。
            //--------------------------------
            string displayNameCsv = IniHelper.ReadValue(iniPath: null, section: _targetDgv.Parent.Name + "." + _targetDgv.Name, key: KEY_NAME_DISPLAY_NAME_CSV, defaultValue: string.Empty);
            DataGridViewColumn[] sortedCols = new DataGridViewColumn[_targetDgv.Columns.Count];
            _targetDgv.Columns.CopyTo(sortedCols, 0);
            // Rows follow DisplayIndex, not Index. For example, columns A (Index 0, DisplayIndex
            // 2), B (1, 0) and C (2, 1) give rows B, C, A.
            Array.Sort(sortedCols, (a, b) => a.DisplayIndex.CompareTo(b.DisplayIndex));
            foreach (DataGridViewColumn col in sortedCols)
            {
                int rIndex = ColumnDgv.Rows.Add();

                string propertyName = string.Empty;
                string defaultDisplayName = string.Empty;
                bool browsable = true;
                string displayName = string.Empty;

                // A column without a PropertyDescriptor in Tag uses its Name as both the
                // identifier and the default display name.
                if (col.Tag == null || !(col.Tag is PropertyDescriptor))
                {
                    propertyName = col.Name;
                    defaultDisplayName = propertyName;
                }
                else
                {

                    PropertyDescriptor prop = col.Tag as PropertyDescriptor;
                    propertyName = prop.Name;
                    defaultDisplayName = prop.DisplayName;

                    BrowsableAttribute attr = prop.Attributes.OfType<BrowsableAttribute>().FirstOrDefault();
                    // A Browsable(false) property is still listed; it is only marked with the 【非】
                    // prefix in the identifier cell.
                    if (attr != null && !attr.Browsable)
                    {
                        //勝手に追加したBrowsable属性値をfalseにしたプロパティを記録
                        browsable = false;
                    }
                }

                // The saved name is looked up by column Index, matching how OkButton_Click writes
                // it, and the placeholder is turned back into commas.
                displayName = TelviVia.Commons.StringUxer.GetStringByIndexFormCsv(displayNameCsv, col.Index, string.Empty).Replace("@@@COMMA@@@", ",");

                // The row keeps its target column so that OK can map it back to the column's Index
                // after rows are reordered.
                ColumnDgv.Rows[rIndex].Tag = col;
                ColumnDgv.Rows[rIndex].Cells[COL_NAME_PROPERTY_NAME].Value = (browsable ? "" : "【非】") + propertyName;
                ColumnDgv.Rows[rIndex].Cells[COL_NAME_DEFAULT_DISPLAY_NAME].Value = defaultDisplayName;
                // A blank cell means the default name, so a saved name equal to the default is
                // shown blank.
                ColumnDgv.Rows[rIndex].Cells[COL_NAME_DISPLAY_NAME].Value = (displayName == defaultDisplayName) ? "" : displayName;
                // Hidden columns stay in the list and are shown with strikeout and a gray
                // background.
                SetVisible(rIndex, col.Visible);

            }

            DgvHelper.DgvLoadColWidth(ColumnDgv);

        }

        private void DgvColumnEditorForm_Load(object sender, EventArgs e)
        {
            //Formの位置などを復元
            FormHelper.LoadFormBounds(this);
        }

        //↑／↓で順番入れ替えボタン
        private void UpButton_Click(object sender, EventArgs e)
        {
            if (ColumnDgv.SelectedRows.Count < 1) return;
            if (ColumnDgv.SelectedRows[0].Index == 0) return;
            DataGridViewRow selectedRow = ColumnDgv.SelectedRows[0];
            int currentIndex = selectedRow.Index;
            // Removing and reinserting the same row object carries its Tag and cells along; for
            // example, the row at 3 is reinserted at 2. Only the first selected row moves, and it
            // is reselected so repeated clicks keep moving it.
            ColumnDgv.Rows.Remove(selectedRow);
            ColumnDgv.Rows.Insert(currentIndex - 1, selectedRow);
            ColumnDgv.ClearSelection();
            ColumnDgv.Rows[currentIndex - 1].Selected = true;
        }
        private void DownButton_Click(object sender, EventArgs e)
        {
            if (ColumnDgv.SelectedRows.Count < 1) return;
            // The last row cannot go down. Removing row 3 and inserting at 4 places it after what
            // was row 4.
            if (ColumnDgv.SelectedRows[0].Index == (ColumnDgv.RowCount - 1)) return;
            DataGridViewRow selectedRow = ColumnDgv.SelectedRows[0];
            int currentIndex = selectedRow.Index;
            ColumnDgv.Rows.Remove(selectedRow);
            ColumnDgv.Rows.Insert(currentIndex + 1, selectedRow);
            ColumnDgv.ClearSelection();
            ColumnDgv.Rows[currentIndex + 1].Selected = true;
        }

        //----- 以下でAlt+↑、↓でも行移動できるようにしたやつ -----
        private void ColumnDgv_KeyDown(object sender, KeyEventArgs e)
        {
            // Alt+Up and Alt+Down reuse the button handlers, so the same selection and boundary
            // rules apply.
            if (e.Alt && (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down))
            {
                if(e.KeyCode == Keys.Up)
                {
                    UpButton_Click(sender, e);
                }
                else
                {
                    DownButton_Click(sender, e);
                }

                // Altキー単体のメニュー操作を防ぐ
                e.Handled = true; // イベントを処理済みにする
                e.SuppressKeyPress = true; // Altキーのデフォルト動作を抑止する;
            }
        }

        //保存/OKボタン
        private void OkButton_Click(object sender, EventArgs e)
        {
            // Target Indexes run from 0 to count-1, so the maximum equals the row count minus one
            // only when each column still has one row. Otherwise DialogResult None keeps the
            // dialog open instead of letting the OK button close it.
            if (_colNameToRowIndexDic.Values.Max() != ColumnDgv.Rows.Count - 1)
            {
                MessageBox.Show(this, $"_colNameToRowIndexDicがおかしい！[_colNameToRowIndexDicのMax:{_colNameToRowIndexDic.Values.Max()},グリッド行数:{ColumnDgv.Rows.Count}]");
                DialogResult = DialogResult.None;
            }
            else
            {
                //--------------------------------
                // DataGridViewの列表示位置情報をiniに保存
                //--------------------------------
                int[] displayIndexArray = new int[ColumnDgv.Rows.Count];
                // Each row's position is stored at its column's Index as that column's display
                // position. For example, rows B, C, A for columns A, B, C give "2,0,1".
                foreach (DataGridViewRow row in ColumnDgv.Rows) displayIndexArray[((DataGridViewColumn)row.Tag).Index] = row.Index;
                IniHelper.WriteValue(iniPath: null, section: _targetDgv.Parent.Name + "." + _targetDgv.Name, key: KEY_NAME_DISPLAY_INDEX_CSV, value: string.Join(",", displayIndexArray));

                //--------------------------------
                // DataGridViewの表示/非表示情報をiniに保存
                //--------------------------------
                bool[] visibleArray = new bool[ColumnDgv.Rows.Count];
                // Visibility is read back from the strikeout style and written as "True" or
                // "False" for each column Index.
                foreach (DataGridViewRow row in ColumnDgv.Rows) visibleArray[((DataGridViewColumn)row.Tag).Index] = IsVisible(row.Index);
                IniHelper.WriteValue(iniPath: null, section: _targetDgv.Parent.Name + "." + _targetDgv.Name, key: KEY_NAME_COLUMN_VISIBLE_CSV, value: string.Join(",", visibleArray));

                //--------------------------------
                // DataGridViewの表示名に変更があればiniに保存
                //--------------------------------
                string[] displayNameArray = new string[ColumnDgv.Rows.Count];
                foreach (DataGridViewRow row in ColumnDgv.Rows)
                {
                    string displayName = string.Empty;
                    if (row.Cells[COL_NAME_DISPLAY_NAME].Value.ToString() != row.Cells[COL_NAME_DEFAULT_DISPLAY_NAME].Value.ToString())
                    {
                        // Commas are swapped for the placeholder because the list itself is joined
                        // with commas; "Qty, pcs" is stored as "Qty@@@COMMA@@@ pcs".
                        displayName = row.Cells[COL_NAME_DISPLAY_NAME].Value.ToString().Replace(",", "@@@COMMA@@@");
                    }
                    displayNameArray[((DataGridViewColumn)row.Tag).Index] = displayName;
                }
                IniHelper.WriteValue(iniPath: null, section: _targetDgv.Parent.Name + "." + _targetDgv.Name, key: KEY_NAME_DISPLAY_NAME_CSV, value: string.Join(",", displayNameArray));

            }

        }

        //Formの位置を保存
        private void DgvColumnEditorForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Runs on every close, including Cancel, so window bounds and this grid's column
            // widths are saved even when the settings are not.
            FormHelper.SaveFormBounds(this);
            DgvHelper.DgvSaveColWidth(ColumnDgv);
        }

        #region 列一覧ポップアップメニュー

        //表示名の編集...
        private void EditDisplayNameMenu_Click(object sender, EventArgs e)
        {
            if (ColumnDgv.SelectedRows.Count < 1) return;
            int rowIndex = ColumnDgv.SelectedRows[0].Index;
            string currName = ColumnDgv[COL_NAME_DISPLAY_NAME, rowIndex].Value.ToString();
            string defaultName = ColumnDgv[COL_NAME_DEFAULT_DISPLAY_NAME, rowIndex].Value.ToString();
            // A blank cell means the default, so the default is offered for editing. Typing the
            // default back stores blank again.
            if (string.IsNullOrEmpty(currName)) currName = defaultName;
            using (TelviVia.Input.Gamen.TextInputForm f = new TelviVia.Input.Gamen.TextInputForm(currName))
            {
                if (f.ShowDialog() == DialogResult.Cancel) return;
                ColumnDgv[COL_NAME_DISPLAY_NAME, rowIndex].Value = ( f.EditedText == defaultName ) ? "" : f.EditedText;
            }
        }
        //表示/非表示切り替え
        private void VisibleMenu_Click(object sender, EventArgs e)
        {
            if (ColumnDgv.SelectedRows.Count < 1) return;
            int rowIndex = ColumnDgv.SelectedRows[0].Index;
            SetVisible(rowIndex, !IsVisible(rowIndex));
        }

        //rowIndex列の表示可否
        private bool IsVisible(int rowIndex)
        {
            // Rows that are out of range or have no font of their own count as visible, since only
            // the strikeout flag marks a hidden column.
            if (rowIndex < 0 || rowIndex >= ColumnDgv.Rows.Count) return true;
            else if (ColumnDgv.Rows[rowIndex].DefaultCellStyle == null) return true;

            if (ColumnDgv.Rows[rowIndex].DefaultCellStyle.Font == null) return true;

            FontStyle style = ColumnDgv.Rows[rowIndex].DefaultCellStyle.Font.Style;
            return (style & FontStyle.Strikeout) != FontStyle.Strikeout;
        }

        /// <summary>
        /// 行の可視化可否
        /// </summary>
        /// <param name="rowIndex">行数</param>
        /// <param name="visible">可視化するか</param>
        private void SetVisible(int rowIndex,bool visible)
        {
            if (rowIndex < 0 || rowIndex >= ColumnDgv.Rows.Count) return;
            else if (ColumnDgv.Rows[rowIndex].DefaultCellStyle == null) return;

            // Falls back to the grid's default font when the row has none, so the first toggle
            // copies that font with only the strikeout flag changed.
            Font originalFont = ((ColumnDgv.Rows[rowIndex].DefaultCellStyle.Font != null) ? ColumnDgv.Rows[rowIndex].DefaultCellStyle.Font : ColumnDgv.DefaultCellStyle.Font);
            FontStyle newStyle = originalFont.Style;
            if (visible)
            {
                // 削除線を解除する
                newStyle &= ~FontStyle.Strikeout;
            }
            else
            {
                // 削除線を追加する
                newStyle |= FontStyle.Strikeout;
            }

            // 新しいFontを作成して行の DefaultCellStyle.Font にセット
            ColumnDgv.Rows[rowIndex].DefaultCellStyle.Font = new Font(originalFont, newStyle);
            ColumnDgv.Rows[rowIndex].DefaultCellStyle.BackColor = visible?Color.Empty:Color.DarkGray;

        }

        #endregion 列一覧ポップアップメニュー

    }
}
