/*
 * Shared constructor, Load and FormClosing steps for any Form, with the form's Name used as its
 * Ini section. FormConstructorProc turns on key preview, takes the title from the Ini file, and
 * gives each DataGridView placed directly on the form a fixed read-only layout. FormLoadProc
 * restores the window bounds, each grid's column visibility, order, freezing, widths and font, and
 * the fonts of the given menus. FormClosingProc saves the same grid settings and the bounds. The
 * bounds are stored as the five-field text "width,height,top,left,maximized" and are only applied
 * when all five fields parse. GetCaptureAndSaveBitmap draws the form into an image file.
 */
using TelviVia.Ini;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TelviVia.Forms
{
    /// <summary>
    /// Windowsフォーム製造に使える便利メソッド
    /// </summary>
    public static class FormHelper
    {
        #region 【定数】
        /// <summary>
        /// イニファイルのキー名「RestoreBoundsCsv」
        /// </summary>
        /// <remarks>
        /// Csv値に保存するデータは「幅,高,縦座標,横座標,最大化しているか」の５つ
        /// </remarks>
        private const string INI_KEY_RESTORE_BOUNDS_CSV = "RestoreBoundsCsv";
        /// <summary>
        /// イニファイルのキー名「Title」
        /// </summary>
        private const string KEY_NAME_TITLE = "Title";
        #endregion

        /// <summary>
        /// フォームコンストラクタ共通化メソッド
        /// </summary>
        /// <param name="frm">Windowsフォーム</param>
        public static void FormConstructorProc(System.Windows.Forms.Form frm)
        {
            // フォームコンストラクタ処理
            frm.KeyPreview = true;

            // タイトルセット
            SetTitle(frm);

            #region データグリッドビュー生成系
            // Only controls placed directly on the form are visited, so a grid inside a panel or
            // split container is not touched.
            foreach (var control in frm.Controls)
            {
                if (control is DataGridView)
                {
                    DataGridView dgv = control as DataGridView;
                    dgv.Dock = DockStyle.Fill; // Dockプロパティにより画面に合わせて表示。ウインドウサイズ可変に対応
                    dgv.AllowUserToResizeRows = false;
                    dgv.AllowUserToAddRows = false;
                    dgv.AllowUserToDeleteRows = false;
                    // Unlike PoiDgv, which allows column reordering, grids set up here have it
                    // switched off.
                    dgv.AllowUserToOrderColumns = false; // ユーザによるカラムの並び変え禁止
                    dgv.AllowUserToResizeColumns = true; // ユーザによるカラム幅の変更はYESにする
                    dgv.AllowUserToResizeRows = false; // ユーザによる行の高さ変更はNO
                    dgv.ReadOnly = true;
                    dgv.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                    dgv.RowHeadersVisible = false;
                    dgv.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;

                    // 各カラムに対するソート状態をユーザー指定不可に設定
                    foreach (DataGridViewColumn c in dgv.Columns)
                        c.SortMode = DataGridViewColumnSortMode.NotSortable;
                }
            }
            #endregion
        }

        /// <summary>
        /// フォームロード表示共通化メソッド
        /// </summary>
        /// <param name="frm">Windowsフォーム</param>
        /// <param name="menus">メニュー</param>
        /// <param name="isDgvColAutoFit">列幅自動調整するか？true:はい、false：いいえ</param>
        public static void FormLoadProc(System.Windows.Forms.Form frm, ContextMenuStrip[] menus, bool isDgvColAutoFit = false)
        {
            // --------------------
            // フォーム情報読み込み
            // --------------------
            LoadFormBounds(frm);


            // --------------------
            // データグリッドビュー
            // --------------------

            foreach (var control in frm.Controls)
            {
                // Only direct children of the form are visited, as in FormConstructorProc.
                if (control is DataGridView)
                {
                    DataGridView dgv = control as DataGridView;

                    // 列の可視状態をIniファイルから読み込む
                    DgvHelper.DgvLoadColVisible(dgv);

                    // 列の表示順をIniファイルから読み込む
                    DgvHelper.DgvLoadColDisplayIndex(dgv);

                    // 列の固定状態をIniファイルから読み込む
                    DgvHelper.DgvLoadColFrozen(dgv);

                    // 列幅オートフィットする場合は、そのように実行する
                    // オートフィット設定でない場合は、Iniファイルから列幅を取得して設定
                    if (isDgvColAutoFit)
                    {
                        // Auto-fit replaces the widths saved in the Ini file, so stored widths
                        // take no effect while this flag is true.
                        DgvHelper.DgvColumnWidthAutoAdjust(dgv);
                    }
                    else
                    {
                        // The saved widths are applied after visibility, display order and
                        // freezing have been restored.
                        DgvHelper.DgvLoadColWidth(dgv);
                    }

                    // IniファイルのFontキー（任意のキー名）からデータグリッドビューのフォントを取得して設定
                    DgvHelper.DgvLoadFontFromIni(dgv);

                }
            }

            // ----------------
            // コンテクストメニュー
            // ----------------
            foreach (var menu in menus)
            {
                // menus must be non-null, because a foreach over a null array throws
                // NullReferenceException. An empty array skips this step.
                ContextMenuHelper.SetFont(frm, menu);
            }
        }


        /// <summary>
        /// フォームクロージング共通化メソッド
        /// </summary>
        /// <param name="frm">Windowsフォーム</param>
        public static void FormClosingProc(System.Windows.Forms.Form frm)
        {
            // The bounds are saved first, then each grid's settings, which FormLoadProc reads back
            // in its own order.
            SaveFormBounds(frm);

            // ----------------------
            // データグリッドビュー
            // ----------------------

            foreach (var control in frm.Controls)
            {
                if (control is DataGridView)
                {
                    DataGridView dgv = control as DataGridView;

                    // 列の可視状態をIniファイルに保存する
                    DgvHelper.DgvSaveColVisible(dgv);

                    // 列の表示順をIniファイルに保存する
                    DgvHelper.DgvSaveColDisplayIndex(dgv);

                    // 列の固定状態をIniファイルに保存する
                    DgvHelper.DgvSaveColFrozen(dgv);

                    // 列幅の情報をIniファイルに保存する
                    DgvHelper.DgvSaveColWidth(dgv);

                    // 任意のキー名でデータグリッドビューのフォントをIniファイルに保存する
                    DgvHelper.DgvSaveFontToIni(dgv);
                }
            }
        }

        #region フォーム情報保存メソッド
        /// <summary>
        /// フォーム情報保存メソッド
        /// </summary>
        /// <param name="form"></param>
        /// <remarks>
        /// iniファイルの「フォーム名」セクションに値を保存する
        /// 
        /// フォームクロージング時に実行する
        /// このメソッドだけでは処理されない
        /// 以下の関連メソッドが必要。セットで使用してください。
        /// - LoadFormBounds()
        /// </remarks>
        public static void SaveFormBounds(System.Windows.Forms.Form form)
        {
            var value = string.Empty;

            // While the window is maximized or minimized, Bounds does not describe the normal
            // window, so RestoreBounds is saved instead. For example, a maximized window whose
            // normal size is 800×600 at left 100, top 50 saves "800,600,50,100,True".
            if (form.WindowState == System.Windows.Forms.FormWindowState.Maximized || form.WindowState == System.Windows.Forms.FormWindowState.Minimized)
            {
                value = $"{form.RestoreBounds.Width},{form.RestoreBounds.Height},{form.RestoreBounds.Top},{form.RestoreBounds.Left},{form.WindowState == System.Windows.Forms.FormWindowState.Maximized}";
            }
            else
            {
                // A minimized window stores False in the fifth field, so it reopens in the normal
                // state at its restore position.
                value = $"{form.Bounds.Width},{form.Bounds.Height},{form.Bounds.Top},{form.Bounds.Left},{form.WindowState == System.Windows.Forms.FormWindowState.Maximized}";
            }

            IniHelper.WriteValue(null, form.Name, INI_KEY_RESTORE_BOUNDS_CSV, value);
        }
        #endregion

        #region フォーム情報読み込みメソッド
        /// <summary>
        /// フォーム情報読み込みメソッド
        /// </summary>
        /// <param name="form"></param>
        /// <remarks>iniファイルの「フォーム名」セクションの値を読み込んで反映する</remarks>
        public static void LoadFormBounds(System.Windows.Forms.Form form)
        {
            // An empty fallback together with the check below leaves the form's current bounds
            // alone on first start or when no value is stored.
            var value = IniHelper.ReadValue(null, form.Name, INI_KEY_RESTORE_BOUNDS_CSV, String.Empty);

            if (String.IsNullOrEmpty(value)) return;

            var v = value.Split(',');

            // Text with any number of fields other than five is ignored.
            if (v.Length != 5) return;

            // A failure in any one field abandons the whole restore, so no part of a damaged entry
            // is applied.
            if (!int.TryParse(v[0], out int width)) return;
            if (!int.TryParse(v[1], out int height)) return;
            if (!int.TryParse(v[2], out int top)) return;
            if (!int.TryParse(v[3], out int left)) return;
            if (!bool.TryParse(v[4], out bool isMaximized)) return;

            // The text stores top before left, and Rectangle takes left first. The example
            // "800,600,50,100,True" becomes Rectangle(100, 50, 800, 600).
            form.Bounds = new Rectangle(left, top, width, height);

            // The window is maximized only after Bounds is set, so leaving the maximized state
            // returns to the saved rectangle.
            if (isMaximized) form.WindowState = System.Windows.Forms.FormWindowState.Maximized;
        }
        #endregion

        #region フォームのタイトルをセットするメソッド
        /// <summary>
        /// フォームのタイトルをセットするメソッド
        /// </summary>
        /// <param name="form">フォーム</param>
        /// <remarks>
        /// iniファイルの「[フォーム名]のTitleキー」の値を読み出して、フォームのTextプロパティにセットする
        /// iniファイルが無い場合やキーが無い場合、フォームのTextプロパティは変更されない
        /// </remarks>
        public static void SetTitle(Form form)
        {
            // The current Text is passed as the fallback, so the title set in code remains when no
            // Title value is stored.
            form.Text = IniHelper.ReadValue(null, form.Name, KEY_NAME_TITLE, form.Text);
        }
        #endregion

        #region フォームをキャプチャしてビットマップファイルに保存するメソッド
        /// <summary>
        /// フォームをキャプチャしてビットマップファイルに保存するメソッド
        /// </summary>
        /// <param name="form">保存対象フォーム</param>
        /// <param name="bitmapFilePath">ビットマップファイルパス</param>
        public static void GetCaptureAndSaveBitmap(Form form, string bitmapFilePath)
        {
            // フォームのサイズでキャンパスを作る
            Bitmap bmp = new Bitmap(form.Width, form.Height);

            // キャンパスにフォームのキャプチャを描く
            form.DrawToBitmap(bmp, new Rectangle(0, 0, form.Width, form.Height));

            // キャンパスをJPEG形式でファイルに保存
            bmp.Save(bitmapFilePath, System.Drawing.Imaging.ImageFormat.Jpeg);

            // キャンパスを解放
            bmp.Dispose();
        }
        #endregion

    }
}
