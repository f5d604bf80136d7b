using System;
using System.Drawing;
using System.Windows.Forms;

namespace TelviVia.Alert.Gamen
{
    public partial class AlertForm : Form
    {
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            PopupMenu = new ContextMenuStrip(components);
            BorderMenu = new ToolStripMenuItem();
            TitleMenu = new ToolStripMenuItem();
            ShozokuMenu = new ToolStripMenuItem();
            KyoretsuModeMenu = new ToolStripMenuItem();
            PopupMenu.SuspendLayout();
            SuspendLayout();
            // 
            // PopupMenu
            // 
            PopupMenu.Font = new Font("メイリオ", 11F, FontStyle.Bold, GraphicsUnit.Point, 128);
            PopupMenu.ImageScalingSize = new Size(24, 24);
            PopupMenu.Items.AddRange(new ToolStripItem[] { BorderMenu, TitleMenu, ShozokuMenu, KyoretsuModeMenu });
            PopupMenu.Name = "PopupMenu";
            PopupMenu.Size = new Size(241, 197);
            PopupMenu.Opening += new System.ComponentModel.CancelEventHandler(this.PopupMenu_Opening);
            // 
            // BorderMenu
            // 
            BorderMenu.Name = "BorderMenu";
            BorderMenu.Size = new Size(240, 40);
            BorderMenu.Text = "ボーダー...";
            BorderMenu.Click += new EventHandler(this.BorderMenu_Click);
            // 
            // TitleMenu
            // 
            TitleMenu.Name = "TitleMenu";
            TitleMenu.Size = new Size(240, 40);
            TitleMenu.Text = "タイトル...";
            TitleMenu.Click += new EventHandler(this.TitleMenu_Click);
            // 
            // ShozokuMenu
            // 
            ShozokuMenu.Name = "ShozokuMenu";
            ShozokuMenu.Size = new Size(240, 40);
            ShozokuMenu.Text = "所属...";
            ShozokuMenu.Click += new EventHandler(this.ShozokuMenu_Click);
            // 
            // KyoretsuModeMenu
            // 
            KyoretsuModeMenu.Name = "KyoretsuModeMenu";
            KyoretsuModeMenu.Size = new Size(240, 40);
            KyoretsuModeMenu.Text = "強烈モード？";
            KyoretsuModeMenu.Click += new EventHandler(this.KyoretsuModeMenu_Click);
            // 
            // AlertForm
            // 
            ClientSize = new Size(278, 244);
            ContextMenuStrip = PopupMenu;
            Name = "AlertForm";
            FormClosing += new FormClosingEventHandler(this.AlertForm_FormClosing);
            Load += new EventHandler(this.AlertForm_Load);
            KeyDown += new KeyEventHandler(this.AlertForm_KeyDown);
            PopupMenu.ResumeLayout(false);
            ResumeLayout(false);

        }
    }
}
