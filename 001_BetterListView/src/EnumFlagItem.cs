/*
 * Pairs an enum member name with its Int32 value for a checked list, and ToString yields the name.
 */
using System;

sealed class EnumFlagItem
{
	public Boolean IsSingleFlag
	{
		get
		{
			// True for zero and for powers of two: 4 & 3 is 0, but 6 & 5 is 4.
			return ((this.Flag & (this.Flag - 1)) == 0);
		}
	}

	public Int32 Flag
	{
		get
		{
			return this.flag;
		}
	}

	private readonly String name;
	private readonly Int32 flag;

	public EnumFlagItem(String name, Int32 flag)
	{
		Guard.NotNullOrEmpty(name, ResourceStrings.GetString(29710));

		this.name = name;
		this.flag = flag;
	}

	public Boolean ContainsFlag(EnumFlagItem item)
	{
		Guard.RequiresNot(Object.ReferenceEquals(this, item), ResourceStrings.GetString(29718));

		if (!this.IsSingleFlag)
			return false;

		return (this.flag & item.flag) == this.flag;
	}
	public override string ToString()
	{
		return this.name;
	}
}
