/*
 * A checked list of an enum type's members whose checks mirror a flags value. Setting EnumValue
 * fills the list and checks the matching members. Each user check recomputes the combined value
 * and rechecks every member against it, and reading EnumValue ORs the checked members back into
 * the enum.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.VisualStyles;

[ToolboxItem(false)]
sealed class EnumFlagListBox : CheckedListBox
{
	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public Enum EnumValue
	{
		get
		{
			return (Enum)Enum.ToObject(this.type, this.flags);
		}
		set
		{
			Guard.NotNull(value, ResourceStrings.GetString(13878));

			this.type = value.GetType();
			this.PopulateList();
			this.SelectFlags((Int32)System.Convert.ChangeType(value, typeof(Int32)));
		}
	}
	private Int32 flags
	{
		get
		{
			Int32 combined = 0;
			foreach (EnumFlagItem item in this.CheckedItems)
				combined |= item.Flag;
			return combined;
		}
	}

	private Type type;
	private Boolean suppressCheckEvents = false;

	public EnumFlagListBox()
	{
		this.BorderStyle = BorderStyle.None;
		this.CheckOnClick = true;
	}

	/// <summary>
	/// ItemCheck is raised before the item's state changes, so flags still reflects the old checks.
	/// The suppression flag stops the rechecking done by SelectFlags from re-entering here.
	/// </summary>
	protected override void OnItemCheck(ItemCheckEventArgs eventArgs)
	{
		base.OnItemCheck(eventArgs);

		if (this.suppressCheckEvents)
			return;

		this.SelectItem((EnumFlagItem)this.Items[eventArgs.Index], eventArgs.NewValue);
	}

	private void PopulateList()
	{
		try
		{
			// BeginUpdate and EndUpdate wrap the refill, and the finally block resumes drawing
			// even if parsing or conversion throws.
			this.BeginUpdate();
			this.Items.Clear();
			String[] names = Enum.GetNames(this.type);
			for (Int32 i = 0; i < names.Length; ++i)
			{
				String name = names[i];
				Object enumValue = Enum.Parse(this.type, name);
				Int32 flag = (Int32)System.Convert.ChangeType(enumValue, typeof(Int32));
				this.Items.Add(new EnumFlagItem(name, flag));
			}
		}
		finally
		{
			this.EndUpdate();
		}
	}
	private void SelectFlags(Int32 flags)
	{
		this.suppressCheckEvents = true;
		for (Int32 i = 0; i < this.Items.Count; ++i)
		{
			EnumFlagItem item = (EnumFlagItem)this.Items[i];
			if (item.Flag == 0)
				this.SetItemChecked(i, (flags == 0));
			else
				this.SetItemChecked(i, ((item.Flag & flags) == item.Flag && item.Flag != 0));
		}
		this.suppressCheckEvents = false;
	}
	private void SelectItem(EnumFlagItem item, CheckState state)
	{
		Int32 flag = item.Flag;
		Int32 value;

		// Checking or unchecking a zero member first clears every other check. Example: old checks
		// 1 and 4 give 5, and checking 2 then gives 7.
		if (flag == 0)
			this.SelectFlags(0);

		value = this.flags;

		if (state != CheckState.Unchecked)
			value |= item.Flag;
		else
			value &= ~item.Flag;

		this.SelectFlags(value);
	}
}
