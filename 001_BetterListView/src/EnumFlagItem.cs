using System;

sealed class EnumFlagItem
{
	public Boolean IsSingleFlag
	{
		get
		{
			// True for a single bit and also for 0: 4 & 3 = 0, but 6 & 5 = 4.
			return ((this.Flag & (this.Flag - 1)) == 0);
		}
	}

	public Int32 Flag
	{
		get
		{
			return this.flagInt32;
		}
	}

	private readonly String nameString;
	private readonly Int32 flagInt32;

	public EnumFlagItem(String name, Int32 flag)
	{
		Guard.ar(name, ResourceStrings.GetString(29710));

		this.nameString = name;
		this.flagInt32 = flag;
	}

	public Boolean ContainsFlag(EnumFlagItem item)
	{
		Guard.RequiresNot(Object.ReferenceEquals(this, item), ResourceStrings.GetString(29718));

		if (this.IsSingleFlag == false)
			return false;

		return (this.flagInt32 & item.flagInt32) == this.flagInt32;
	}
	public override string ToString()
	{
		return this.nameString;
	}
}
