/*
 * A modal dialog that edits one string; Enter and Esc map to its OK and Cancel buttons.
 */
using System.Windows.Forms;

namespace TelviVia.Input.Gamen
{
    /// <summary>
    /// 文字列入力ダイアログ（OKで編集後の文字列をEditedTextに返す）
    /// </summary>
    public partial class TextInputForm : Form
    {
        /// <summary>
        /// 編集後の文字列
        /// </summary>
        public string EditedText => InputTextBox.Text;

        public TextInputForm(string text)
        {
            InitializeComponent();
            // A null string shows as empty. EditedText reads the box live, so callers check
            // DialogResult before using it.
            InputTextBox.Text = text ?? string.Empty;
        }
    }
}
