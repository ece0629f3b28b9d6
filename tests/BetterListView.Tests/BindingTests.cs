using System.ComponentModel;
using System.Linq;
using ComponentOwl.BetterListView;
using Xunit;

namespace BetterListView.Tests
{
    public class BindingTests
    {
        public class Row
        {
            public string Name { get; set; }
            public int Size { get; set; }
        }

        [Fact]
        public void DataSourceGivesARowPerObjectAndFollowsTheList()
        {
            using (var list = new TestList())
            {
                var rows = new BindingList<Row> { new Row { Name = "a", Size = 1 }, new Row { Name = "b", Size = 2 } };
                list.DataBindColumns = true;
                list.DataSource = rows;
                TestList.Pump();
                Assert.Equal(new[] { "a", "b" }, list.Items.Select(i => i.Text).ToArray());
                Assert.Equal("2", list.Items[1].SubItems[1].Text);
                rows.Add(new Row { Name = "c", Size = 3 });
                TestList.Pump();
                Assert.Equal("c", list.Items[2].Text);
                Assert.Same(list.Items[2], list.HitTest(list.Center(list.Items[2])).ItemDisplay);
            }
        }
    
        [Fact]
        public void ValueMemberLeavesTheDisplayMemberShown()
        {
            using (var list = new TestList())
            {
                list.DisplayMember = "Name";
                list.DataSource = new BindingList<Row> { new Row { Name = "a", Size = 1 }, new Row { Name = "b", Size = 2 } };
                list.ValueMember = "Size";
                TestList.Pump();
                Assert.Equal(new[] { "a", "b" }, list.Items.Select(i => i.Text).ToArray());
                Assert.Equal("Size", list.ValueMember);
            }
        }

        [Fact]
        public void RemovingAnItemFromTheViewRemovesOnlyItsRow()
        {
            using (var list = new TestList())
            {
                var rows = new BindingList<Row> { new Row { Name = "a" }, new Row { Name = "b" }, new Row { Name = "c" } };
                list.DisplayMember = "Name";
                list.DataSource = rows;
                TestList.Pump();
                list.Items.RemoveAt(0);
                TestList.Pump();
                Assert.Equal(new[] { "b", "c" }, rows.Select(r => r.Name).ToArray());
                Assert.Equal(new[] { "b", "c" }, list.Items.Select(i => i.Text).ToArray());
            }
        }
    }
}
