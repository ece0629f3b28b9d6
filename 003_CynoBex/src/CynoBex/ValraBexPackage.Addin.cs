using EnvDTE80;
using Microsoft.VisualStudio.Shell.Interop;

namespace CynoBex
{
    public sealed partial class ValraBexPackage
    {
        private void InitializeAddin()
        {
            // Makes repeated calls do nothing once DTE is found.
            if (_dte == null)
            {
                _dte = GetService(typeof(SDTE)) as DTE2;
                if (_dte == null)
                {
                    // DTE isn't ready yet, so add an event handler.
                    IVsShell shellService = GetService(typeof(SVsShell)) as IVsShell;
                    // Retries this method after the shell reports it is initialized.
                    _addinInitializer = new AddinInitializer(shellService, InitializeAddin);
                    return;
                }
                // The events object is kept in a field so the COM event source stays referenced
                // and the shutdown handler keeps firing.
                _dteEvents = _dte.Events.DTEEvents;
                _dteEvents.OnBeginShutdown += DTEEvents_OnBeginShutdown;
                LoadAddin();
            }
        }
    }
}
