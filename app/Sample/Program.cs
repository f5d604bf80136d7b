/*
 * Starts the library sample: it sets visual styles, initialises the UI test mode from the
 * arguments, and shows the sample list form only if that initialisation succeeds.
 */
using System;
using System.Windows.Forms;
using TelviVia.AutoTest.Core;
using TelviVia.Forms.Controls;

namespace TelviVia.SampleApp
{
    /// <summary>
    /// ライブラリのサンプル：UIテストモードの初期化と、PoiMainFormの一覧画面。
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // Both calls must run before the first window is created, which is why they precede
            // the message box the test mode may show.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // --uitest のときはエイリアスファイルとテストスクリプトを読み込む
            if (!TestModeInitializerUxer.TryInitialize(args, out string resultMessage))
            {
                MessageBox.Show(resultMessage, "UIテストモード", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            Application.Run(new SampleForm());
        }
    }

    /// <summary>
    /// サンプル一覧画面
    /// </summary>
    public class SampleForm : PoiMainForm
    {
        public SampleForm() : base("サンプル一覧")
        {
            // The title goes to the PoiMainForm base. Columns are added before rows so each row's
            // values fill them in order: name, day 1, then day 2.
            AddColumn("ColName", "品名");
            AddColumn("ColDay1", "1日", PoiAlign.Right);
            AddColumn("ColDay2", "2日", PoiAlign.Right);
            MainDgv.Rows.Add("りんご", 3, 5);
            MainDgv.Rows.Add("みかん", 8, 2);
            MainDgv.Rows.Add("ぶどう", 1, 4);
        }
    }
}
