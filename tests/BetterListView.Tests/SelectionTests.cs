using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ComponentOwl.BetterListView;
using Xunit;

namespace BetterListView.Tests
{
    public class SelectionTests
    {
        static int[] Selected(TestList list) => list.SelectedIndices.OrderBy(i => i).ToArray();

        [Fact]
        public void MouseSelectsWithCtrlAndShiftRanges()
        {
            using (var list = new TestList("a", "b", "c", "d", "e"))
            {
                list.Click(list.Center(list.Items[1]));
                Assert.Equal(new[] { 1 }, Selected(list));
                list.Click(list.Center(list.Items[3]), Keys.Shift);
                Assert.Equal(new[] { 1, 2, 3 }, Selected(list));
                list.Click(list.Center(list.Items[2]), Keys.Control);
                Assert.Equal(new[] { 1, 3 }, Selected(list));
            }
        }

        [Fact]
        public void BandFromEmptySpaceSelectsTheItemsItCovers()
        {
            using (var list = new TestList("a", "b", "c", "d"))
            {
                list.Items[0].Selected = true;
                Assert.Equal(new[] { 0 }, Selected(list));
                Point below = list.Center(list.Items[3]);
                below.Y += 40;
                list.Drag(below, list.Center(list.Items[2]));
                Assert.Equal(new[] { 2, 3 }, Selected(list));
            }
        }

        [Fact]
        public void RightClickOnEmptySpaceWithAContextMenuClearsTheSelection()
        {
            using (var list = new TestList("a", "b", "c"))
            {
                list.ContextMenuStrip = new ContextMenuStrip();
                list.ContextMenuStrip.Items.Add("menu");
                Point below = list.Center(list.Items[2]);
                below.Y += 40;
                foreach (bool readOnly in new[] { false, true })
                {
                    list.ReadOnly = readOnly;
                    list.Items[1].Selected = true;
                    list.Click(below, button: MouseButtons.Right);
                    list.ContextMenuStrip.Close();
                    Assert.Empty(Selected(list));
                }
            }
        }

        [Fact]
        public void ArrowKeysMoveAndShiftArrowExtendsTheSelection()
        {
            using (var list = new TestList("a", "b", "c", "d"))
            {
                list.Click(list.Center(list.Items[0]));
                list.Key(Keys.Down);
                Assert.Equal(new[] { 1 }, Selected(list));
                list.Key(Keys.Down | Keys.Shift);
                Assert.Equal(new[] { 1, 2 }, Selected(list));
                Assert.Same(list.Items[2], list.FocusedItem);
            }
        }

        [Fact]
        public void TypingSelectsTheItemStartingWithTheText()
        {
            using (var list = new TestList("apple", "banana", "blueberry", "cherry"))
            {
                list.Click(list.Center(list.Items[0]));
                list.Type("bl");
                Assert.Equal(new[] { 2 }, Selected(list));
            }
        }
    }
}
