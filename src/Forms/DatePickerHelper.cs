/*
 * Builds a small modal date dialog in code and returns the picked value, or null when the dialog
 * is closed without OK.
 */
using System;
using System.Windows.Forms;

namespace TelviVia.Forms
{
    public static class DatePickerHelper
    {
        public static DateTime? ShowDateDialog(DateTime? defaultDate = null, string title = "日付を選択してください")
        {
            using (Form dialog = new Form())
            {
                var picker = new DateTimePicker();
                var okButton = new Button();

                dialog.Text = title;
                dialog.Size = new System.Drawing.Size(240, 120);
                dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
                dialog.StartPosition = FormStartPosition.CenterParent;
                dialog.MaximizeBox = false;
                dialog.MinimizeBox = false;

                // DateTimePickerの設定（年月日）
                picker.Location = new System.Drawing.Point(10, 10);
                picker.Size = new System.Drawing.Size(200, 20);
                picker.Format = DateTimePickerFormat.Short;
                // With no default the picker starts at today at midnight; a supplied default keeps
                // its time part, which the Short format hides but the returned Value carries.
                picker.Value = defaultDate ?? DateTime.Today;

                okButton.Text = "OK";
                okButton.DialogResult = DialogResult.OK;
                okButton.Location = new System.Drawing.Point(135, 45);

                // There is no cancel button, so Enter or OK confirms; closing the window with its
                // close box returns Cancel and so null.
                dialog.AcceptButton = okButton;

                dialog.Controls.Add(picker);
                dialog.Controls.Add(okButton);

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    return picker.Value;
                }
            }

            return null; // キャンセルされた場合は null を返す
        }
    }

}
