/*
 * Shows a red alert window for one error line and its timestamp, maximized, topmost and optionally
 * borderless when the caller passes kyouretsu or the INI KyoretsuMode flag is "1". Title,
 * department suffix and border choice come from the INI section named after the form, and the
 * right-click menu edits them through TextInputForm and writes them back. A pulse timer keeps
 * shifting the red background, and an optional timer closes the form after a number of seconds.
 * Left click, Escape and auto-close all pass through the Yes/No confirmation in FormClosing, and
 * both timers are disposed with the form.
 */
using TelviVia.Commons;
using TelviVia.Input.Gamen;
using TelviVia.Ini;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TelviVia.Alert.Gamen
{
    public partial class AlertForm : Form
    {
        //////////////////////////
        // フィールド
        //////////////////////////
        // ポップアップメニュー
        private ContextMenuStrip PopupMenu;
        // ボーダー項目
        private ToolStripMenuItem BorderMenu;

        // タイトル項目
        private ToolStripMenuItem TitleMenu;

        // 所属項目
        private ToolStripMenuItem ShozokuMenu;

        // 強烈モード項目
        private ToolStripMenuItem KyoretsuModeMenu;

        // Auto-close timer
        private readonly System.Windows.Forms.Timer _autoClose = new System.Windows.Forms.Timer();

        // Controls
        private readonly Label _title = new Label();
        /// <summary>
        /// Holds the timestamp and error text; docked Fill, so it takes whatever height the title
        /// leaves.
        /// </summary>
        private readonly Label _detail = new Label();

        // Optional visual polish
        private readonly System.Windows.Forms.Timer _pulse = new System.Windows.Forms.Timer();
        /// <summary>
        /// Grows by one on each pulse tick and is fed through Sin, so only its change per tick
        /// shapes the animation.
        /// </summary>
        private int _pulseStep = 0;

        // INI file keys
        private const string INI_KEY_BORDER = "Border";
        /// <summary>
        /// These keys, like KyoretsuMode, are looked up in the INI section named by the form's
        /// Name, which the designer sets to AlertForm, so every alert instance shares one set of
        /// settings.
        /// </summary>
        private const string INI_KEY_TITLE = "Title";
        private const string INI_KEY_ATTRIBUTE = "Attribute";

        //////////////////////////
        // コンストラクタ
        //////////////////////////
        public AlertForm(string errorLine, DateTime dateTime, bool kyouretsu = true, int autoCloseSec = 0)
        {
            // フォーム本体
            InitializeComponent();
            // タイマーはフォームと一緒に破棄する
            Disposed += (_, __) => { _pulse.Dispose(); _autoClose.Dispose(); };

            // フォーム要素などを配置
            if(kyouretsu || IniHelper.ReadValue(null, Name, "KyoretsuMode") == "1")
            {
                // ボーダー要素が未登録なら「フォーム枠あり」の値を書き込む（空にした設定は残す）
                if (!System.IO.File.Exists(IniHelper.INI_PATH) || !IniReaderUxer.ReadSection(IniHelper.INI_PATH, Name).ContainsKey(INI_KEY_BORDER))
                    IniHelper.WriteValue(null, Name, INI_KEY_BORDER, "1");

                // ボーダー要素が登録されている場合
                if (string.IsNullOrEmpty(IniHelper.ReadValue(null, Name, INI_KEY_BORDER)))
                {
                    // ボーダー要素が空なら「フォーム枠の表示なし」
                    FormBorderStyle = FormBorderStyle.None;
                }
                else
                {
                    // 値があれば「フォーム枠あり」を指定する
                    FormBorderStyle = FormBorderStyle.Sizable;
                }

                // Topmost and maximized only in this branch; with kyouretsu false and KyoretsuMode
                // not "1", the form keeps the designer's size and border.
                TopMost = true;

                // 最大化
                WindowState = FormWindowState.Maximized;
            }
            
            // 見た目
            BackColor = Color.FromArgb(220, 0, 0); // 赤
            Cursor = Cursors.Hand; // クリックを示唆

            // 全画面クリックで閉じる
            MouseDown += All_MouseDown;

            // タイトル取得
            _title.Text = IniHelper.ReadValue(null, Name, INI_KEY_TITLE, "（タイトル未設定）");
            // 記録元所属追記
            var attr= IniHelper.ReadValue(null, Name, INI_KEY_ATTRIBUTE, "サンプル部署");
            // An empty department adds no " - " separator, so the title stands alone.
            if (!string.IsNullOrEmpty(attr))
            {
                _title.Text += " - " + attr;
            }

            // フォント設定
            _title.Font = new Font("Yu Gothic UI", 72, FontStyle.Bold);
            _title.ForeColor = Color.White;

            // 大きさ調整
            _title.AutoSize = true;
            // A height of 0 leaves the height unlimited, so AutoSize grows the label downward and
            // wraps the 72-point text at the primary screen's width.
            _title.MaximumSize = new Size(Screen.PrimaryScreen.Bounds.Width, 0);
            _title.TextAlign = ContentAlignment.MiddleCenter;

            // 配置
            _title.Dock = DockStyle.Top;

            // タイトル部クリックで閉じる
            _title.MouseDown += All_MouseDown;

            // エラーメッセージ要素
            _detail.Text = $"[{dateTime:yyyy/MM/dd HH:mm:ss.fff}]\r\n{errorLine}";

            // フォント調整
            _detail.Font = new Font("Consolas", 28, FontStyle.Regular);
            _detail.ForeColor = Color.White;

            // 大きさ調整
            _detail.AutoSize = false;
            // AutoSize is off so that Dock Fill sets the size and the text centers in the leftover
            // area.
            _detail.TextAlign = ContentAlignment.MiddleCenter;

            // 配置
            _detail.Dock = DockStyle.Fill;

            // 詳細部クリックで閉じる
            _detail.MouseDown += All_MouseDown;

            // コントロール群をフォームに乗っける
            Controls.Add(_detail);
            // Docking lays out the last-added control first, so adding the Fill label before the
            // title lets the title take its top strip and the detail fill the rest; swapping the
            // two Adds would put the detail under the title.
            Controls.Add(_title);

            // 点滅ほか
            // optional pulse
            _pulse.Interval = 60;
            _pulse.Tick += (_, __) =>
            {
                _pulseStep++;
                // Red runs from 120 to 180, because 120 + 60·sin(step/3) spans 60 to 180 and Max
                // lifts the low half to 120. For example, step 5 gives sin(1.67)≈0.995, truncated
                // to 59, so 179; step 10 gives sin(3.33)≈-0.19, then -11 and 109, which is raised
                // to 120.
                int alpha = Math.Min(255, Math.Max(120, 120 + (int)(60 * Math.Sin(_pulseStep / 3.0))));
                // The computed value is the red channel, and the alpha argument stays 255, so the
                // form stays opaque and only the shade of red changes.
                BackColor = Color.FromArgb(255, alpha, 0, 0);
                // The parity of the red value alternates the title colour: 179 gives GhostWhite
                // and 120 gives White.
                _title.ForeColor = (alpha % 2 == 0) ? Color.White : Color.GhostWhite;
                Invalidate();
            };
            _pulse.Start();

            // optional auto-close
            if (autoCloseSec != 0)
            {
                // Seconds become milliseconds, so 30 gives 30000; a value of 0 skips this block
                // and the form stays until it is closed by hand.
                _autoClose.Interval = autoCloseSec * 1000;
                // Closing here still raises FormClosing, so the confirmation box appears and
                // answering No keeps the alert open.
                _autoClose.Tick += (_, __) => Close();
                _autoClose.Start();
            }

            // Close on Esc even if controls have focus
            KeyPreview = true;

            MouseDown += All_MouseDown;

            // 表示時にウィンドウを点滅させる
            Shown += AlertForm_Shown;

            // These calls only request activation and focus; the window flash is left to the Shown
            // handler, once the form is on screen.
            Activate();   // ask politely
            BringToFront();
            Focus();
        }

        // フォーム表示完了時
        private void AlertForm_Shown(object sender, EventArgs e)
        {
            WindowFlasherUxer.Flash(this.Handle);
        }

        // フォーム読み込み完了時
        private void AlertForm_Load(object sender, EventArgs e)
        {
            // 3分割くらいで
            _title.Height = Height / 3;

        }

        private Rectangle GetAllScreensBounds()
        {
            int minLeft = int.MaxValue, minTop = int.MaxValue;
            int maxRight = int.MinValue, maxBottom = int.MinValue;
            foreach (var s in Screen.AllScreens)
            {
                var b = s.Bounds;
                minLeft = Math.Min(minLeft, b.Left);
                minTop = Math.Min(minTop, b.Top);
                maxRight = Math.Max(maxRight, b.Right);
                maxBottom = Math.Max(maxBottom, b.Bottom);
            }
            return new Rectangle(minLeft, minTop, maxRight - minLeft, maxBottom - minTop);
        }

        //////////////////////////
        // メソッド（イベント系）
        //////////////////////////
        // ボーダー編集
        private void BorderMenu_Click(object sender, EventArgs e)
        {
            // The dialog opens with the stored Border value; saving an empty string selects the
            // borderless style, but only when a later AlertForm is constructed in the strong
            // branch, because the border is set only in the constructor.
            using (TextInputForm fc = new TextInputForm(IniHelper.ReadValue(null, Name, INI_KEY_BORDER)))
            {
                // キャンセルされたら何もしない
                if (fc.ShowDialog(this) == DialogResult.Cancel)
                {
                    // Only Cancel skips the write; any other dialog result saves EditedText.
                    return;
                }

                // 最新のボーダーを保存する
                IniHelper.WriteValue(null, Name, INI_KEY_BORDER, fc.EditedText);
            }
        }

        // 全画面クリックで閉じる
        private void All_MouseDown(object sender, MouseEventArgs e)
        {
            // 左クリックならフォーム閉じる！
            if (e.Button != MouseButtons.Left)
            {
                // Non-left buttons return without closing, which leaves the right button free to
                // open the context menu.
                return;
            }
            // Close raises FormClosing, so a click only brings up the confirmation.
            Close();
        }

        // タイトル編集
        private void TitleMenu_Click(object sender, EventArgs e)
        {
            // The prefill reads Title without the placeholder default that the label uses.
            using (TextInputForm fc = new TextInputForm(IniHelper.ReadValue(null, Name, INI_KEY_TITLE)))
            {
                // キャンセルされたら何もしない
                if (fc.ShowDialog(this) == DialogResult.Cancel)
                {
                    return;
                }

                // 最新のタイトルを保存する
                IniHelper.WriteValue(null, Name, INI_KEY_TITLE, fc.EditedText);
            }

            // The label is rebuilt from the INI as the constructor builds it, so it shows what was
            // saved with the department after it.
            _title.Text = IniHelper.ReadValue(null, Name, INI_KEY_TITLE, "（タイトル未設定）");
            var attr = IniHelper.ReadValue(null, Name, INI_KEY_ATTRIBUTE, "サンプル部署");
            if (!string.IsNullOrEmpty(attr)) _title.Text += " - " + attr;
        }

        // フォームキーダウン
        private void AlertForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                Close();
            }
        }
        // フォームが閉じる前
        private void AlertForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Button2 makes No the default, so Enter leaves the alert open; every close path,
            // including Escape and the auto-close timer, stops here.
            var result = MessageBox.Show(

                // 親フォームはこのフォーム
                this,

                // メッセージ
                "アラート画面を閉じますか？",

                // ウィンドウタイトル
                "確認",

                // ボタンの種類
                MessageBoxButtons.YesNo,

                // アイコンの種類
                MessageBoxIcon.Question,

                // 既定のボタン
                MessageBoxDefaultButton.Button2
            );

            // 「はい」の場合はそのままにする
            if (result == DialogResult.No)
            {
                // Only an explicit No cancels; Yes lets the close proceed.
                e.Cancel = true;
            }
        }

        // 所属編集
        private void ShozokuMenu_Click(object sender, EventArgs e)
        {
            // Saving a department does not rebuild the title here, so the new value appears on the
            // next alert, whereas TitleMenu_Click refreshes the label.
            using (TextInputForm fc = new TextInputForm(IniHelper.ReadValue(null, Name, INI_KEY_ATTRIBUTE)))
            {
                // キャンセルされたら何もしない
                if (fc.ShowDialog(this) == DialogResult.Cancel)
                {
                    return;
                }

                // 最新の所属を保存する
                IniHelper.WriteValue(null, Name, INI_KEY_ATTRIBUTE, fc.EditedText);
            }
        }

        // 強烈モード
        private void KyoretsuModeMenu_Click(object sender, EventArgs e)
        {
            // Writes the opposite of the check state that PopupMenu_Opening just set from the INI,
            // so "1" becomes "0" and anything else becomes "1"; the flag only affects
            // constructions called with kyouretsu false.
            IniHelper.WriteValue(null, Name, "KyoretsuMode", KyoretsuModeMenu.Checked ? "0" : "1");
        }

        // ポップアップメニュー起動前
        private void PopupMenu_Opening(object sender, CancelEventArgs e)
        {
            // Checked only for exactly "1"; a missing key or any other text shows unchecked.
            KyoretsuModeMenu.Checked = IniHelper.ReadValue(null, Name, "KyoretsuMode") == "1";
        }
    }
}
