/*
 * A toggle menu command that forwards "Addin.EnableDisable" to the add-in and shows a check mark
 * when the add-in reports the toggle as on.
 */
using Community.VisualStudio.Toolkit;
using EnvDTE;
using System;

namespace VSIX2022
{
    [Command(PackageIds.Command_ValraBexEnableDisable)]
    internal sealed class ValraBexEnableDisable : BaseCommand<ValraBexEnableDisable>
    {
        protected override void Execute(object sender, EventArgs e)
        {
            CommandRunner.run("Addin.EnableDisable");
        }

        /// <summary>
        /// Runs before the menu is shown. Status starts as supported and enabled, and the add-in's
        /// QueryStatus can add flags to it through the ref parameter.
        /// </summary>
        protected override void BeforeQueryStatus(EventArgs e)
        {
            object arguments = null;
            vsCommandStatus status = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled;
            dynamic addin = ValraBexPackage2022.Instance._addin;
            addin.QueryStatus("Addin.EnableDisable", vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref arguments);
            // Only the latched flag is read: for example, Supported|Enabled|Latched shows the
            // command checked.
            Command.Checked = (status & vsCommandStatus.vsCommandStatusLatched) != 0;
        }
    }
}
