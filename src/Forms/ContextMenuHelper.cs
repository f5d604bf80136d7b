/*
 * Static helpers that give each form's context menu a shared set of actions, saving per-form
 * settings through IniHelper. The form's Name is used as the section and a fixed or
 * control-derived name as the key. Colors are stored as ColorTranslator HTML strings, check states
 * as bool values, fonts through FontUxer under "<name>.Font" keys, and combo text under
 * "<name>.Values". Loading methods pass the current value as the default, so a missing entry
 * leaves the form unchanged. Selecting methods show a dialog and write only on confirmation.
 * Because keys come from Name, forms or controls that share a Name share stored settings.
 */
using TelviVia.Forms.ContextMenuFunction;
using TelviVia.Input.Gamen;
using TelviVia.Ini;
using System;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace TelviVia.Forms
{
    /// <summary>
    /// ContextMenu(メニューバーではない)の機能を共通化するためのクラス
    /// </summary>
    public static class ContextMenuHelper
    {
        /// <summary>
        /// Fixed keys in the form's section for the custom title and background color;
        /// control-specific keys are built from control names instead.
        /// </summary>
        private const string INI_KEY_TITLE = "Title";
        private const string INI_KEY_BACK_COLOR = "BackColor";

        /// <summary>
        /// フォームの背景色を設定する
        /// </summary>
        public static void SelectBackColor(Form form)
        {
            using (ColorDialog dlg = new ColorDialog())
            {
                dlg.Color = form.BackColor;
                // Only OK applies and saves; cancelling leaves both the form and the ini
                // untouched.
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    form.BackColor = dlg.Color;
                    // ToHtml drops alpha and gives "#RRGGBB" for an arbitrary color, e.g. RGB
                    // 18,52,86 becomes "#123456", while a known color is written by name; FromHtml
                    // in the loaders reads both forms.
                    string hexColor = ColorTranslator.ToHtml(dlg.Color);
                    IniHelper.WriteValue(null, form.Name, INI_KEY_BACK_COLOR, hexColor);
                }
            }
        }
        /// <summary>
        /// iniファイルに指定された色を設定する
        /// </summary>
        public static void SetBackColorFromIni(Form form)
        {
            // The form's current color is the default, so with no stored entry the round trip
            // leaves BackColor as designed.
            string hexColor = IniHelper.ReadValue(null, form.Name, INI_KEY_BACK_COLOR, ColorTranslator.ToHtml(form.BackColor));
            form.BackColor = ColorTranslator.FromHtml(hexColor);
        }
        /// <summary>
        /// iniファイルから任意色の設定
        /// </summary>
        public static void SelectIniColor(Form form, string key, Color defaultColor)
        {
            // iniファイルから色を取得
            string hexColor = IniHelper.ReadValue(null, form.Name, key, ColorTranslator.ToHtml(defaultColor));
            // The stored value only seeds the dialog; unlike SelectBackColor, the chosen color is
            // saved but applied to nothing, so callers read it back with GetIniColor.
            Color initialColor = ColorTranslator.FromHtml(hexColor);

            using (ColorDialog dlg = new ColorDialog())
            {
                dlg.Color = initialColor;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    hexColor = ColorTranslator.ToHtml(dlg.Color);
                    IniHelper.WriteValue(null, form.Name, key, hexColor);
                }
            }
        }
        /// <summary>
        /// iniファイルから任意色の取得
        /// </summary>
        public static Color GetIniColor(Form form, string key, Color defaultColor)
        {
            string hexColor = IniHelper.ReadValue(null, form.Name, key, ColorTranslator.ToHtml(defaultColor));
            return ColorTranslator.FromHtml(hexColor);
        }
        /// <summary>
        /// チェックボックスメニューの設定値読み込み処理
        /// </summary>
        public static void MenuCheckBoxItemLoad(Form frm, ToolStripMenuItem menuItem)
        {
            // A missing entry reads as false, so an item with no stored state starts unchecked
            // regardless of its designer setting.
            menuItem.Checked = IniHelper.ReadBoolValue(null, frm.Name, menuItem.Name, false);
        }

        /// <summary>
        /// フォーム上のチェックボックスメニューのiniファイルからのロードを実行する
        /// </summary>
        public static void LoadAllMenuStates(Form form, ContextMenuStrip contextMenu)
        {
            foreach (ToolStripItem item in contextMenu.Items)
            {
                ProcessMenuItemLoad(form, item);
            }
        }

        /// <summary>
        /// Visits an item and then recurses depth first through its drop-down children; only
        /// ToolStripMenuItems with CheckOnClick get their state loaded, but submenus of other items
        /// are still searched.
        /// </summary>
        private static void ProcessMenuItemLoad(Form form, ToolStripItem item)
        {
            // ToolStripMenuItem の場合
            if (item is ToolStripMenuItem menuItem && menuItem.CheckOnClick)
            {
                MenuCheckBoxItemLoad(form, menuItem);
            }

            // サブメニューがある場合、再帰的に処理（ToolStripDropDownItem 経由で安全に）
            if (item is ToolStripDropDownItem dropDownItem && dropDownItem.HasDropDownItems)
            {
                foreach (ToolStripItem subItem in dropDownItem.DropDownItems)
                {
                    ProcessMenuItemLoad(form, subItem);
                }
            }
        }

        /// <summary>
        /// チェックボックスメニューの設定値書き込み処理
        /// </summary>
        public static void MenuCheckBoxItemClick(Form frm, ToolStripMenuItem menuItem)
        {
            // Flips Checked itself before saving, then stores "True" or "False" under the item's
            // Name, the same key MenuCheckBoxItemLoad reads.
            menuItem.Checked = !(menuItem.Checked);
            IniHelper.WriteValue(null, frm.Name, menuItem.Name, menuItem.Checked.ToString());
        }
        /// <summary>
        /// メニューのフォント変更：フォームに対して読み込む
        /// </summary>
        /// <param name="form">設定を保存するフォーム</param>
        /// <param name="menu">メニュー</param>
        public static void SetFont(Form form, ContextMenuStrip menu)
        {
            // The key is the menu's Name plus ".Font", e.g. a menu named cmsMain uses
            // "cmsMain.Font"; the current font is passed as the default.
            menu.Font = FontUxer.GetFont(form.Name, menu.Name + ".Font", menu.Font);
        }
        /// <summary>
        /// フォームのコントロールのフォント変更：フォームに対して読み込む
        /// </summary>
        /// <param name="form">設定を保存するフォーム</param>
        /// <param name="control">フォームのコントロール</param>
        public static void SetControlFont(Form form, Control control)
        {
            control.Font = FontUxer.GetFont(form.Name, control.Name + ".Font", control.Font);
        }
        /// <summary>
        /// メニューのフォント変更
        /// </summary>
        /// <param name="form">設定を保存するフォーム</param>
        /// <param name="menu">メニュー</param>
        public static void SelectMenuFont(Form form, ContextMenuStrip menu)
        {
            // The font is assigned only when SelectFont returns true; otherwise the menu keeps its
            // font.
            if (FontUxer.SelectFont(form, form.Name, menu.Name + ".Font", menu.Font, out Font font))
                menu.Font = font;
        }

        /// <summary>
        /// フォームのコントロールのフォント変更
        /// </summary>
        /// <param name="form">設定を保存するフォーム</param>
        /// <param name="control">フォームのコントロール</param>
        public static void SelectControlFont(Form form, Control control)
        {
            if (FontUxer.SelectFont(form, form.Name, control.Name + ".Font", control.Font, out Font font))
                control.Font = font;
        }

        /// <summary>
        /// Formタイトルの変更処理
        /// </summary>
        /// <param name="form">設定を保存するフォーム</param>
        public static void SetFormTitle(Form form)
        {
            string existingTitle = IniHelper.ReadValue(null, form.Name, INI_KEY_TITLE, form.Text);

            using (var inputForm = new TextInputForm(existingTitle))
            {
                // Any result other than Cancel falls through and saves the edited text.
                if (inputForm.ShowDialog() == DialogResult.Cancel)
                    return;
                IniHelper.WriteValue(null, form.Name, INI_KEY_TITLE, inputForm.EditedText);
                // Text is re-read from the ini rather than taken from EditedText, so the form
                // shows what was actually stored.
                form.Text = IniHelper.ReadValue(null, form.Name, INI_KEY_TITLE, form.Text);
            }
        }

        /// <summary>
        /// バージョン表示用
        /// </summary>
        /// <param name="menuItem"></param>
        public static void DispVersion(ToolStripMenuItem menuItem, bool isDispCraftedBy = true)
        {
            // Turns the item into a small, unclickable label: 8-point text in its own font family
            // showing "Ver." and the product version, plus a fixed credit suffix unless
            // isDispCraftedBy is false.
            menuItem.Font = new Font(menuItem.Font.FontFamily, 8);
            menuItem.Enabled = false;
            menuItem.Text = "Ver." + Application.ProductVersion + (isDispCraftedBy ? " | Crafted by Demo Studio" : "");
        }

        /// <summary>
        /// 指定したショートカットキーが押されていて、かつメニューが有効である場合に、
        /// 対応する ToolStripMenuItem の PerformClick を実行する。
        /// サブメニューがある場合は再帰的に検索する。
        /// </summary>
        /// <param name="items">検索対象のメニュー項目</param>
        /// <param name="keyData">処理対象のキー情報</param>
        /// <returns>処理が行われた場合は true、該当する処理がなければ false</returns>
        public static bool ExecuteShortcutWithEnabledCheck(ToolStripItemCollection items, Keys keyData)
        {
            // Searches depth first in collection order and stops at the first enabled match, so of
            // two items sharing a shortcut the earlier one wins; non-ToolStripMenuItem entries are
            // skipped.
            foreach (ToolStripItem item in items)
            {
                if (item is ToolStripMenuItem menuItem)
                {
                    // 自身のショートカットと Enabled 状態をチェック
                    if (menuItem.ShortcutKeys == keyData && menuItem.Enabled)
                    {
                        menuItem.PerformClick();
                        return true;
                    }

                    // サブメニューがある場合、さらにその中を探索
                    if (menuItem.HasDropDownItems)
                    {
                        if (ExecuteShortcutWithEnabledCheck(menuItem.DropDownItems, keyData))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// コンボボックスの内容をiniファイルに保存する
        /// </summary>
        public static void SaveComboMenuToIni(Form form, ToolStripComboBox combo)
        {
            // Only the combo's current Text is stored; its drop-down item list is not saved.
            IniHelper.WriteValue(null, form.Name, combo.Name + ".Values", combo.Text);
        }

        /// <summary>
        /// iniファイルの設定値をコンボボックスに読み込む
        /// </summary>
        public static void LoadComboMenuFromIni(Form form, ToolStripComboBox combo, string defaultValue)
        {
            combo.Text = IniHelper.ReadValue(null, form.Name, combo.Name + ".Values", defaultValue);
        }
        /// <summary>
        /// iniファイルからコンボボックスの設定値を取得する
        /// </summary>
        public static string ComboMenuFromIni(Form form, ToolStripComboBox combo, string defaultValue)
        {
            return IniHelper.ReadValue(null, form.Name, combo.Name + ".Values", defaultValue);
        }

        /// <summary>
        /// がちゃ！
        /// </summary>
        public static async Task FormGacha(Form form)
        {
            // Snapshots only the form's direct child controls; controls nested inside panels or
            // group boxes are neither shaken nor restored.
            var originalState = form.Controls.Cast<Control>()
                .Select(c => new { Ctrl = c, Loc = c.Location, Txt = c.Text, Font = c.Font, Back = c.BackColor })
                .ToList();

            Point formLoc = form.Location;
            Random rng = new Random();

            // 100 frames with a 30 ms delay each last at least about three seconds; awaiting
            // Task.Delay lets the form repaint between frames.
            for (int i = 0; i < 100; i++)
            {
                // ウィンドウと全コントロールの微振動
                form.Location = new Point(formLoc.X + rng.Next(-20, 21), formLoc.Y + rng.Next(-20, 21));

                foreach (var item in originalState)
                {
                    item.Ctrl.Location = new Point(item.Loc.X + rng.Next(-15, 16), item.Loc.Y + rng.Next(-15, 16));
                    if (item.Ctrl is System.Windows.Forms.Label) item.Ctrl.Text = "がちゃ！";
                    item.Ctrl.BackColor = Color.FromArgb(rng.Next(256), rng.Next(256), rng.Next(256));
                }

                // The mouse cursor is pinned to the form's center on every frame.
                Cursor.Position = form.PointToScreen(new Point(form.Width / 2, form.Height / 2));
                await Task.Delay(30);
            }

            // 状態の復元
            form.Location = formLoc;
            // Restoring from the snapshot undoes the loop's changes, including the replaced label
            // text and random colors.
            foreach (var item in originalState)
            {
                item.Ctrl.Location = item.Loc;
                item.Ctrl.Text = item.Txt;
                item.Ctrl.Font = item.Font;
                item.Ctrl.BackColor = item.Back;
            }
        }
    }


}
