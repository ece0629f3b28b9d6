namespace ValraBex
{
    /// <summary>
    /// The numbers are fixed because these values are stored and passed as plain ints, such as
    /// ExeSetting.ChildDebugging.
    /// </summary>
    public enum ChildDebugging
    {
        All = 0,
        Children = 1,
        Grandchildren = 2,
        NoDuplicates = 3,
    }

    public enum DebuggerType
    {
        Managed = 0,
        Native = 1,
        CoreCLR = 2,
    }

    public enum OnAttachAction
    {
        Break = 0,
        Continue = 1,
    }
}
