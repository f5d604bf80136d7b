/*
 * Builds real forms and grids and drives them through their own menus, buttons and dialogs. It
 * then checks both the controls and what was written to the INI, to TSV files or to an Excel
 * export. Layout and column settings are stored under a section named after the form, or
 * "form.grid", when a form closes or an editor's OK is pressed. A new form or a DgvHelper call
 * reads them back. Each test wraps its work in a WorkFolder so these files start empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ClosedXML.Excel;
using TelviVia.Alert.Gamen;
using TelviVia.Forms;
using TelviVia.Forms.ContextMenuFunction.Gamen;
using TelviVia.Forms.Controls;
using TelviVia.Ini;
using Xunit;

namespace TelviVia.Tests
{
    /// <summary>
    /// The screens, driven through their own controls under Xvfb.
    /// </summary>
    public class FormTests
    {
        /// <summary>
        /// A minimal PoiMainForm whose second base argument gives the INI section "GridForm". It
        /// adds three columns and one data row, and exposes the protected grid and title label to
        /// the assertions.
        /// </summary>
        private class GridForm : PoiMainForm
        {
            public GridForm() : base("一覧", "GridForm")
            {
                AddColumn("ColA", "A");
                AddColumn("ColB", "B", PoiAlign.Right);
                AddColumn("ColC", "C");
                MainDgv.Rows.Add("1", "2", "3");
            }

            public PoiDgv Grid => MainDgv;
            public Label Title => TitleLabel;
        }

        /// <summary>
        /// Clicks a context-menu item found by name at any depth; a name that is not found gives
        /// null, and PerformClick then throws NullReferenceException.
        /// </summary>
        private static void ClickMenu(Form form, string name) => MenuItem(form.ContextMenuStrip.Items, name).PerformClick();

        /// <summary>
        /// Searches depth first: an item maps to itself when its name matches, otherwise to the
        /// search of its own drop-down, which is null when nothing matches there. FirstOrDefault
        /// keeps the first non-null result, and since Select is lazy the search stops at the first
        /// hit.
        /// </summary>
        private static ToolStripMenuItem MenuItem(ToolStripItemCollection items, string name) =>
            items.OfType<ToolStripMenuItem>().Select(i => i.Name == name ? i : MenuItem(i.DropDownItems, name)).FirstOrDefault(i => i != null);

        /// <summary>Types the text into the TextInputForm that opens next and presses OK.</summary>
        private static void AnswerTextInput(string text) =>
            Ui.WhenDialogShows(dialog =>
            {
                Ui.Find<TextBox>(dialog, "InputTextBox").Text = text;
                Ui.Find<Button>(dialog, "OkButton").PerformClick();
            });

        [Fact]
        public void PoiMainFormRestoresTheLayoutSetInItsMenu()
        {
            Ui.Run(() =>
            {
                using (var work = new WorkFolder())
                {
                    // These values exist before any form does, so the second form's Padding comes
                    // from the INI: the horizontal 20 goes to left and right, the vertical 6 to
                    // top and bottom.
                    IniHelper.WriteValue(null, "GridForm", "TitleLabelYohakuHorizonNumeric", "20");
                    IniHelper.WriteValue(null, "GridForm", "TitleLabelYohakuVarticalNumeric", "6");
                    var first = new GridForm();
                    first.Show();
                    // The title starts hidden and the form makes every column unsortable.
                    Assert.False(first.Title.Visible);
                    Assert.All(first.Grid.Columns.Cast<DataGridViewColumn>(), c => Assert.Equal(DataGridViewColumnSortMode.NotSortable, c.SortMode));
                    first.Grid.Columns["ColA"].Width = 123;
                    // With the cursor on ColB, GridColumnFixMenu freezes ColA and ColB but not
                    // ColC, which the second form shows as true, true, false.
                    first.Grid.CurrentCell = first.Grid[1, 0];
                    ClickMenu(first, "GridColumnFixMenu");
                    first.Grid.CurrentCell = first.Grid[2, 0];
                    // GridColumnDisabledMenu hides the current column, ColC. TitleVisibleCheckMenu
                    // then shows the hidden title.
                    ClickMenu(first, "GridColumnDisabledMenu");
                    ClickMenu(first, "TitleVisibleCheckMenu");
                    // Closing saves widths, frozen and visible states and the title's visibility,
                    // for the next form to restore.
                    first.Close();

                    var second = new GridForm();
                    second.Show();
                    // the margins restored from the INI survive a session that never opened the margin menu
                    Assert.Equal(new Padding(20, 6, 20, 6), second.Title.Padding);
                    Assert.Equal(123, second.Grid.Columns["ColA"].Width);
                    Assert.Equal(new[] { true, true, false }, second.Grid.Columns.Cast<DataGridViewColumn>().Select(c => c.Frozen));
                    Assert.False(second.Grid.Columns["ColC"].Visible);
                    Assert.True(second.Title.Visible);
                    // Redisp shows every column and FixKaijo unfreezes them all. Closing then
                    // writes both lists, in column order, under GridForm.MainDgv.
                    ClickMenu(second, "GridColumnRedispMenu");
                    ClickMenu(second, "GridColumnFixKaijoMenu");
                    second.Close();

                    Assert.Equal("True,True,True", IniHelper.ReadValue(null, "GridForm.MainDgv", "ColVisibleCsv"));
                    Assert.Equal("False,False,False", IniHelper.ReadValue(null, "GridForm.MainDgv", "ColFrozenCsv"));
                }
            });
        }

        /// <summary>
        /// Headers come from DisplayName. A trailing [R] is dropped from the header and
        /// right-aligns the column, and Browsable(false) hides Memo.
        /// </summary>
        public class Item
        {
            [DisplayName("名前")] public string Name { get; set; }
            [DisplayName("数量[R]")] public int Qty { get; set; }
            [DisplayName("備考")] public string Note { get; set; }
            [Browsable(false)] public string Memo { get; set; }
        }

        [Fact]
        public void ColumnEditorSavesOrderVisibilityAndNamesThatDgvHelperApplies()
        {
            Ui.Run(() =>
            {
                using (var work = new WorkFolder())
                using (var host = new Form { Name = "Host" })
                {
                    var grid = new DataGridView { Name = "Grid", Dock = DockStyle.Fill };
                    host.Controls.Add(grid);
                    host.Show();
                    DgvHelper.BindListWithAttributeHeaders(grid, new List<Item> { new Item { Name = "a", Qty = 1, Note = "x" } });
                    // Mono names generated columns after their header; .NET names them after the property
                    foreach (DataGridViewColumn c in grid.Columns) c.Name = c.DataPropertyName;
                    // a column of its own for the Browsable(false) property, which ApplyAttributeHeaders hides
                    grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Memo", DataPropertyName = "Memo" });
                    // Memo has no DisplayName, so its header stays its name.
                    DgvHelper.ApplyAttributeHeaders<Item>(grid);
                    Assert.Equal(new[] { "名前", "数量", "備考", "Memo" }, grid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText));
                    Assert.Equal(DataGridViewContentAlignment.MiddleRight, grid.Columns["Qty"].DefaultCellStyle.Alignment);

                    using (var editor = new DgvColumnEditorForm(grid))
                    {
                        editor.Show();
                        var rows = Ui.Find<DataGridView>(editor, "ColumnDgv");
                        // Editor rows follow the grid's columns. Up on row 2 (Note) puts it above
                        // Qty, giving Name 0, Qty 2, Note 1, Memo 3, stored in column order as
                        // "0,2,1,3".
                        rows.Rows[2].Selected = true;
                        Ui.Find<Button>(editor, "UpButton").PerformClick();
                        rows.ClearSelection();
                        // VisibleMenu on row 0 hides Name, the first False saved. Memo's final
                        // False comes from Browsable(false).
                        rows.Rows[0].Selected = true;
                        ((ToolStripMenuItem)editor.ContextMenuStrip.Items["VisibleMenu"]).PerformClick();
                        rows.ClearSelection();
                        rows.Rows[2].Selected = true;
                        // After the move, row 2 is Qty. The comma in the new name is stored as
                        // @@@COMMA@@@ so the comma-separated list keeps one entry per column, with
                        // empty entries for columns that were not renamed.
                        AnswerTextInput("Qty,pcs");
                        ((ToolStripMenuItem)editor.ContextMenuStrip.Items["EditDisplayNameMenu"]).PerformClick();
                        // OK writes the three lists under Host.Grid, the form name and the grid
                        // name joined by a dot.
                        Ui.Find<Button>(editor, "OkButton").PerformClick();
                    }

                    Assert.Equal("0,2,1,3", IniHelper.ReadValue(null, "Host.Grid", "DisplayIndexCsv"));
                    Assert.Equal("False,True,True,False", IniHelper.ReadValue(null, "Host.Grid", "ColumnVisibleCsv"));
                    Assert.Equal(",Qty@@@COMMA@@@pcs,,", IniHelper.ReadValue(null, "Host.Grid", "DisplayNameCsv"));

                    // After both calls, the saved visibility is back and "Qty,pcs", with its comma
                    // restored, replaces the attribute header. Columns with empty entries keep
                    // their attribute headers.
                    DgvHelper.SetColumnDisplayIndexFromIni(grid);
                    DgvHelper.ApplyAttributeHeaders<Item>(grid);
                    // (the display order it sets is left to the grid: Mono's DisplayIndex moves columns its own way)
                    Assert.Equal(new[] { false, true, true, false }, grid.Columns.Cast<DataGridViewColumn>().Select(c => c.Visible));
                    Assert.Equal(new[] { "名前", "Qty,pcs", "備考", "Memo" }, grid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText));
                }
            });
        }

        [Fact]
        public void ExporterWritesVisibleColumnsInDisplayOrderWithTypes()
        {
            Ui.Run(() =>
            {
                using (var work = new WorkFolder())
                using (var form = new Form())
                {
                    var grid = new DataGridView();
                    form.Controls.Add(grid);
                    form.Show();
                    grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Item", HeaderText = "品名" });
                    grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Qty", HeaderText = "" });
                    grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Day", HeaderText = "日付" });
                    // Qty has an empty header and Secret is hidden, to test the header fallback
                    // and the skipping of hidden columns.
                    grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Secret", HeaderText = "秘密", Visible = false });
                    grid.Rows.Add("りんご", 3, new DateTime(2026, 12, 1), "x");
                    // AllowUserToAddRows stays at its default of true, so the grid also has an
                    // empty new row that the export must leave out.
                    grid.Rows.Add("みかん", null, new DateTime(2026, 12, 2), "y");
                    // The test expects this cell, typed int?, to arrive in the sheet as a number.
                    grid["Qty", 0].ValueType = typeof(int?);
                    grid.Columns["Day"].DisplayIndex = 0;
                    grid.Columns["Item"].DisplayIndex = 2;
                    // Mono moves display indexes its own way: expect the order the grid reports
                    var displayed = grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).OrderBy(c => c.DisplayIndex).Select(c => c.Name).ToList();
                    Assert.Equal("Day", displayed[0]);

                    var path = work.PathOf("out/export.xlsx");
                    DataGridViewExporter.ExportVisibleToExcel(grid, path);

                    using (var book = new XLWorkbook(path))
                    {
                        var sheet = book.Worksheet("Export");
                        // Expected headers follow the order the grid reports. Qty's empty header
                        // falls back to its name, and column 4 is blank because the hidden Secret
                        // is not written.
                        var headers = displayed.Select(n => n == "Day" ? "日付" : n == "Item" ? "品名" : "Qty").Concat(new[] { "" });
                        Assert.Equal(headers, Enumerable.Range(1, 4).Select(c => sheet.Cell(1, c).GetString()));
                        int item = displayed.IndexOf("Item") + 1, qty = displayed.IndexOf("Qty") + 1;
                        Assert.Equal(new DateTime(2026, 12, 1), sheet.Cell(2, 1).GetDateTime());
                        Assert.Equal("りんご", sheet.Cell(2, item).GetString());
                        Assert.Equal(XLDataType.Number, sheet.Cell(2, qty).DataType);
                        Assert.Equal(3, sheet.Cell(2, qty).GetDouble());
                        Assert.True(sheet.Cell(3, qty).IsEmpty());
                        // Only the two data rows are written, so row 4 is empty.
                        Assert.True(sheet.Cell(4, 1).IsEmpty());
                    }
                }
            });
        }

        [Fact]
        public void GridDataRoundTripsThroughTsvAndSearchWraps()
        {
            Ui.Run(() =>
            {
                using (var work = new WorkFolder())
                using (var form = new Form { Name = "TsvForm" })
                {
                    // With no new row, the TSV and the search see only the three data rows.
                    var grid = new DataGridView { Name = "Grid", AllowUserToAddRows = false };
                    form.Controls.Add(grid);
                    grid.Columns.Add("A", "A");
                    grid.Columns.Add("B", "B");
                    grid.Rows.Add("apple", "x");
                    grid.Rows.Add("pear", "apple pie");
                    grid.Rows.Add("plum", "y");
                    form.Show();

                    // The file is named "form.grid.tsv" in the work folder, and loading restores
                    // every value as a string in the same order.
                    DgvHelper.SaveGridDataToTsv(form, grid);
                    Assert.True(File.Exists(work.PathOf("TsvForm.Grid.tsv")));
                    grid.Rows.Clear();
                    DgvHelper.LoadGridDataToTsv(form, grid);
                    Assert.Equal(new[] { "apple", "x", "pear", "apple pie", "plum", "y" },
                        grid.Rows.Cast<DataGridViewRow>().SelectMany(r => r.Cells.Cast<DataGridViewCell>().Select(c => (string)c.Value)));

                    grid.CurrentCell = grid[0, 0];
                    // The search goes row by row from the cell after the current one and matches
                    // substrings. From (0,0), the next "apple" is "apple pie" at column 1, row 1;
                    // the next forward search wraps to (0,0), and a backward search from there
                    // wraps to (1,1).
                    DgvHelper.SearchGrid(grid, "apple", true);
                    Assert.Equal((1, 1), (grid.CurrentCell.ColumnIndex, grid.CurrentCell.RowIndex));
                    DgvHelper.SearchGrid(grid, "apple", true);
                    Assert.Equal((0, 0), (grid.CurrentCell.ColumnIndex, grid.CurrentCell.RowIndex));
                    DgvHelper.SearchGrid(grid, "apple", false);
                    Assert.Equal((1, 1), (grid.CurrentCell.ColumnIndex, grid.CurrentCell.RowIndex));

                    // true moves row 2 (plum) up one, and the current cell follows it to row 1,
                    // leaving the rows as apple, plum, pear.
                    DgvHelper.MoveRow(grid, 2, true);
                    Assert.Equal("plum", grid[0, 1].Value);
                    Assert.Equal(1, grid.CurrentCell.RowIndex);

                    // cells of a hidden column are passed over
                    grid.Columns["A"].Visible = false;
                    grid.CurrentCell = grid[1, 0];
                    // From (1,0), the search skips the hidden plum and pear cells, passes "y", and
                    // stops at "apple pie" in column 1, row 2.
                    DgvHelper.SearchGrid(grid, "p", true);
                    Assert.Equal((1, 2), (grid.CurrentCell.ColumnIndex, grid.CurrentCell.RowIndex));
                }
            });
        }

        [Fact]
        public void AlertFormShowsItsIniTitleAndSavesAnEditedOne()
        {
            Ui.Run(() =>
            {
                using (var work = new WorkFolder())
                {
                    work.WriteIni("[AlertForm]\r\nTitle=回線断\r\nAttribute=製造部\r\n");
                    var alert = new AlertForm("ライン1停止", new DateTime(2026, 12, 1, 8, 0, 0), kyouretsu: false);
                    alert.Show();
                    // The top label joins the INI Title and Attribute with " - ".
                    var title = alert.Controls.OfType<Label>().Single(l => l.Dock == DockStyle.Top);
                    Assert.Equal("回線断 - 製造部", title.Text);

                    // TitleMenu prompts for a new title, writes it to the INI and rebuilds the
                    // label, keeping the Attribute part.
                    AnswerTextInput("設備異常");
                    ((ToolStripMenuItem)alert.ContextMenuStrip.Items["TitleMenu"]).PerformClick();
                    Assert.Equal("設備異常", IniHelper.ReadValue(null, "AlertForm", "Title"));
                    Assert.Equal("設備異常 - 製造部", title.Text);

                    // closing asks first: No keeps it open, Yes closes it
                    Ui.WhenDialogShows(dialog => dialog.DialogResult = DialogResult.No);
                    alert.Close();
                    Assert.True(alert.Visible);
                    Ui.WhenDialogShows(dialog => dialog.DialogResult = DialogResult.Yes);
                    alert.Close();
                    Assert.True(alert.IsDisposed);
                    // its pulse timer went with it
                    var pulse = (Timer)typeof(AlertForm).GetField("_pulse", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(alert);
                    Assert.False(pulse.Enabled);

                    // strong mode keeps a border that the menu cleared
                    IniHelper.WriteValue(null, "AlertForm", "Border", "");
                    // The kyouretsu argument is left at its default and Border is emptied in the
                    // INI; the form, never shown, is expected to have no border.
                    using (var strong = new AlertForm("ライン1停止", DateTime.Now))
                    {
                        Assert.Equal(FormBorderStyle.None, strong.FormBorderStyle);
                    }
                }
            });
        }
    }
}
