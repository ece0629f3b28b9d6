using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using ComponentOwl.BetterListView;

namespace BetterListView.Tests
{
    /// <summary>
    /// The control on a shown form, with mouse and keyboard input sent through its own On* handlers.
    /// </summary>
    class TestList : ComponentOwl.BetterListView.BetterListView
    {
        public readonly Form Form = new Form { ClientSize = new Size(400, 300) };

        public TestList(params string[] items)
        {
            Dock = DockStyle.Fill;
            foreach (string text in items) Items.Add(new BetterListViewItem(text));
            Form.Controls.Add(this);
            Form.Show();
            Pump();
        }

        public static void Pump()
        {
            for (int i = 0; i < 5; i++) Application.DoEvents();
        }

        public Point Center(BetterListViewItem item) => Middle(GetItemBounds(item).BoundsSelection);

        public static Point Middle(Rectangle r) => new Point(r.X + r.Width / 2, r.Y + r.Height / 2);

        public void Click(Point p, Keys modifiers = Keys.None, int clicks = 1, MouseButtons button = MouseButtons.Left)
        {
            Hold(modifiers, true);
            var e = new MouseEventArgs(button, clicks, p.X, p.Y, 0);
            OnMouseDown(e);
            if (clicks == 2) OnDoubleClick(e);
            OnMouseUp(e);
            Hold(modifiers, false);
            Pump();
        }

        public void Move(Point p)
        {
            OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, p.X, p.Y, 0));
            Pump();
        }

        public void Drag(Point from, Point to)
        {
            OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, from.X, from.Y, 0));
            for (int i = 1; i <= 4; i++) OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, from.X + (to.X - from.X) * i / 4, from.Y + (to.Y - from.Y) * i / 4, 0));
            OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, to.X, to.Y, 0));
            Pump();
        }

        /// <summary>Press at the first point, move through the others, release at the last.</summary>
        public void DragThrough(params Point[] points)
        {
            OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, points[0].X, points[0].Y, 0));
            foreach (Point p in points) OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, p.X, p.Y, 0));
            Point last = points[points.Length - 1];
            OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, last.X, last.Y, 0));
            Pump();
        }

        public void Key(Keys key)
        {
            Hold(key & Keys.Modifiers, true);
            // As in a message loop: command keys (arrows) first, then KeyDown.
            var message = new Message();
            if (!ProcessCmdKey(ref message, key)) OnKeyDown(new KeyEventArgs(key));
            OnKeyUp(new KeyEventArgs(key));
            Hold(key & Keys.Modifiers, false);
            Pump();
        }

        /// <summary>A key pressed in a child control (an embedded editor).</summary>
        public static void Press(Control control, Keys key)
        {
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { new KeyEventArgs(key) });
            Pump();
        }

        public void Type(string text)
        {
            foreach (char c in text) OnKeyPress(new KeyPressEventArgs(c));
            Pump();
        }

        /// <summary>
        /// The control reads Control.ModifierKeys; under Mono that is the X11 keyboard's key state table.
        /// </summary>
        static void Hold(Keys modifiers, bool down)
        {
            Type x11 = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUIX11");
            object keyboard = x11.GetField("Keyboard", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var table = (byte[])keyboard.GetType().GetField("key_state_table", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(keyboard);
            if ((modifiers & Keys.Shift) != 0) table[0x10] = (byte)(down ? 0x80 : 0);
            if ((modifiers & Keys.Control) != 0) table[0x11] = (byte)(down ? 0x80 : 0);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing) Form.Dispose();
        }
    }
}
