// Stand-in for the maker's ManagerTextStyle library: coloured text in a RichTextBox.
using System.Drawing;
using System.Windows.Forms;
using Extensions;

namespace ManagerTextStyle
{
    public class TextStyleManager
    {
        /// <summary>A colour and a weight for text appended to a RichTextBox.</summary>
        public class TextStyle
        {
            public Color Color { get; }
            public bool Bold { get; }
            public TextStyle(Color color, bool bold) { Color = color; Bold = bold; }
        }

        public RichTextBox Box { get; }
        private static readonly TextStyle s_Default = new TextStyle(Color.Black, false);
        private static readonly TextStyle s_Error = new TextStyle(Color.Red, true);
        public TextStyle Default => s_Default;
        public TextStyle Error => s_Error;

        public TextStyleManager(RichTextBox rtb) { Box = rtb; }

        /// <summary>Appends <paramref name="text"/> at the end of the box in the given style (on the box's thread).</summary>
        public void rtbAdd(RichTextBox rtb, string text, TextStyle style, bool newLine)
        {
            if (rtb == null || rtb.IsDisposed)
                return;
            style ??= Default;
            rtb.InvokeIfRequired(b =>
            {
                b.SelectionStart = b.TextLength;
                b.SelectionLength = 0;
                b.SelectionColor = style.Color;
                b.SelectionFont = style.Bold ? new Font(b.Font, FontStyle.Bold) : b.Font;
                b.SelectedText = newLine ? text + "\n" : text;
                b.SelectionColor = b.ForeColor;
                b.SelectionFont = b.Font;
                b.ScrollToCaret();
            });
        }
    }
}
