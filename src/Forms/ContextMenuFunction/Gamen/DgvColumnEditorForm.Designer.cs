using System;
using System.Drawing;
using System.Windows.Forms;

namespace TelviVia.Forms.ContextMenuFunction.Gamen
{
    partial class DgvColumnEditorForm
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージド リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ColumnDgv = new DataGridView();
            this.CancelButton2 = new Button();
            this.OkButton = new Button();
            this.colPropertyName = new DataGridViewTextBoxColumn();
            this.colDefaultDisplayName = new DataGridViewTextBoxColumn();
            this.colDisplayName = new DataGridViewTextBoxColumn();
            this.UpButton = new Button();
            this.DownButton = new Button();
            this.PopupMenu = new ContextMenuStrip(this.components);
            this.EditDisplayNameMenu = new ToolStripMenuItem();
            this.VisibleMenu = new ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.ColumnDgv)).BeginInit();
            this.PopupMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // ColumnDgv
            // 
            this.ColumnDgv.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.ColumnDgv.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.ColumnDgv.Columns.AddRange(new DataGridViewColumn[] { this.colPropertyName, this.colDefaultDisplayName, this.colDisplayName });
            this.ColumnDgv.Location = new Point(15, 16);
            this.ColumnDgv.Margin = new Padding(6, 7, 6, 7);
            this.ColumnDgv.Name = "ColumnDgv";
            this.ColumnDgv.RowHeadersWidth = 62;
            this.ColumnDgv.RowTemplate.Height = 27;
            this.ColumnDgv.Size = new Size(505, 429);
            this.ColumnDgv.TabIndex = 0;
            this.ColumnDgv.KeyDown += new KeyEventHandler(this.ColumnDgv_KeyDown);
            // 
            // CancelButton2
            // 
            this.CancelButton2.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.CancelButton2.DialogResult = DialogResult.Cancel;
            this.CancelButton2.Location = new Point(346, 455);
            this.CancelButton2.Name = "CancelButton2";
            this.CancelButton2.Size = new Size(177, 58);
            this.CancelButton2.TabIndex = 1;
            this.CancelButton2.Text = "キャンセル";
            this.CancelButton2.UseVisualStyleBackColor = true;
            // 
            // OkButton
            // 
            this.OkButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.OkButton.DialogResult = DialogResult.OK;
            this.OkButton.Location = new Point(163, 455);
            this.OkButton.Name = "OkButton";
            this.OkButton.Size = new Size(177, 58);
            this.OkButton.TabIndex = 2;
            this.OkButton.Text = "OK";
            this.OkButton.UseVisualStyleBackColor = true;
            this.OkButton.Click += new EventHandler(this.OkButton_Click);
            // 
            // colPropertyName
            // 
            this.colPropertyName.HeaderText = "識別名";
            this.colPropertyName.MinimumWidth = 8;
            this.colPropertyName.Name = COL_NAME_PROPERTY_NAME;
            this.colPropertyName.Width = 150;
            // 
            // colDefaultDisplayName
            // 
            this.colDefaultDisplayName.HeaderText = "デフォ表示名";
            this.colDefaultDisplayName.MinimumWidth = 8;
            this.colDefaultDisplayName.Name = COL_NAME_DEFAULT_DISPLAY_NAME;
            this.colDefaultDisplayName.Width = 150;
            // 
            // colDisplayName
            // 
            this.colDisplayName.HeaderText = "表示名";
            this.colDisplayName.MinimumWidth = 8;
            this.colDisplayName.Name = COL_NAME_DISPLAY_NAME;
            this.colDisplayName.Width = 150;
            // 
            // UpButton
            // 
            this.UpButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.UpButton.Location = new Point(15, 455);
            this.UpButton.Name = "UpButton";
            this.UpButton.Size = new Size(59, 58);
            this.UpButton.TabIndex = 3;
            this.UpButton.Text = "👆";
            this.UpButton.UseVisualStyleBackColor = true;
            this.UpButton.Click += new EventHandler(this.UpButton_Click);
            // 
            // DownButton
            // 
            this.DownButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.DownButton.Location = new Point(80, 455);
            this.DownButton.Name = "DownButton";
            this.DownButton.Size = new Size(59, 58);
            this.DownButton.TabIndex = 4;
            this.DownButton.Text = "👇";
            this.DownButton.UseVisualStyleBackColor = true;
            this.DownButton.Click += new EventHandler(this.DownButton_Click);
            // 
            // PopupMenu
            // 
            this.PopupMenu.Font = new Font("メイリオ", 14F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(128)));
            this.PopupMenu.ImageScalingSize = new Size(24, 24);
            this.PopupMenu.Items.AddRange(new ToolStripItem[] { this.EditDisplayNameMenu, this.VisibleMenu });
            this.PopupMenu.Name = "PopupMenu";
            this.PopupMenu.Size = new Size(394, 133);
            // 
            // EditDisplayNameMenu
            // 
            this.EditDisplayNameMenu.Name = "EditDisplayNameMenu";
            this.EditDisplayNameMenu.Size = new Size(393, 48);
            this.EditDisplayNameMenu.Text = "表示名の編集...";
            this.EditDisplayNameMenu.Click += new EventHandler(this.EditDisplayNameMenu_Click);
            // 
            // VisibleMenu
            // 
            this.VisibleMenu.Name = "VisibleMenu";
            this.VisibleMenu.Size = new Size(393, 48);
            this.VisibleMenu.Text = "表示/非表示の切り替え";
            this.VisibleMenu.Click += new EventHandler(this.VisibleMenu_Click);
            // 
            // DgvColumnEditorForm
            // 
            this.AcceptButton = this.OkButton;
            this.AutoScaleDimensions = new SizeF(19F, 42F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.CancelButton = this.CancelButton2;
            this.ClientSize = new Size(535, 525);
            this.ContextMenuStrip = this.PopupMenu;
            this.Controls.Add(this.DownButton);
            this.Controls.Add(this.UpButton);
            this.Controls.Add(this.OkButton);
            this.Controls.Add(this.CancelButton2);
            this.Controls.Add(this.ColumnDgv);
            this.Font = new Font("メイリオ", 14F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(128)));
            this.Margin = new Padding(6, 7, 6, 7);
            this.Name = "DgvColumnEditorForm";
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "列一覧💖";
            this.FormClosing += new FormClosingEventHandler(this.DgvColumnEditorForm_FormClosing);
            this.Load += new EventHandler(this.DgvColumnEditorForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.ColumnDgv)).EndInit();
            this.PopupMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
        private DataGridView ColumnDgv;
        private Button CancelButton2;
        private Button OkButton;
        private DataGridViewTextBoxColumn colPropertyName;
        private DataGridViewTextBoxColumn colDefaultDisplayName;
        private DataGridViewTextBoxColumn colDisplayName;
        private Button UpButton;
        private Button DownButton;
        private ContextMenuStrip PopupMenu;
        private ToolStripMenuItem EditDisplayNameMenu;
        private ToolStripMenuItem VisibleMenu;
    }
}
