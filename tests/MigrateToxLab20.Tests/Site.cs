/*
 * Runs one instance of the migration form for a test. It first lays out a fresh site with the
 * site.sh script and can run SQL on its database. It then makes that site the current directory
 * and creates and shows the form on a shared background STA thread that runs a message loop. All
 * access to the form goes through OnUi, a blocking Invoke on a hidden control owned by that
 * thread, or through Click, a queued BeginInvoke, and its private fields are reached by reflection
 * by name. WaitFor and CloseMessageBox poll the form, and Scalar, Count and Exec query the
 * database through the "xLab" connection string.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MigrateToxLab20;
using MySqlConnector;
using Xunit;

namespace MigrateToxLab20.Tests
{
    // One run of the program on a freshly laid-out stand-in site (stubs/site.sh), driven on a UI thread of its own.
    public sealed class Site : IDisposable
    {
        /// <summary>
        /// Lazy, so the UI thread starts once, on first use, and every Site in the test process
        /// shares it; the control made on it is the target of every Invoke.
        /// </summary>
        private static readonly Lazy<Control> Ui = new Lazy<Control>(StartUiThread);
        public static readonly string Repo = FindRepo();
        /// <summary>
        /// Every Site uses this same path, so each new Site replaces the previous site's files;
        /// WizardTests disables parallel runs for this reason.
        /// </summary>
        public readonly string WorkDir = Path.Combine(Path.GetTempPath(), "xlab-test-site");
        public MigrateTo20 Form;

        /// <summary>
        /// The order matters: the site must exist and be the current directory before the form is
        /// built with an empty argument array. The constructor returns only once the progress log
        /// shows "Working Dir", so each test starts from a form that has started.
        /// </summary>
        public Site(string sqlBeforeStart = null)
        {
            LayOut(WorkDir, sqlBeforeStart);
            Environment.CurrentDirectory = WorkDir;
            Form = OnUi(() => { var f = new MigrateTo20(new string[0]); f.Show(); return f; });
            WaitFor(() => Log.Contains("Working Dir"), "the program's start");
        }

        // A fresh stand-in site in workDir (stubs/site.sh), then the given SQL on its database.
        public static void LayOut(string workDir, string sqlBeforeStart = null)
        {
            Sh("bash", $"\"{Repo}/stubs/site.sh\" \"{workDir}\"");
            // Runs after the layout and before the form starts, so a test can break or change the
            // database the program will find.
            if (sqlBeforeStart != null) Exec(sqlBeforeStart);
        }

        public void Dispose()
        {
            // The form belongs to the UI thread, so it is disposed there; a test may already have
            // closed it.
            OnUi(() => { if (!Form.IsDisposed) Form.Dispose(); return 0; });
        }

        /// <summary>
        /// CreateControl forces the window handle into existence before ready is set, so Invoke
        /// works as soon as the caller returns. Application.Run with no form keeps the message loop
        /// alive for the life of the process, and IsBackground keeps that loop from holding the
        /// process open.
        /// </summary>
        private static Control StartUiThread()
        {
            Control c = null;
            var ready = new ManualResetEventSlim();
            var t = new Thread(() =>
            {
                c = new Control();
                c.CreateControl();
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            ready.Wait();
            return c;
        }

        /// <summary>
        /// Invoke blocks until f has run on the UI thread and returns its result as an object,
        /// which is cast back to T; an exception thrown in f surfaces on the calling thread.
        /// </summary>
        public static T OnUi<T>(Func<T> f) => (T)Ui.Value.Invoke(f);

        /// <summary>
        /// Reads a non-public instance field of the form by its exact name; a wrong name gives a
        /// null FieldInfo and a NullReferenceException.
        /// </summary>
        public T Get<T>(string field) =>
            OnUi(() => (T)typeof(MigrateTo20).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form));

        // A user's click: queued, so that a message box it opens does not block the test.
        public void Click(string button) => Ui.Value.BeginInvoke(new Action(() => ((Button)typeof(MigrateTo20)
            .GetField(button, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form)).PerformClick()));

        public void Do(Action a) => OnUi(() => { a(); return 0; });

        /// <summary>
        /// Gives "" once the form is disposed, so conditions that read the log keep working after
        /// the window has closed.
        /// </summary>
        public string Log => OnUi(() => Form.IsDisposed ? "" : Get<RichTextBox>("rtb_Progress").Text);

        /// <summary>
        /// The condition runs on the test thread every 200 ms, so it must reach the form through
        /// OnUi. On timeout the message carries the current log.
        /// </summary>
        public void WaitFor(Func<bool> condition, string what, int seconds = 120)
        {
            var sw = Stopwatch.StartNew();
            while (!condition())
            {
                if (sw.Elapsed.TotalSeconds > seconds)
                    throw new TimeoutException($"Waited {seconds}s for {what}. Log:\n{Log}");
                Thread.Sleep(200);
            }
        }

        // Waits for a message box, answers it with OK, and returns its text.
        public string CloseMessageBox(int seconds = 60)
        {
            // The lambda returns null while no box named MessageBoxForm is open, which keeps
            // WaitFor polling; on a hit it reads the box's private msgbox_text and then closes the
            // box with OK.
            string text = null;
            WaitFor(() => (text = OnUi(() =>
            {
                var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                if (box == null) return null;
                var msg = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                box.DialogResult = DialogResult.OK;
                box.Close();
                return msg;
            })) != null, "a message box", seconds);
            return text;
        }

        /// <summary>
        /// Opens a new connection for each call; ExecuteScalar gives the first column of the first
        /// row.
        /// </summary>
        public static object Scalar(string sql)
        {
            using (var cn = new MySqlConnection(ConfigurationManager.ConnectionStrings["xLab"].ConnectionString))
            {
                cn.Open();
                return new MySqlCommand(sql, cn).ExecuteScalar();
            }
        }

        /// <summary>
        /// Convert.ToInt64 also accepts a numeric string, so text columns such as paramsys.value
        /// can be compared as numbers.
        /// </summary>
        public static long Count(string sql) => Convert.ToInt64(Scalar(sql));

        public static void Exec(string sql) => Scalar(sql);

        public string Service(string name)
        {
            // Returns "" when the file is absent, so a Contains assertion fails with a message
            // instead of an exception.
            string file = Path.Combine(WorkDir, "WindowsHost", "services", name + ".service");
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        public static void Sh(string exe, string args)
        {
            // Both output streams are captured so that a failing command's output appears in the
            // assertion message.
            var p = Process.Start(new ProcessStartInfo(exe, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
            p.WaitForExit();
            Assert.True(p.ExitCode == 0, $"{exe} {args} failed:\n{output}");
        }

        private static string FindRepo()
        {
            // Walks up from the test binaries to the first folder that holds stubs/site.sh.
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "stubs", "site.sh"))) dir = dir.Parent;
            return dir.FullName;
        }
    }
}
