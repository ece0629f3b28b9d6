namespace Extensibility
{
    using System.Runtime.InteropServices;

    // Description: Contains values that specify the current state in which the add-in is unloaded.
    [Guid("289E9AF2-4973-11D1-AE81-00A0C90F26F4"), TypeIdentifier("ac0714f2-3d04-11d1-ae7d-00a0c90f26f4", "Extensibility.ext_DisconnectMode")]
    public enum ext_DisconnectMode
    {
        /// <summary>
        /// These values mirror the COM enum named in the attributes above, so the numbers must not
        /// change.
        /// </summary>
        ext_dm_HostShutdown = 0,
        ext_dm_UserClosed = 1,
        ext_dm_UISetupComplete = 2,
        ext_dm_SolutionClosed = 3
    }
}
