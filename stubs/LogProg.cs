// Stand-in for the maker's LoggingAndProgress library: progress text in a RichTextBox, a dated log file, a ProgressBar.
using System;
using System.IO;
using System.Windows.Forms;
using Extensions;
using ManagerTextStyle;

namespace LoggingAndProgress
{
    public class LogProg
    {
        private static readonly object s_FileLock = new object();
        private RichTextBox m_Rtb;
        private TextStyleManager m_Tsm = new TextStyleManager(null);

        public RichTextBox rtb_Progress
        {
            get => m_Rtb;
            set { m_Rtb = value; m_Tsm = new TextStyleManager(value); }
        }
        public ProgressBar Pb { get; set; }
        /// <summary>Folder of the log file.</summary>
        public string m_LogFilePath { get; set; }
        /// <summary>Full path of the log file made by createLogFile (null before).</summary>
        public string LogFile { get; private set; }

        /// <summary>Creates the folder m_LogFilePath and an empty log file &lt;name&gt;_&lt;yyyyMMdd_HHmmss&gt;.log in it.</summary>
        public void createLogFile(string name)
        {
            Directory.CreateDirectory(m_LogFilePath);
            LogFile = Path.Combine(m_LogFilePath, $"{name}_{DateTime.Now:yyyyMMdd_HHmmss}.log");
            lock (s_FileLock)
                File.AppendAllText(LogFile, string.Empty);
        }

        public void rtbAdd(string text, bool isError = false)
            => rtbAdd(text, isError ? m_Tsm.Error : m_Tsm.Default);

        public void rtbAdd(string text, TextStyleManager.TextStyle style)
        {
            m_Tsm.rtbAdd(m_Rtb, text, style, true);
            WriteLog(LogFile, text, style == m_Tsm.Error);
        }

        public void IncProgress()
        {
            Pb?.InvokeIfRequired(p => { if (p.Value < p.Maximum) p.Value++; });
        }

        public void ResetProgress(int max)
        {
            Pb?.InvokeIfRequired(p => { p.Minimum = 0; p.Value = 0; p.Maximum = Math.Max(0, max); });
        }

        internal static void WriteLog(string logFile, string text, bool isError)
        {
            if (string.IsNullOrEmpty(logFile))
                return;
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {(isError ? "ERROR " : "")}{text}{Environment.NewLine}";
            lock (s_FileLock)
                File.AppendAllText(logFile, line);
        }
    }

    public static class RichTextBoxLogExtensions
    {
        /// <summary>Appends a line to the box (red when an error) and to <paramref name="logFile"/> when one is given.</summary>
        public static void RtbAdd(this RichTextBox rtb, string text, string logFile, bool isError)
        {
            var tsm = new TextStyleManager(rtb);
            tsm.rtbAdd(rtb, text, isError ? tsm.Error : tsm.Default, true);
            LogProg.WriteLog(logFile, text, isError);
        }
    }
}
