using ComponentOwl.BetterListView;
using Xunit;

namespace BetterListView.Tests
{
    public class GroupTests
    {
        [Fact]
        public void ClickOnTheExpandButtonCollapsesTheGroup()
        {
            using (var list = new TestList("a", "b", "c"))
            {
                list.Columns.Add(new BetterListViewColumnHeader("Name"));
                var group = new BetterListViewGroup("Group");
                list.Groups.Add(group);
                list.Items[0].Group = group;
                list.Items[1].Group = group;
                list.ShowGroups = true;
                TestList.Pump();
                var item = list.Items[0];
                Assert.Same(item, list.HitTest(list.Center(item)).ItemDisplay);
                list.Click(TestList.Middle(list.GetGroupBounds(group).BoundsExpandButton));
                Assert.False(group.IsExpanded);
                Assert.DoesNotContain(item, list.VisibleItems);
                Assert.Same(list.Items[2], list.HitTest(list.Center(list.Items[2])).ItemDisplay);
            }
        }
    }
}
