/*
 * Helpers for colours in the WinForms UI: a colour dialog that can save the choice to the INI
 * file, conversion between Color and HTML colour text, and choosing black or white text for a
 * given background.
 */
using System.Windows.Forms;
using System.Drawing;
using TelviVia.Ini;

namespace TelviVia.Forms {
    public static class ColorHelper {
        /// <summary>
        /// 色選択をしそのColor値を返却する。
        /// iniKeyが指定あれば色配置をする
        /// </summary>
        /// <param name="form"></param>
        /// <param name="defaultColor"></param>
        /// <param name="iniKey"></param>
        /// <returns></returns>
        public static Color? SelectColor(Form form,Color defaultColor, string iniKey = "") {
            using (var cd = new ColorDialog()) { 
                cd.Color = defaultColor;
                // Returns null when the dialog closes any way other than OK, so callers can tell a
                // cancel from a chosen colour.
                if(cd.ShowDialog(form) != DialogResult.OK) {
                   return null;
                }
                if (!string.IsNullOrEmpty(iniKey)) {
                    //色配置
                    var colorString = ColorTranslator.ToHtml(cd.Color);
                    // The null path makes IniHelper.WriteValue use Settings.ini. The value goes
                    // under a section named after form.Name, as ColorTranslator.ToHtml text such
                    // as "#1E90FF", which HtmlColorStringToColor reads back.
                    IniHelper.WriteValue(null,form.Name,iniKey,colorString);
                }
                return cd.Color;
            }
        }

        /// <summary>
        /// Color値をHtmlColorString(#FF0000等)に変換する
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        public static string ColorToHtmlColorString(Color color) {
            return ColorTranslator.ToHtml(color);
        }


        /// <summary>
        /// HTMLカラー文字列から色に変換する。
        /// </summary>
        /// <param name="htmlColorString"></param>
        /// <returns></returns>
        public static Color HtmlColorStringToColor(string htmlColorString) {
            return ColorTranslator.FromHtml(htmlColorString);
        }


        //------------------------------------------------------------------------
        /// <summary>
        /// 背景色に対して見やすい文字色を返す（黒 or 白）
        /// </summary>
        /// <param name="backColor"></param>
        /// <returns></returns>
        public static Color GetContrastColor(Color backColor) {
            // 明度計算（0〜255）
            double luminance = 0.299 * backColor.R + 0.587 * backColor.G + 0.114 * backColor.B;
            // The weights sum to 1, so luminance stays between 0 and 255. Yellow (255,255,0) gives
            // about 225.9 and gets black text; pure blue (0,0,255) gives about 29.1 and gets
            // white.
            return luminance > 128 ? Color.Black : Color.White;
        }

    }
}
