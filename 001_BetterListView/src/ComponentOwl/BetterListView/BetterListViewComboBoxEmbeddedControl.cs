using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// Drop-down editor of a sub-item label; the caller fills <see cref="ComboBox.Items" />.
    /// Enter accepts the edit, Escape cancels it.
    /// </summary>
    [ToolboxItem(false)]
    public class BetterListViewComboBoxEmbeddedControl : ComboBox, IBetterListViewEmbeddedControl
    {
        public event EventHandler RequestAccept;

        public event EventHandler RequestCancel;

        public string LabelText
        {
            get { return Text; }
        }

        /// <summary>Selects the entry equal to the label; with no such entry the text is set.</summary>
        public void GetData(BetterListViewSubItem subItem, string label)
        {
            int index = FindStringExact(label);
            if (index >= 0)
            {
                SelectedIndex = index;
            }
            else if (DropDownStyle != ComboBoxStyle.DropDownList)
            {
                Text = label;
            }
        }

        public void SetData(BetterListViewSubItem subItem, string label)
        {
            subItem.Text = label;
        }

        public void SetSize(BetterListViewSubItem subItem, BetterListViewEmbeddedControlPlacement placement)
        {
            Width = placement.Bounds.Width;
        }

        /// <summary>Enter and Escape come here instead of going to the form's accept and cancel buttons.</summary>
        protected override bool IsInputKey(Keys keyData)
        {
            if (keyData == Keys.Enter || keyData == Keys.Escape)
            {
                return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Enter)
            {
                e.SuppressKeyPress = true;
                RequestAccept?.Invoke(this, EventArgs.Empty);
            }
            else if (e.KeyCode == Keys.Escape)
            {
                e.SuppressKeyPress = true;
                RequestCancel?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
