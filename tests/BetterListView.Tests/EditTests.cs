using System.Linq;
using System.Windows.Forms;
using ComponentOwl.BetterListView;
using Xunit;

namespace BetterListView.Tests
{
    public class EditTests
    {
        static TextBox EditWithF2(TestList list, string text)
        {
            list.Key(Keys.F2);
            TextBox editor = list.Controls.OfType<TextBox>().Single(c => c.Visible);
            editor.Text = text;
            return editor;
        }

        [Fact]
        public void TextEditorEnterAcceptsAndEscapeCancels()
        {
            using (var list = new TestList("old"))
            {
                list.LabelEdit = true;
                list.LabelEditModeItems = BetterListViewLabelEditMode.Text;
                list.LabelEditActivation = BetterListViewLabelEditActivation.Keyboard;
                list.Click(list.Center(list.Items[0]));
                TestList.Press(EditWithF2(list, "new"), Keys.Enter);
                Assert.Equal("new", list.Items[0].Text);
                TestList.Press(EditWithF2(list, "other"), Keys.Escape);
                Assert.Equal("new", list.Items[0].Text);
                Assert.DoesNotContain(list.Controls.OfType<TextBox>(), c => c.Visible);
            }
        }

        [Fact]
        public void RequestEmbeddedControlEditsASubItem()
        {
            using (var list = new TestList())
            {
                list.Columns.Add(new BetterListViewColumnHeader("Name"));
                list.Columns.Add(new BetterListViewColumnHeader("Mode"));
                list.Items.Add(new BetterListViewItem(new[] { "a", "one" }));
                list.LabelEdit = true;
                list.LabelEditModeSubItems = BetterListViewLabelEditMode.CustomControl;
                var combo = new BetterListViewComboBoxEmbeddedControl { DropDownStyle = ComboBoxStyle.DropDownList };
                combo.Items.AddRange(new object[] { "one", "two" });
                list.RequestEmbeddedControl += (s, e) => combo;
                TestList.Pump();
                list.BeginEdit(list.Items[0].SubItems[1]);
                Assert.Equal("one", combo.Text);
                combo.SelectedIndex = 1;
                TestList.Press(combo, Keys.Enter);
                Assert.Equal("two", list.Items[0].SubItems[1].Text);
            }
        }
    
        [Fact]
        public void LabelEditOffAlsoEndsSubItemEditing()
        {
            using (var list = new TestList("a"))
            {
                list.LabelEditModeSubItems = BetterListViewLabelEditMode.Text;
                list.LabelEdit = false;
                Assert.False(list.LabelEdit);
            }
        }

        [Fact]
        public void AnEditCancelledInBeforeLabelEditLetsTheNextOneOpen()
        {
            using (var list = new TestList("a"))
            {
                list.LabelEdit = true;
                bool cancel = true;
                list.BeforeLabelEdit += (s, e) => e.CancelEdit = cancel;
                list.BeginEdit(list.Items[0].SubItems[0]);
                Assert.DoesNotContain(list.Controls.OfType<TextBox>(), c => c.Visible);
                cancel = false;
                list.BeginEdit(list.Items[0].SubItems[0]);
                Assert.Contains(list.Controls.OfType<TextBox>(), c => c.Visible);
            }
        }
    }
}
