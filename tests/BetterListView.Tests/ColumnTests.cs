using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ComponentOwl.BetterListView;
using Xunit;

namespace BetterListView.Tests
{
    public class ColumnTests
    {
        static TestList Details()
        {
            var list = new TestList();
            list.Columns.Add(new BetterListViewColumnHeader("Name") { Width = 100 });
            list.Columns.Add(new BetterListViewColumnHeader("Size") { Width = 80, Style = BetterListViewColumnHeaderStyle.Sortable });
            foreach (var row in new[] { new[] { "b", "2" }, new[] { "c", "1" }, new[] { "a", "3" } })
                list.Items.Add(new BetterListViewItem(row));
            TestList.Pump();
            return list;
        }

        static string[] Names(TestList list) => list.Items.Select(i => i.Text).ToArray();

        [Fact]
        public void SubItemsShowInTheirColumnsWithImageAndCheckBox()
        {
            using (var list = Details())
            {
                list.ImageList = new ImageList();
                list.ImageList.Images.Add(new Bitmap(16, 16));
                list.Items[0].ImageIndex = 0;
                list.CheckBoxes = BetterListViewCheckBoxes.TwoState;
                BetterListViewItem checkedItem = null;
                list.ItemChecked += (s, e) => checkedItem = e.Item;
                TestList.Pump();
                BetterListViewSubItemBounds first = list.GetItemBounds(list.Items[0]).SubItemBounds[0];
                Assert.Equal("2", list.GetSubItemAt(TestList.Middle(list.GetSubItemBounds(list.Items[0].SubItems[1]).BoundsText)).Text);
                Assert.True((list.HitTest(TestList.Middle(first.BoundsImage)).Locations & BetterListViewHitTestLocations.SubItemImage) != 0);
                list.Click(TestList.Middle(first.BoundsCheckBox));
                Assert.True(list.Items[0].Checked);
                Assert.Same(list.Items[0], checkedItem);
                list.Items.Add(new BetterListViewItem("no size"));
                TestList.Pump();
                Assert.Equal(Rectangle.Empty, list.GetSubItemRect(3, 1));
            }
        }

        [Fact]
        public void HeaderClickSortsAndASecondClickReverses()
        {
            using (var list = Details())
            {
                Point header = TestList.Middle(list.GetColumnHeaderBounds(list.Columns[1]).BoundsOuter);
                list.Click(header);
                Assert.Equal(new[] { "c", "b", "a" }, Names(list));
                list.Click(header);
                Assert.Equal(new[] { "a", "b", "c" }, Names(list));
            }
        }

        [Fact]
        public void FirstClickOnAnAlreadyOrderedColumnShowsItsSortGlyph()
        {
            using (var list = new TestList("a", "b", "c"))
            {
                list.Columns.Add(new BetterListViewColumnHeader("Name") { Width = 100, Style = BetterListViewColumnHeaderStyle.Sortable });
                TestList.Pump();
                list.Click(TestList.Middle(list.GetColumnHeaderBounds(list.Columns[0]).BoundsOuter));
                Assert.False(list.GetColumnHeaderBounds(list.Columns[0]).BoundsSortGlyph.IsEmpty);
            }
        }

        static Point Border(TestList list, int column)
        {
            Rectangle header = list.GetColumnHeaderBounds(list.Columns[column]).BoundsOuter;
            return new Point(header.Right - 1, header.Y + header.Height / 2);
        }

        [Fact]
        public void DraggingTheBorderResizesAColumnAndDoubleClickFitsItsContent()
        {
            using (var list = Details())
            {
                Point border = Border(list, 0);
                list.Drag(border, new Point(border.X + 40, border.Y));
                Assert.Equal(140, list.Columns[0].Width);
                list.Items[0].Text = "a name much longer than the column";
                TestList.Pump();
                Assert.True(list.GetItemBounds(list.Items[0]).SubItemBounds[0].IsTextShrunk);
                list.Click(Border(list, 0), clicks: 2);
                Assert.False(list.GetItemBounds(list.Items[0]).SubItemBounds[0].IsTextShrunk);
            }
        }

        [Fact]
        public void ABorderDraggedAwayAndBackWithoutSmoothResizeKeepsTheStartWidth()
        {
            using (var list = Details())
            {
                list.Columns[0].SmoothResize = false;
                Point border = Border(list, 0);
                list.DragThrough(border, new Point(border.X + 40, border.Y), border);
                Assert.Equal(100, list.Columns[0].Width);
            }
        }

        [Fact]
        public void DraggingAHeaderReordersTheColumns()
        {
            using (var list = Details())
            {
                list.ColumnReorderMode = BetterListViewColumnReorderMode.Enabled;
                Rectangle second = list.GetColumnHeaderBounds(list.Columns[1]).BoundsOuter;
                list.Drag(TestList.Middle(second), new Point(2, second.Y + second.Height / 2));
                Assert.Equal("Size", list.Columns[0].Text);
                Assert.Equal("2", list.Items[0].SubItems[0].Text);
            }
        }
    }
}
