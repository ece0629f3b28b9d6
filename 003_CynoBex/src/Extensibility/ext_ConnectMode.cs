namespace Extensibility
{
    using System.Runtime.InteropServices;

    // Description: Contains values that specify the current state in which the add-in is loaded.
    [Guid("289E9AF1-4973-11D1-AE81-00A0C90F26F4"), TypeIdentifier("ac0714f2-3d04-11d1-ae7d-00a0c90f26f4", "Extensibility.ext_ConnectMode")]
    public enum ext_ConnectMode
    {
        /// <summary>
        /// These values mirror the COM enum named in the attributes above, so the numbers must keep
        /// matching it.
        /// </summary>
        ext_cm_AfterStartup = 0,
        ext_cm_Startup = 1,
        ext_cm_External = 2,
        ext_cm_CommandLine = 3,
        ext_cm_Solution = 4,
        ext_cm_UISetup = 5
    }
}
