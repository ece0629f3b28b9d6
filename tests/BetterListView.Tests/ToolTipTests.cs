using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using ComponentOwl.BetterListView;
using Xunit;

namespace BetterListView.Tests
{
    public class ToolTipTests
    {
        /// <summary>Two moves: the first over a new element takes the old tip down, the second shows the new one.</summary>
        static string ToolTipAt(TestList list, Point p)
        {
            list.Move(p);
            list.Move(p);
            var toolTip = (ToolTip)typeof(ComponentOwl.BetterListView.BetterListView).GetField("toolTip", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(list);
            return toolTip.GetToolTip(list);
        }

        static BetterListViewToolTipInfo Tip(string text) => new BetterListViewToolTipInfo(BetterListViewToolTipLocation.Client, text, false);

        [Fact]
        public void ItemSubItemAndColumnShowTheirToolTipText()
        {
            using (var list = new TestList())
            {
                list.Columns.Add(new BetterListViewColumnHeader("Name") { Width = 100 });
                list.Columns.Add(new BetterListViewColumnHeader("Size") { Width = 100 });
                list.Items.Add(new BetterListViewItem(new[] { "a", "1" }));
                list.ShowToolTips = list.ShowToolTipsSubItems = list.ShowToolTipsColumns = true;
                list.Items[0].ToolTips.Add(Tip("item tip"));
                list.Items[0].SubItems[1].ToolTips.Add(Tip("sub-item tip"));
                list.Columns[1].ToolTips.Add(Tip("column tip"));
                TestList.Pump();
                BetterListViewItemBounds item = list.GetItemBounds(list.Items[0]);
                Assert.Equal("item tip", ToolTipAt(list, TestList.Middle(item.SubItemBounds[0].BoundsText)));
                Assert.Equal("sub-item tip", ToolTipAt(list, TestList.Middle(item.SubItemBounds[1].BoundsText)));
                Assert.Equal("column tip", ToolTipAt(list, TestList.Middle(list.GetColumnHeaderBounds(list.Columns[1]).BoundsText)));
            }
        }
    
        [Fact]
        public void MovingToAnItemWithTheSameTipBoundsShowsItsOwnTip()
        {
            using (var list = new TestList("a", "b"))
            {
                list.ShowToolTips = true;
                foreach (BetterListViewItem item in list.Items)
                {
                    BetterListViewToolTipInfo tip = Tip("tip " + item.Text);
                    tip.Bounds = new Rectangle(0, 0, 400, 400);
                    item.ToolTips.Add(tip);
                }
                TestList.Pump();
                Assert.Equal("tip a", ToolTipAt(list, list.Center(list.Items[0])));
                Assert.Equal("tip b", ToolTipAt(list, list.Center(list.Items[1])));
            }
        }
    }
}
