/*
 * A DataGridView whose constructor presets the look and behaviour: double buffering, centred
 * column headers, no row headers, full-row selection, and no adding or deleting of rows by the
 * user. Users may reorder and resize columns and drag the header height, but cannot resize rows.
 */
using TelviVia.Ini;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace TelviVia.Forms.Controls
{
    /// <summary>
    /// 共通設定済みのデータグリッドビュー
    /// </summary>
    public class PoiDgv : DataGridView
    {
        private IContainer components;

        /// <summary>
        /// 共通メニュー自動追加フラグ
        /// </summary>
        [Category("Poi拡張")]
        [Description("共通メニューを自動で追加するかどうか")]
        public bool EnablePoiMenu { get; set; } = true;

        public PoiDgv()
        {
            // DoubleBuffered is a protected Control property, so it can only be set from inside a
            // subclass like this one. It reduces flicker when the grid repaints.
            DoubleBuffered = true;
            ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            RowHeadersVisible = false;
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            AllowUserToOrderColumns = true;
            AllowUserToResizeColumns = true;
            AllowUserToResizeRows = false;
            // EnableResizing lets the user drag the header row taller or shorter, so the header
            // height can differ from its initial value.
            ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.EnableResizing;
        }

        /// <summary>
        /// ContextMenuStripが変更されたときのイベント処理
        /// </summary>
        /// <param name="e"></param>
        protected override void OnContextMenuStripChanged(EventArgs e)
        {
            // The base call comes first so handlers of ContextMenuStripChanged are raised before
            // the check below runs.
            base.OnContextMenuStripChanged(e);

            // コンテキストメニューが設定されたか？
            if (EnablePoiMenu && this.ContextMenuStrip != null)
            {
                var parentMenu = this.ContextMenuStrip;
            }
        }

        private void InitializeComponent()
        {
            ((ISupportInitialize)this).BeginInit();
            this.SuspendLayout();
            RowTemplate.Height = 21;
            ((ISupportInitialize)this).EndInit();
            this.ResumeLayout(false);
        }
    }
}
