// Stand-in for the maker's xWidgets library: GenericComboBoxEx (a drop-down list of value/text options plus one
// "addition" item such as "<Select>") and numericTextBox (a digits-only TextBox with an int? Value).
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using xEngine.Framework;

namespace xWidgets
{
    public class GenericComboBoxEx : ComboBox
    {
        private sealed class Option
        {
            public int? Value;
            public string Text;
            public bool IsAddition;
            public override string ToString() => Text;
        }

        private List<KeyValuePair<int?, string>> m_Options = new List<KeyValuePair<int?, string>>();

        public GenericComboBoxEx()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
        }

        /// <summary>Fills the list with the options (value, text).</summary>
        public void SetComboEx(List<KeyValuePair<int?, string>> options, AutoCompleteMode mode)
        {
            m_Options = options ?? new List<KeyValuePair<int?, string>>();
            AutoCompleteSource = AutoCompleteSource.ListItems;
            AutoCompleteMode = mode;
            Fill(null);
        }

        /// <summary>Puts the addition item first ("?", "&lt;Select&gt;" or "") and selects the option with
        /// <paramref name="value"/>, or the addition item when the value is null or not in the list.</summary>
        public void Set(int? value, eBsAdditions addition)
        {
            Fill(new Option { Text = AdditionText(addition), IsAddition = true });
            int index = value == null ? -1 : Items.Cast<Option>().ToList().FindIndex(o => !o.IsAddition && o.Value == value);
            SelectedIndex = index < 0 ? 0 : index;
        }

        /// <summary>The selected option's value; (int)<paramref name="addition"/> when the addition item, an option
        /// without value, or nothing is selected.</summary>
        public object GetSelected(eBsAdditions addition)
        {
            var o = SelectedItem as Option;
            return o == null || o.IsAddition || o.Value == null ? (int)addition : o.Value.Value;
        }

        private static string AdditionText(eBsAdditions addition) => addition switch
        {
            eBsAdditions.QuestionMarked => "?",
            eBsAdditions.eSelect => "<Select>",
            _ => "",
        };

        private void Fill(Option addition)
        {
            BeginUpdate();
            Items.Clear();
            if (addition != null)
                Items.Add(addition);
            foreach (var kv in m_Options)
                if (!(addition != null && kv.Key == null && kv.Value == addition.Text))   // no second "<Select>"
                    Items.Add(new Option { Value = kv.Key, Text = kv.Value ?? "" });
            EndUpdate();
        }
    }

    public class numericTextBox : TextBox
    {
        /// <summary>The number typed, or null when the box is empty.</summary>
        public int? Value
        {
            get => int.TryParse(Text, out int v) ? v : (int?)null;
            set => Text = value?.ToString() ?? "";
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar))
                e.Handled = true;
            base.OnKeyPress(e);
        }

        protected override void OnTextChanged(System.EventArgs e)
        {
            string digits = new string(Text.Where(char.IsDigit).ToArray());
            if (digits != Text)
                Text = digits;   // pasted text: keep the digits only (raises TextChanged again)
            else
                base.OnTextChanged(e);
        }
    }
}
