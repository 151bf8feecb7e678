// Stand-in for the maker's "Extensions" library: the InvokeIfRequired helper for WinForms controls.
using System;
using System.Windows.Forms;

namespace Extensions
{
    public static class ControlExtensions
    {
        /// <summary>Runs <paramref name="a"/> on the control's UI thread: Invoke when called from another thread, else directly.</summary>
        public static void InvokeIfRequired<T>(this T c, Action<T> a) where T : Control
        {
            if (c.InvokeRequired)
                c.Invoke(new Action(() => a(c)));
            else
                a(c);
        }
    }
}
