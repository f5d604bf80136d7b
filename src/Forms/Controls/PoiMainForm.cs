/*
 * A base form made of a title label docked at the top, a PoiDgv filling the rest, and a shared
 * context menu. The menu's "表示設定" tree changes fonts, hides, shows and freezes columns, sets
 * header colours, and controls the title's visibility, font and margins. The constructor first
 * fixes Name, which is the Ini section for every read and write. It then builds the controls and
 * the menu, and only after that reads TitleVisibleCheckMenu and _versionMenu, which
 * CreateDefaultMenu creates. The Load handler restores window bounds, grid layout, menu states and
 * title margins from the Ini file, and FormClosing writes them back. Subclasses add grid columns
 * with AddColumn and checkable menu entries with AddCheckMenuItem.
 */
using TelviVia.Forms.ContextMenuFunction;
using TelviVia.Ini;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace TelviVia.Forms.Controls
{
    /// <summary>
    /// Derived forms pass a title and an optional section name. When the name is omitted, the
    /// concrete type's name becomes the Ini section, so each form class keeps its own settings.
    /// </summary>
    public class PoiMainForm : Form
    {
        /// <summary>
        /// 列のアライメント定義
        /// </summary>
        public enum PoiAlign
        {
            Left,
            Right,
            Center
        }

        /// <summary>
        /// 共通タイトルラベル
        /// </summary>
        protected Label TitleLabel;
        /// <summary>
        /// 共通メインデータグリッドビュー
        /// </summary>
        protected PoiDgv MainDgv;
        /// <summary>
        /// 共通コンテキストメニューストリップ
        /// </summary>
        protected ContextMenuStrip MainContextMenu;
        /// <summary>
        /// このアプリの「タイトルラベルを表示する機能」が有効になっているかを切り替えるチェック
        /// </summary>
        protected ToolStripMenuItem TitleVisibleCheckMenu;

        /// <summary>
        /// バージョン情報メニュー
        /// </summary>
        private ToolStripMenuItem _versionMenu;
        /// <summary>
        /// タイトル横ヨハク
        /// </summary>
        private NumericUpDown _titleLabelYohakuHorizonNumeric = new NumericUpDown()
        {
            Width = 60
        };
        /// <summary>
        /// タイトル縦ヨハク
        /// </summary>
        private NumericUpDown _titleLabelYohakuVarticalNumeric = new NumericUpDown()
        {
            Width = 60
        };

        /// <summary>
        /// タイトル
        /// </summary>
        private string _title = String.Empty;

            /// <summary>
            /// コンストラクタ
            /// </summary>
            public PoiMainForm(string title = "", string name = "")
        {
            // Iniファイル読み書きのためkeyとなる、そのフォームに固有の名称を設定
            this.Name = string.IsNullOrEmpty(name) ? this.GetType().Name : name;

            // With both arguments empty, the title falls back to Name. For a subclass MyForm this
            // gives the title "MyForm".
            _title = String.IsNullOrEmpty(title) ? this.Name : title;
            this.Text = _title;

            // Both handlers are attached here so every derived form restores and saves its
            // settings without wiring anything itself.
            this.Load += PoiMainForm_Load; // 復元処理
            this.FormClosing += PoiMainForm_FormClosing; // 保存処理

            // タイトルラベル
            TitleLabel = new Label()
            {
                Name = "TitleLabel",
                AutoSize = true,
                Dock = DockStyle.Top,                       // フォーム最上部に固定する
                Text = "サンプルです💖"
            };
            // 内側の余白(フォントの色で囲ったほうが締まる気がする)
            TitleLabel.Padding = new Padding(20, 5, 8, 20);

            // メインデータグリッドビュー作成
            MainDgv = new PoiDgv
            {
                Name = "MainDgv",                           // Iniファイルに保存されている値から設定するため固有の名称を設定する
                Dock = DockStyle.Fill                       // フォーム全体にデータグリッドビューを貼り付ける
            };

            // 共通コンテキストメニューストリップ
            MainContextMenu = new ContextMenuStrip()
            {
                Name = "MainContextMenu"
            };
            // The menu is attached to the form itself, not to MainDgv, so MainDgv.ContextMenuStrip
            // stays null.
            this.ContextMenuStrip = MainContextMenu;
            // The grid is added before the label on purpose. Docking lays out the later-added
            // label first, which claims the top strip, and the Fill grid then takes what remains;
            // in the opposite order the grid would sit under the label.
            this.Controls.Add(MainDgv);                 // 画面にデータグリッドビューを貼り付ける
            this.Controls.Add(TitleLabel);              // 画面にタイトルラベルを貼り付ける

            // コンテキストメニュー作成
            CreateDefaultMenu();

            // フォント設定
            DgvHelper.DgvLoadFontFromIni(MainDgv);

            // タイトル表示切り替え
            TitleLabel.Visible = TitleVisibleCheckMenu.Checked;

            // タイトルラベルのフォント設定
            ContextMenuHelper.SetControlFont(this, TitleLabel);

            // バージョン情報してー
            ContextMenuHelper.DispVersion(_versionMenu, true);

            // 各カラムに対するソート状態をユーザー指定不可に設定
            foreach (DataGridViewColumn c in MainDgv.Columns)
                c.SortMode = DataGridViewColumnSortMode.NotSortable;

            // With header visual styles turned off, the header BackColor from the grid's cell
            // style is actually drawn. This is needed for the background colour that Load reads
            // from the Ini file to show.
            MainDgv.EnableHeadersVisualStyles = false;
        }

        /// <summary>
        /// フォームロード
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PoiMainForm_Load(object sender, EventArgs e)
        {
            // --------------------
            // フォーム情報読み込み
            // --------------------
            FormHelper.LoadFormBounds(this);

            // ----------------
            // データグリッドビュー
            // ----------------

            // IniファイルのFontキー（任意のキー名）からデータグリッドビューのフォントを取得して設定
            DgvHelper.DgvLoadFontFromIni(MainDgv);

            // カラム幅
            DgvHelper.DgvLoadColWidth(MainDgv);

            // 見出し高さ
            DgvHelper.DgvLoadHeaderHeight(MainDgv);

            // カラム表示
            DgvHelper.DgvLoadColVisible(MainDgv);

            // 見出し表示順
            DgvHelper.DgvLoadColDisplayIndex(MainDgv);

            // カラム固定
            DgvHelper.DgvLoadColFrozen(MainDgv);

            // 見出し背景色
            DgvHelper.DgvSetHeaderBackColorFromIni(this, MainDgv);

            // メニューの状態を読み込む
            ContextMenuHelper.LoadAllMenuStates(this, MainContextMenu);

            // This runs after LoadAllMenuStates, in the same Load handler, so the menu font is
            // applied to the menu as it stands once its saved states have been loaded.
            ContextMenuHelper.SetFont(this, MainContextMenu);


            // ヨハク設定
            int v, i;
            // The Ini keys are the Names of the margin boxes. The constructor has already replaced
            // the unnamed field-initialised boxes with the named ones from CreateYohakuPanelMenu,
            // so the keys are "TitleLabelYohakuVarticalNumeric" and
            // "TitleLabelYohakuHorizonNumeric". A missing or non-integer value becomes 0.
            v = int.TryParse(IniHelper.ReadValue(null, this.Name, _titleLabelYohakuVarticalNumeric.Name, "0"), out i) ? i : 0;
            var h = int.TryParse(IniHelper.ReadValue(null, this.Name, _titleLabelYohakuHorizonNumeric.Name, "0"), out i) ? i : 0;
            // This replaces the constructor's Padding(20, 5, 8, 20) with a symmetric one. For
            // example, a stored horizontal 12 and vertical 4 give Padding(12, 4, 12, 4), and with
            // nothing stored the result is all zeros.
            TitleLabel.Padding = new Padding(h, v, h, v);
        }
        

        /// <summary>
        /// フォームクロージング(コンストラクタで登録している)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PoiMainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Window bounds are saved first, using the same section name that LoadFormBounds reads
            // in the Load handler.
            FormHelper.SaveFormBounds(this);

            // ----------------
            // データグリッドビュー
            // ----------------

            // 任意のキー名でデータグリッドビューのフォントをIniファイルに保存する
            DgvHelper.DgvSaveFontToIni(MainDgv);

            // カラム幅の情報をIniファイルに保存する
            DgvHelper.DgvSaveColWidth(MainDgv);

            // 見出し高の情報をIniファイルに保存する
            DgvHelper.DgvSaveHeaderHeight(MainDgv);

            // カラム表示状態を保存
            DgvHelper.DgvSaveColVisible(MainDgv);

            // カラム表示順を保存
            DgvHelper.DgvSaveColDisplayIndex(MainDgv);

            // カラム固定状態を保存
            DgvHelper.DgvSaveColFrozen(MainDgv);


            // ヨハク設定保存
            // The margins are saved from the label's padding, which Load restored and the margin
            // menu's boxes update.
            IniHelper.WriteValue(null, this.Name, _titleLabelYohakuHorizonNumeric.Name, TitleLabel.Padding.Left.ToString());
            // Top alone is enough for the vertical margin, because Load rebuilds the padding with
            // top equal to bottom, and the vertical box sets both sides to the same value.
            IniHelper.WriteValue(null, this.Name, _titleLabelYohakuVarticalNumeric.Name, TitleLabel.Padding.Top.ToString());
        }

        /// <summary>
        /// 共通コンテキストメニューストリップ生成
        /// </summary>
        private void CreateDefaultMenu()
        {
            // 区切り
            MainContextMenu.Items.Add(new ToolStripSeparator());

            // ------------------------
            // 親メニュー
            // ------------------------
            var hyojiSetteiMenu = new ToolStripMenuItem()
            {
                Name = "HyojiSetteiMenu",
                Text = "表示設定"
            };
            // The separator added before this item sits above the settings menu. AddCheckMenuItem
            // inserts by index, so an index of 0 places a subclass item above that separator.
            MainContextMenu.Items.Add(hyojiSetteiMenu);

            // ------------------------
            // サブメニュー
            // ------------------------
            // 「メニューのフォント...」メニュー
            var menuFontMenu = new ToolStripMenuItem()
            {
                Name = "MenuFontMenu",
                Text = "メニューのフォント..."
            };
            // Each Click lambda captures this form and its controls, so the handlers act on this
            // instance's grid, label and menu.
            menuFontMenu.Click += (s, e) =>
            {
                // メニューのフォント
                ContextMenuHelper.SelectMenuFont(this, MainContextMenu);
            };
            hyojiSetteiMenu.DropDownItems.Add(menuFontMenu);


            // 「グリッド」メニュー
            var gridMenu = new ToolStripMenuItem()
            {
                Name = "GridMenu",
                Text = "グリッド"
            };
            hyojiSetteiMenu.DropDownItems.Add(gridMenu);

            // 「フォント...」メニュー
            var gridFontMenu = new ToolStripMenuItem()
            {
                Name = "GridFontMenu",
                Text = "フォント..."
            };
            // The grid's font is chosen through a dialog owned by this form. Saving that font to
            // the Ini file happens again on FormClosing through DgvSaveFontToIni.
            gridFontMenu.Click += (s, e) =>
            {
                // データグリッドビューのフォント
                DgvHelper.DgvSelectFont(this, MainDgv);
            };
            gridMenu.DropDownItems.Add(gridFontMenu);

            // サブメニュー「この列を非表示にする」
            var gridColumnDisabledMenu = new ToolStripMenuItem()
            {
                Name = "GridColumnDisabledMenu",
                Text = "この列を非表示にする"
            };
            gridColumnDisabledMenu.Click += (s, e) =>
            {
                // A grid with no rows has no current cell and so no column to hide.
                // DropDownOpening also disables this item in that case, but the click checks
                // again.
                if (MainDgv.CurrentCell == null) return;
                // Only the column of the current cell is hidden. Its hidden state reaches the Ini
                // file on closing through DgvSaveColVisible.
                MainDgv.Columns[MainDgv.CurrentCell.ColumnIndex].Visible = false;
            };
            gridMenu.DropDownItems.Add(gridColumnDisabledMenu);

            // サブメニュー「列の再表示」
            var gridColumnRedispMenu = new ToolStripMenuItem()
            {
                Name = "GridColumnRedispMenu",
                Text = "列の再表示"
            };
            gridColumnRedispMenu.Click += (s, e) =>
            {
                // 表示データグリッドビューのすべての列の表示状態を「表示」に設定する
                DgvHelper.DgvRedispAllColumn(MainDgv);
            };
            gridMenu.DropDownItems.Add(gridColumnRedispMenu);

            // サブメニュー「列幅の自動調整」
            var colAutoFitMenu = new ToolStripMenuItem
            {
                Name = "ColumnWidthAutoAdjustMenu",
                Text = "列幅の自動調整"
            };
            colAutoFitMenu.Click += (s, e) =>
            {
                DgvHelper.DgvColumnWidthAutoAdjust(MainDgv);
            };
            gridMenu.DropDownItems.Add(colAutoFitMenu);

            // サブメニュー「列固定」
            var gridColumnFixMenu = new ToolStripMenuItem()
            {
                Name = "GridColumnFixMenu",
                Text = "列固定"
            };
            gridColumnFixMenu.Click += (s, e) =>
            {
                DgvHelper.DgvColumnFix(MainDgv);
            };
            gridMenu.DropDownItems.Add(gridColumnFixMenu);

            // サブメニュー「列固定解除」
            var gridColumnFixKaijoMenu = new ToolStripMenuItem()
            {
                Name = "GridColumnFixKaijoMenu",
                Text = "列固定解除"
            };
            gridColumnFixKaijoMenu.Click += (s, e) =>
            {
                DgvHelper.DgvColumnFixKaijo(MainDgv);
            };
            gridMenu.DropDownItems.Add(gridColumnFixKaijoMenu);


            // 親メニュー「グリッド ＞ ヘッダ」
            var gridHeaderMenu = new ToolStripMenuItem()
            {
                Name = "GridHeaderMenu",
                Text = "ヘッダ"
            };
            gridMenu.DropDownItems.Add(gridHeaderMenu);

            // サブメニュー「ヘッダ背景色」
            var gridHeaderBackColorMenu = new ToolStripMenuItem()
            {
                Name = "GridHeaderBackColorMenu",
                Text = "ヘッダ背景色..."
            };
            gridHeaderBackColorMenu.Click += (s, e) =>
            {
                // データグリッドビューのヘッダの背景色を変更
                DgvHelper.DgvSelectHeaderBackColor(this, MainDgv);
            };
            gridHeaderMenu.DropDownItems.Add(gridHeaderBackColorMenu);

            // サブメニュー「日の背景色」
            var gridHeaderDayBackColorMenu = new ToolStripMenuItem()
            {
                Name = "GridHeaderDayBackColorMenu",
                Text = "日の背景色...",
                Enabled = false
            };
            gridHeaderDayBackColorMenu.Click += (s, e) =>
            {
                // データグリッドビューのヘッダの背景色を変更
                DgvHelper.DgvSelectHeaderBackColorWithNameMatch(this, MainDgv, "ColDay*", gridHeaderDayBackColorMenu.Name);
            };
            gridHeaderMenu.DropDownItems.Add(gridHeaderDayBackColorMenu);

            // サブメニュー「非稼働日の背景色」
            var gridHeaderHikadobiBackColorMenu = new ToolStripMenuItem()
            {
                Name = "GridHeaderHikadobiBackColorMenu",
                Text = "非稼働日の背景色...",
                Enabled = false
            };
            gridHeaderHikadobiBackColorMenu.Click += (s, e) =>
            {
                MessageBox.Show(this, "カミングスーン！", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            };
            gridHeaderMenu.DropDownItems.Add(gridHeaderHikadobiBackColorMenu);


            // サブメニュー：グリッド
            gridMenu.DropDownOpening += (s, e) =>
            {

                // ------------------------
                // 列の非表示、列の再表示
                // ------------------------
                // 現在のセルが無い場合は、「この列を非表示にする」を使用不可にする
                gridColumnDisabledMenu.Enabled = MainDgv.CurrentCell != null;
                // 非表示列がないときは、「列の再表示」を使用不可にする
                gridColumnRedispMenu.Enabled = MainDgv.Columns.GetColumnCount(DataGridViewElementStates.Visible) != MainDgv.Columns.Count;

                // ------------------------
                // 列固定、列固定解除
                // ------------------------
                gridColumnFixMenu.Enabled = MainDgv.CurrentCell != null;
                // These Enabled states are worked out again each time the "グリッド" menu opens, so
                // they match the grid at that moment. "列の再表示" is enabled only when the visible
                // column count differs from the total, for example 4 visible out of 5. "列固定解除" is
                // enabled only when at least one column is frozen.
                gridColumnFixKaijoMenu.Enabled = MainDgv.Columns.Cast<DataGridViewColumn>().Any(c => c.Frozen);
            };

            // 親メニュー「タイトル」
            var titleMenu = new ToolStripMenuItem()
            {
                Name = "TitleMenu",
                Text = "タイトル"
            };
            hyojiSetteiMenu.DropDownItems.Add(titleMenu);

            // サブメニュー「タイトル表示？」
            TitleVisibleCheckMenu = new ToolStripMenuItem()
            {
                Name = "TitleVisibleCheckMenu",
                Text = "タイトル表示？",
                CheckOnClick = true
            };
            // CheckedChanged also fires when Checked is set from code, so restoring the check
            // state both writes the same value back and shows or hides the label.
            TitleVisibleCheckMenu.CheckedChanged += (s, e) =>
            {
                // The cast holds because this handler is attached to this one item only.
                var ti = (ToolStripMenuItem)s;
                // The key is the item's Name, "TitleVisibleCheckMenu", under the form's section,
                // so each form remembers its own title visibility.
                IniHelper.WriteBoolValue(null, this.Name, ti.Name, ti.Checked);
                TitleLabel.Visible = ti.Checked;
            };
            titleMenu.DropDownItems.Add(TitleVisibleCheckMenu);

            // サブメニュー「フォント...」
            var titleFontMenu = new ToolStripMenuItem()
            {
                Name = "TitleFontMenu",
                Text = "フォント..."
            };
            titleFontMenu.Click += (s, e) =>
            {
                // タイトルラベルのフォント
                ContextMenuHelper.SelectControlFont(this, TitleLabel);
            };
            titleMenu.DropDownItems.Add(titleFontMenu);

            // サブメニュー「余白」
            var titleYohakuMenu = new ToolStripMenuItem()
            {
                Name = "TitleYohakuMenu",
                Text = "余白"
            };
            titleMenu.DropDownItems.Add(titleYohakuMenu);

            // The margin editor is a whole panel placed into the menu as a single hosted entry,
            // not as a set of menu items.
            titleYohakuMenu.DropDownItems.Add(CreateYohakuPanelMenu());


            // 区切り
            MainContextMenu.Items.Add(new ToolStripSeparator());

            // バージョン情報
            _versionMenu = new ToolStripMenuItem()
            {
                Name = "VersionMenu",
                Text = "バージョン情報",
            };
            // _versionMenu is assigned only here. The constructor's DispVersion call relies on
            // CreateDefaultMenu having run first.
            MainContextMenu.Items.Add(_versionMenu);
        }


        /// <summary>
        /// タイトルのヨハク指定パネル作成
        /// </summary>
        /// <returns></returns>
        private ToolStripControlHost CreateYohakuPanelMenu()
        {
            // サブメニュー「余白」用のパネル
            TableLayoutPanel yohakuPanel = new TableLayoutPanel();
            // A 2×2 table holds the labels in column 0 and the number boxes in column 1, one row
            // per direction.
            yohakuPanel.ColumnCount = 2;
            yohakuPanel.RowCount = 2;
            yohakuPanel.AutoSize = true;
            yohakuPanel.Padding = new Padding(10);
            yohakuPanel.BackColor = Color.FromArgb(240, 240, 240);


            // 「横余白」
            Label horizonLabel = new Label
            {
                Text = "横余白:",
                AutoSize = true,
                Anchor = AnchorStyles.Left
            };
            // This replaces the box created by the field initialiser. From here on the field
            // refers to the box inside the panel, and its Name is the Ini key that Load and
            // FormClosing use. A NumericUpDown accepts 0 to 100 unless Minimum and Maximum are
            // changed.
            _titleLabelYohakuHorizonNumeric = new NumericUpDown
            {
                Name = "TitleLabelYohakuHorizonNumeric",
                Width = 60,
                TextAlign = HorizontalAlignment.Right,
            };
            // The horizontal box sets left and right together and keeps top and bottom. A value of
            // 15 on Padding(20, 5, 8, 20) gives Padding(15, 5, 15, 20).
            _titleLabelYohakuHorizonNumeric.ValueChanged +=
                (sender, e) => TitleLabel.Padding = new Padding((int)_titleLabelYohakuHorizonNumeric.Value, TitleLabel.Padding.Top, (int)_titleLabelYohakuHorizonNumeric.Value, TitleLabel.Padding.Bottom);


            // 「縦余白」
            Label varticalLabel = new Label
            {
                Text = "縦余白:",
                AutoSize = true,
                Anchor = AnchorStyles.Left
            };
            _titleLabelYohakuVarticalNumeric = new NumericUpDown
            {
                Name = "TitleLabelYohakuVarticalNumeric",
                Width = 60,
                TextAlign = HorizontalAlignment.Right,
            };
            // The vertical box sets top and bottom together and keeps left and right, the mirror
            // image of the horizontal handler.
            _titleLabelYohakuVarticalNumeric.ValueChanged +=
                (sender, e) => TitleLabel.Padding = new Padding(TitleLabel.Padding.Left, (int)_titleLabelYohakuVarticalNumeric.Value, TitleLabel.Padding.Right, (int)_titleLabelYohakuVarticalNumeric.Value);


            yohakuPanel.Controls.Add(horizonLabel, 0, 0);
            yohakuPanel.Controls.Add(_titleLabelYohakuHorizonNumeric, 1, 0);

            yohakuPanel.Controls.Add(varticalLabel, 0, 1);
            yohakuPanel.Controls.Add(_titleLabelYohakuVarticalNumeric, 1, 1);


            // The host's Owner is only known once it has been added to the "余白" drop-down, which
            // is why the Opening handler is attached in OwnerChanged.
            var hostPadding = new ToolStripControlHost(yohakuPanel);

            
            // 親(=余白メニュー)のメニューが開かれたら子(=TableLayoutPanel)のフォントを同期する
            hostPadding.OwnerChanged += (sender, e) =>
            {
                // Owner is checked with a pattern, so an owner that is not a ToolStripDropDown, or
                // no owner at all, attaches nothing.
                if (hostPadding.Owner is ToolStripDropDown parentMenu)
                {
                    // 親(=余白メニュー)の開く動作にイベント追加（重複は最小化）
                    parentMenu.Opening -= ParentMenu_Opening;
                    // Removing before adding leaves exactly one subscription even if OwnerChanged
                    // fires more than once. Removing a handler that is not attached does nothing.
                    parentMenu.Opening += ParentMenu_Opening;
                }
            };

            return hostPadding;
        }
        /// <summary>
        /// サブメニュー「余白」が開かれたときTableLayoutPanelにカスタマイズしたメニューのフォント設定をわたす
        /// </summary>
        private void ParentMenu_Opening(object sender, CancelEventArgs e)
        {
            // The box's parent is the TableLayoutPanel built above. Giving it the menu's font lets
            // the labels and boxes inherit it, unless their own font has been set.
            var c = _titleLabelYohakuHorizonNumeric.Parent;
            if (c != null)
            {
                c.Font = MainContextMenu.Font;
                // PerformLayout makes the AutoSize panel resize for the new font before the
                // drop-down is shown.
                c.PerformLayout();  // レイアウト即時反映
            }

            // The boxes are filled from the label's current padding each time the menu opens.
            // Setting Value raises ValueChanged only when the number actually changes, and the
            // handlers then write back the same symmetric padding.
            _titleLabelYohakuHorizonNumeric.Value = TitleLabel.Padding.Left;
            _titleLabelYohakuVarticalNumeric.Value = TitleLabel.Padding.Top;
        }


        /// <summary>
        /// チェックできるメニューをコンテキストメニューに追加する
        /// </summary>
        /// <param name="index">挿入位置</param>
        /// <param name="text">表示名</param>
        /// <param name="name">メニュー名(Iniファイルのキー名)</param>
        /// <param name="defaultValue">既定値</param>
        /// <param name="onCheckedChanged">チェック状態変更時の処理</param>
        /// <returns>追加したメニュー</returns>
        protected ToolStripMenuItem AddCheckMenuItem(int index, string text, string name, bool defaultValue, Action<bool> onCheckedChanged = null)
        {
            // The item's Name is both the Ini key and the menu name, so it must be unique within
            // the form's section.
            var item = new ToolStripMenuItem(text);
            item.CheckOnClick = true;
            item.Name = name;
            // メニュー数だけデリゲート増殖する事態ここにあり。リロードするごとに増殖注意&厳守！ｗ
            item.CheckedChanged += (sender, e) =>
            {
                var ti = (ToolStripMenuItem)sender;
                // The new state is saved before the callback runs, and a null callback is skipped.
                // Because setting Checked from code also raises CheckedChanged, restoring a saved
                // state writes it again as well.
                IniHelper.WriteBoolValue(null, this.Name, ti.Name, ti.Checked);
                onCheckedChanged?.Invoke(ti.Checked);
            };
            // The index must lie between 0 and the current item count, or Insert throws
            // ArgumentOutOfRangeException.
            MainContextMenu.Items.Insert(index, item);
            return item;
        }

        /// <summary>
        /// PoiAlignをDataGridViewContentAlignmentに変換
        /// </summary>
        /// <param name="align"></param>
        /// <returns></returns>
        private DataGridViewContentAlignment GetDgvAlign(PoiAlign align)
        {
            switch (align)
            {
                case PoiAlign.Left:
                    return DataGridViewContentAlignment.MiddleLeft;
                case PoiAlign.Center:
                    return DataGridViewContentAlignment.MiddleCenter;
                case PoiAlign.Right:
                    return DataGridViewContentAlignment.MiddleRight;
                // Values outside the three named members, which are possible through a cast, are
                // shown left-aligned like Left.
                default:
                    return DataGridViewContentAlignment.MiddleLeft;
            }
        }
        /// <summary>
        /// 列を追加する
        /// </summary>
        /// <param name="name">列ID</param>
        /// <param name="text">表示名</param>
        /// <param name="align">列アライメント</param>
        protected void AddColumn(string name, string text, PoiAlign align = PoiAlign.Left)
        {
            // Sorting is disabled on each new column here, because the constructor's NotSortable
            // loop ran while the grid had no columns.
            var col = new DataGridViewTextBoxColumn()
            {
                Name = name,
                HeaderText = text,
                ReadOnly = true,
                SortMode = DataGridViewColumnSortMode.NotSortable
            };
            col.DefaultCellStyle.Alignment = GetDgvAlign(align);
            // Load runs its DgvLoad* calls once, on whatever columns exist at that moment.
            MainDgv.Columns.Add(col);
        }
    }
}
