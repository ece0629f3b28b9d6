namespace ValraBex
{
    /// <summary>
    /// Takes a process's ids, its path, command line and user, and gives back a string.
    /// </summary>
    delegate string IsAccessibleDelegate(uint pid, uint ppid, uint tid, string exePath, string commandLine, string username);
}
