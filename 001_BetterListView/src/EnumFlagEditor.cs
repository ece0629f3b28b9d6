/*
 * Provides a design-time drop-down editor for flag enum properties. EditValue loads the current
 * value into one reused EnumFlagListBox, shows it through the editor service, and returns the
 * combined checked flags once the drop-down closes.
 */
using System;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.Drawing.Design;

sealed class EnumFlagEditor : System.Drawing.Design.UITypeEditor
{
	private readonly EnumFlagListBox listBox;

	public EnumFlagEditor()
		: base()
	{
		this.listBox = new EnumFlagListBox();
	}

	public override Object EditValue(ITypeDescriptorContext context, IServiceProvider provider, Object value)
	{
		if (context.Instance != null)
		{
			IWindowsFormsEditorService service = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
			if (service != null)
			{
				this.listBox.EnumValue = (Enum)System.Convert.ChangeType(value, context.PropertyDescriptor.PropertyType);
				service.DropDownControl(this.listBox);
				return this.listBox.EnumValue;
			}
		}
		// Returns null when there is no instance or no editor service.
		return null;
	}
	public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
	{
		return UITypeEditorEditStyle.DropDown;
	}
}
