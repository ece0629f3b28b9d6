/*
 * A menu command that, when invoked, forwards "Addin.AttachNow" to the loaded add-in through
 * CommandRunner.
 */
using System;
using Community.VisualStudio.Toolkit;

namespace VSIX2022
{
    [Command(PackageIds.Command_ValraBexAttachNow)]
    internal sealed class ValraBexAttachNow : BaseCommand<ValraBexAttachNow>
    {
        protected override void Execute(object sender, EventArgs e)
        {
            CommandRunner.run("Addin.AttachNow");
        }
    }
}
