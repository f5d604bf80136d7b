/*
 * Handles a font setting stored in the Ini file as the text "name,size,bold". SelectFont loads the
 * stored value into a FontDialog, falling back to the given default. When the user confirms, it
 * writes the chosen font back under the same section and key and returns a new Font. GetFont
 * parses the same text into a Font without showing a dialog, so a value written by SelectFont is
 * read back by GetFont.
 */
using TelviVia.Ini;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TelviVia.Forms.ContextMenuFunction
{
    /// <summary>
    /// ダイアログ「フォント選択」
    /// </summary>
    public static class FontUxer
    {
        /// <summary>
        /// メニューのフォントダイアログ「フォント」
        /// </summary>
        /// <param name="form">呼び出し元フォーム</param>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="defaultFont"></param>
        /// <param name="resultFont"></param>
        /// <returns></returns>
        public static bool SelectFont(Form form, string section, string key, Font defaultFont, out Font resultFont)
        {
            // resultFont is set before anything else so the out parameter has a value on the
            // cancel path. The caller gets a separate copy of the default rather than the default
            // instance itself.
            resultFont = new Font(defaultFont, defaultFont.Style); // 新インスタンスで返す

            using (var dlg = new FontDialog())
            {
                // Iniから現在の保存値を取得
                var defaultFontString = (defaultFont.Name + "," + defaultFont.Size.ToString() + "," + defaultFont.Bold.ToString());
                // The default font, turned into the same three-part text, is passed as the read's
                // fallback value. This keeps the parsing below on one format whether or not a
                // value is stored.
                var fontString = IniHelper.ReadValue(null, section, key, defaultFontString);

                // フォントを解析してセットする（そうしないとfontColumnCaption又はfontValueで定義された初期値が表示されてしまう）
                var fontArray = fontString.Split(',');
                // Any stored text that does not split into exactly three parts is discarded as a
                // whole. For example, "Meiryo,9" gives two parts, so the name, size and bold of
                // the default are used.
                if (fontArray.Length != 3) fontArray = defaultFontString.Split(',');

                // A size or bold flag that fails to parse falls back to that one field of the
                // default, while the stored name is still kept.
                if (!float.TryParse(fontArray[1], out var size)) size = defaultFont.Size;
                if (!bool.TryParse(fontArray[2], out var bold)) bold = defaultFont.Bold;

                // Only Bold or Regular can be restored, because the stored text records nothing
                // but the bold flag; italic and other styles are lost.
                dlg.Font = new Font(fontArray[0], size, bold ? FontStyle.Bold : FontStyle.Regular);

                dlg.AllowVerticalFonts = false; // 🆗：縦書きフォント指定不可(新フォント適用できないから、つこうないよねぇ)
                dlg.ShowEffects = false;        // 🆗：取り消し線、下線、色設定不可

                var result = dlg.ShowDialog(form);
                // Only Cancel returns false, and resultFont then stays the copy of the default
                // made at the start.
                if (result == DialogResult.Cancel) return false;

                // 保存とサイズ変更
                // フォント文字列区切り文字区切り(Ini保存用フォーマット)
                var f = (dlg.Font.Name + "," + dlg.Font.Size.ToString() + "," + dlg.Font.Bold.ToString());
                IniHelper.WriteValue(null, section, key, f);

                // The default copy is disposed before it is replaced, so only one Font leaves this
                // method for the caller to own.
                resultFont.Dispose(); // 既定値のコピーは不要
                resultFont = new Font(dlg.Font, dlg.Font.Style); // 新インスタンスで返す
                return true;
            }
        }

        /// <summary>
        /// フォントクラス取得
        /// </summary>
        public static Font GetFont(string section, string key, Font defaultFont)
        {
            // Iniから現在の保存値を取得
            var defaultFontString = (defaultFont.Name + "," + defaultFont.Size.ToString() + "," + defaultFont.Bold.ToString());
            // Same fallback text and three-part check as SelectFont. A stored "Meiryo,10.5,True"
            // gives a bold 10.5 pt font, and malformed text gives the default's values.
            var fontString = IniHelper.ReadValue(null, section, key, defaultFontString);

            // フォントを解析してセットする（そうしないとfontColumnCaption又はfontValueで定義された初期値が表示されてしまう）
            var fontArray = fontString.Split(',');
            if (fontArray.Length != 3) fontArray = defaultFontString.Split(',');

            if (!float.TryParse(fontArray[1], out var size)) size = defaultFont.Size;
            if (!bool.TryParse(fontArray[2], out var bold)) bold = defaultFont.Bold;

            // A new Font is returned on every call, and the caller must dispose it.
            return new Font(fontArray[0], size, bold ? FontStyle.Bold : FontStyle.Regular);
        }
    }
}
