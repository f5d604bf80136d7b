using System;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// Tests change the working directory (Settings.ini is read from it), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelviVia.Tests
{
    /// <summary>
    /// A temporary working folder: the process's current directory while the test runs.
    /// </summary>
    public sealed class WorkFolder : IDisposable
    {
        public static readonly Encoding ShiftJis = Encoding.GetEncoding("shift_jis");
        public string Root { get; }
        private readonly string _previous = Environment.CurrentDirectory;

        public WorkFolder()
        {
            Root = Path.Combine(Path.GetTempPath(), "telvivia-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            Environment.CurrentDirectory = Root;
        }

        public string PathOf(string relative) => Path.Combine(Root, relative);

        /// <summary>Writes a file (folders made as needed) and returns its full path.</summary>
        public string Write(string relative, string text, Encoding encoding = null)
        {
            var path = PathOf(relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text, encoding ?? new UTF8Encoding(false));
            return path;
        }

        public void WriteIni(string text) => Write("Settings.ini", text, ShiftJis);

        public string Read(string relative) => File.ReadAllText(PathOf(relative), ShiftJis);

        public string[] Files(string relative) =>
            Directory.GetFiles(PathOf(relative)).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();

        public void Dispose()
        {
            Environment.CurrentDirectory = _previous;
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// Runs screens on an STA thread of their own and answers the modal dialogs they open.
    /// </summary>
    public static class Ui
    {
        private static readonly System.Collections.Concurrent.BlockingCollection<Action> Queue = new System.Collections.Concurrent.BlockingCollection<Action>();

        /// <summary>One UI thread for every test, as a program has one.</summary>
        private static readonly Lazy<Thread> UiThread = new Lazy<Thread>(() =>
        {
            var thread = new Thread(() => { foreach (var work in Queue.GetConsumingEnumerable()) work(); }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return thread;
        });

        public static void Run(Action action)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                _ = UiThread.Value;
                Queue.Add(() =>
                {
                    try { action(); } catch (Exception e) { error = e; }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// When the next modal form other than those open now is shown, answer is called with it.
        /// </summary>
        public static void WhenDialogShows(Action<Form> answer)
        {
            var before = Application.OpenForms.Cast<Form>().ToList();
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible && !before.Contains(f));
                if (dialog == null) return;
                timer.Stop();
                timer.Dispose();
                answer(dialog);
            };
            timer.Start();
        }

        /// <summary>Finds a control of the form by name, anywhere in it.</summary>
        public static T Find<T>(Control parent, string name) where T : Control =>
            (T)parent.Controls.Find(name, true).Single();

        public static System.Collections.Generic.IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (var child in All(c)) yield return child;
            }
        }
    }
}
