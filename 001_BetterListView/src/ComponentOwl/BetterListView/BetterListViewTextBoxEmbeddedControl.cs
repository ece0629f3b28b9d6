using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ComponentOwl.BetterListView
{
    /// <summary>
    /// Plain text editor of an item or sub-item label. Enter accepts the edit, Escape cancels it.
    /// </summary>
    [ToolboxItem(false)]
    public class BetterListViewTextBoxEmbeddedControl : TextBox, IBetterListViewEmbeddedControl
    {
        public event EventHandler RequestAccept;

        public event EventHandler RequestCancel;

        public string LabelText
        {
            get { return Text; }
        }

        public void GetData(BetterListViewSubItem subItem, string label)
        {
            Text = label;
            SelectAll();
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
