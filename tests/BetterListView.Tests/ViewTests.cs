using System.Linq;
using System.Windows.Forms;
using ComponentOwl.BetterListView;
using Xunit;

namespace BetterListView.Tests
{
    public class ViewTests
    {
        [Theory]
        [InlineData(BetterListViewView.Details)]
        [InlineData(BetterListViewView.LargeIcon)]
        [InlineData(BetterListViewView.SmallIcon)]
        [InlineData(BetterListViewView.List)]
        [InlineData(BetterListViewView.Tile)]
        public void EveryItemIsLaidOutWhereAHitTestFindsIt(BetterListViewView view)
        {
            using (var list = new TestList("one", "two", "three", "four", "five"))
            {
                list.View = view;
                TestList.Pump();
                foreach (BetterListViewItem item in list.Items)
                    Assert.Same(item, list.HitTest(list.Center(item)).ItemDisplay);
            }
        }

        [Fact]
        public void ImageListReadsBackOnlyWhenEveryViewHoldsIt()
        {
            using (var list = new TestList("one"))
            {
                var images = new ImageList();
                list.SetImageListItems(BetterListViewView.Details, images);
                Assert.Null(list.ImageList);
                list.ImageList = images;
                Assert.Same(images, list.ImageList);
            }
        }
    }
}
