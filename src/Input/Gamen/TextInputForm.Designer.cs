using System.Drawing;
using System.Windows.Forms;

namespace TelviVia.Input.Gamen
{
    partial class TextInputForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.InputTextBox = new TextBox();
            this.OkButton = new Button();
            this.CancelButton2 = new Button();
            this.SuspendLayout();
            // 
            // InputTextBox
            // 
            this.InputTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.InputTextBox.Location = new Point(12, 12);
            this.InputTextBox.Name = "InputTextBox";
            this.InputTextBox.Size = new Size(360, 23);
            this.InputTextBox.TabIndex = 0;
            // 
            // OkButton
            // 
            this.OkButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.OkButton.DialogResult = DialogResult.OK;
            this.OkButton.Location = new Point(196, 48);
            this.OkButton.Name = "OkButton";
            this.OkButton.Size = new Size(85, 30);
            this.OkButton.TabIndex = 1;
            this.OkButton.Text = "OK";
            this.OkButton.UseVisualStyleBackColor = true;
            // 
            // CancelButton2
            // 
            this.CancelButton2.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.CancelButton2.DialogResult = DialogResult.Cancel;
            this.CancelButton2.Location = new Point(287, 48);
            this.CancelButton2.Name = "CancelButton2";
            this.CancelButton2.Size = new Size(85, 30);
            this.CancelButton2.TabIndex = 2;
            this.CancelButton2.Text = "キャンセル";
            this.CancelButton2.UseVisualStyleBackColor = true;
            // 
            // TextInputForm
            // 
            this.AcceptButton = this.OkButton;
            this.CancelButton = this.CancelButton2;
            this.ClientSize = new Size(384, 90);
            this.Controls.Add(this.InputTextBox);
            this.Controls.Add(this.OkButton);
            this.Controls.Add(this.CancelButton2);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TextInputForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "入力";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private TextBox InputTextBox;
        private Button OkButton;
        private Button CancelButton2;
    }
}
