using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Xunit;

namespace BetterListView.Tests
{
    public class FlagEditorTests
    {
        /// <summary>What a PropertyGrid hands a drop-down editor: the edited property and the drop-down host.</summary>
        class Host : ITypeDescriptorContext, IWindowsFormsEditorService
        {
            public Action<CheckedListBox> User;
            public object Instance { get; set; }
            public PropertyDescriptor PropertyDescriptor { get; set; }
            public IContainer Container => null;
            public object GetService(Type serviceType) => serviceType == typeof(IWindowsFormsEditorService) ? this : null;
            public void DropDownControl(Control control)
            {
                using (var dropDown = new Form())
                {
                    control.Dock = DockStyle.Fill;
                    dropDown.Controls.Add(control);
                    dropDown.Show();
                    User((CheckedListBox)control);
                    dropDown.Controls.Remove(control);
                }
            }
            public void CloseDropDown() { }
            public DialogResult ShowDialog(Form dialog) => DialogResult.None;
            public bool OnComponentChanging() => true;
            public void OnComponentChanged() { }
        }

        static void Untick(CheckedListBox box, string name)
        {
            for (int i = 0; i < box.Items.Count; i++)
                if (box.Items[i].ToString() == name) box.SetItemChecked(i, false);
        }

        [Fact]
        public void UntickingAFlagInTheDropDownAlsoUnticksTheCombinedValue()
        {
            using (var list = new TestList())
            {
                list.AllowedDragEffects = DragDropEffects.All;
                PropertyDescriptor property = TypeDescriptor.GetProperties(list)["AllowedDragEffects"];
                var editor = (UITypeEditor)property.GetEditor(typeof(UITypeEditor));
                var host = new Host { Instance = list, PropertyDescriptor = property, User = box => Untick(box, "Move") };
                Assert.Equal(UITypeEditorEditStyle.DropDown, editor.GetEditStyle(host));
                property.SetValue(list, editor.EditValue(host, host, property.GetValue(list)));
                Assert.Equal(DragDropEffects.Copy | DragDropEffects.Scroll, list.AllowedDragEffects);
            }
        }
    }
}
