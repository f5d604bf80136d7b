/*
 * Shows a short notice in a borderless, top-most 300×60 window near the owner's bottom-right
 * corner. It fades in over ten steps of 0.1 opacity, stays for durationMs milliseconds, fades out
 * the same way, then closes. A call from another thread is reposted to the owner's UI thread. The
 * window is a NoActivateForm, so showing it does not take focus from the owner.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading.Tasks;

namespace TelviVia.Forms
{
    public static class ToastNotifier
    {
        #region Win32 constants
        internal const int WS_EX_NOACTIVATE = 0x08000000;
        private const int WS_EX_TOPMOST = 0x00000008;
        #endregion

        public static async Task ShowAsync(Form owner, string message, Color backColor, int durationMs = 3000)
        {
            // UIスレッド保証
            if (owner.InvokeRequired)
            {
                // The call is queued on the UI thread and this invocation returns at once. The
                // caller's task completes before the notice appears, and the reposted call's task
                // is not awaited.
                owner.BeginInvoke(new Action(() =>
                {
                    // ここではawaitしない
                    ShowAsync(owner, message, backColor, durationMs);
                }));
                return;
            }

            // Opacity starts at 0 so the window is invisible when shown and only appears through
            // the fade-in loop.
            var toast = new NoActivateForm
            {
                FormBorderStyle = FormBorderStyle.None,
                StartPosition = FormStartPosition.Manual,
                BackColor = backColor,
                ShowInTaskbar = false,
                TopMost = true,
                Size = new Size(300, 60),
                Opacity = 0
            };

            var lbl = new Label
            {
                Text = message,
                ForeColor = Color.White,
                Font = new Font("MS UI Gothic", 10, FontStyle.Bold),
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter
            };
            toast.Controls.Add(lbl);

            // 表示位置（初回だけ）
            toast.Location = new Point(
                owner.Location.X + owner.Width - toast.Width - 20,
                owner.Location.Y + owner.Height - toast.Height - 20);

            // Show, not ShowDialog, is used so nothing blocks. Each await hands control back to
            // the message loop, and the steps that follow resume on the UI thread.
            toast.Show(); // Show()のみ

            // フェードイン
            for (int i = 0; i < 10; i++)
            {
                // Ten steps of 0.1 bring opacity from 0 to full. Each step waits at least 10 ms,
                // so the fade takes at least 100 ms.
                toast.Opacity += 0.1;
                await Task.Delay(10);
            }

            // 表示継続
            await Task.Delay(durationMs);

            // フェードアウト
            for (int i = 0; i < 10; i++)
            {
                // The fade-out mirrors the fade-in, bringing opacity from full back to 0 before
                // the window is closed.
                toast.Opacity -= 0.1;
                await Task.Delay(10);
            }

            // Closing the toast releases it, and the label goes with it as a child control; the
            // label's font is released here, since neither disposes it.
            toast.Close();
            lbl.Font.Dispose();
        }
    }

    #region 非アクティブフォーム
    /// <summary>
    /// 非アクティブフォーム
    /// </summary>
    /// <remarks>
    /// メッセージウィンドウ表示時、フォーカス移動させないようにする
    /// </remarks>
    public class NoActivateForm : Form
    {
        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                // The flag is ORed in so the styles from the base CreateParams are kept and only
                // the no-activate style is added.
                cp.ExStyle |= ToastNotifier.WS_EX_NOACTIVATE;
                return cp;
            }
        }
    }
    #endregion
}
