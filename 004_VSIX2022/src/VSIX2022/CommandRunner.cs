/*
 * Forwards a named command to the add-in object held by the package, calling its Exec method
 * late-bound through dynamic.
 */
using System.ComponentModel.Design;
using System.Threading.Tasks;
using Community.VisualStudio.Toolkit;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Process = System.Diagnostics.Process;
using Task = System.Threading.Tasks.Task;

namespace VSIX2022
{
    class CommandRunner
    {
        /// <summary>
        /// The same null arguments variable is passed as both the input and output ref argument.
        /// The add-in's Exec is resolved by name at run time, so a missing member fails only when a
        /// command runs.
        /// </summary>
        public static void run(string addinCommand)
        {
            object arguments = null;
            bool handled = false;
            dynamic addin = ValraBexPackage2022.Instance._addin;
            addin.Exec(addinCommand, vsCommandExecOption.vsCommandExecOptionDoDefault, ref arguments, ref arguments, ref handled);
        }
    }
}
