using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ComponentOwl.BetterListView;
using Xunit;

namespace BetterListView.Tests
{
    public class DragTests
    {
        /// <summary>
        /// Mono's DoDragDrop runs its own loop on X pointer events until the button is released, so
        /// while the control's drag runs the pointer is driven through the X server with xdotool.
        /// </summary>
        static void Pointer(string action) => Process.Start("xdotool", action).WaitForExit();

        static void PointerLater(Point to) => new Thread(() =>
        {
            Thread.Sleep(1000);
            foreach (string action in new[] { "mousedown 1", $"mousemove {to.X} {to.Y - 5}", $"mousemove {to.X} {to.Y}", "mouseup 1", "mousemove 1000 800" })
            {
                Pointer(action);
                Thread.Sleep(200);
            }
        }) { IsBackground = true }.Start();

        [Fact]
        public void DraggingAnItemOntoAnotherReordersThroughItemDrop()
        {
            using (var list = new TestList("a", "b", "c", "d"))
            {
                list.AllowDrag = true;
                list.AllowDrop = true;
                list.DragDropEffectSetting += (s, e) => e.Effect = DragDropEffects.Move;
                list.ItemDrop += (s, e) =>
                {
                    var dragged = ((BetterListViewItemDragData)e.Data.GetData(typeof(BetterListViewItemDragData))).Items[0];
                    list.Items.Remove(dragged);
                    list.Items.Insert(e.Item.Index, dragged);
                };
                Point from = list.Center(list.Items[0]), to = list.Center(list.Items[3]);
                Point start = list.PointToScreen(from);
                Pointer($"mousemove {start.X} {start.Y}");
                PointerLater(list.PointToScreen(to));
                list.Drag(from, new Point(from.X, from.Y + 20));
                Assert.Equal(new[] { "b", "c", "a", "d" }, list.Items.Select(i => i.Text).ToArray());
            }
        }
    
        [Fact]
        public void ADropHandlerThatThrowsLeavesSelectionChangedResumed()
        {
            using (var list = new TestList("a", "b"))
            {
                list.AllowDrop = true;
                list.ItemDrop += (s, e) => throw new InvalidOperationException("drop");
                Exception reported = null;
                list.DragDropException += (s, e) => { reported = e.Exception; e.ShowExceptionDialog = false; };
                Point over = list.PointToScreen(list.Center(list.Items[1]));
                var drop = new DragEventArgs(new DataObject("text"), 0, over.X, over.Y, DragDropEffects.Move, DragDropEffects.Move);
                typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { drop });
                Assert.IsType<InvalidOperationException>(reported.InnerException);
                Assert.False(list.IsSelectionChangedSuspended);
            }
        }
    }
}
