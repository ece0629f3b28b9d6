using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using EnvDTE80;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Task = System.Threading.Tasks.Task;

namespace CynoBex
{
	/// <summary>
	/// This is the class that implements the package exposed by this assembly.
	///
	/// The minimum requirement for a class to be considered a valid package for Visual Studio
	/// is to implement the IVsPackage interface and register itself with the shell.
	/// This package uses the helper classes defined inside the Managed Package Framework (MPF)
	/// to do it: it derives from the Package class that provides the implementation of the
	/// IVsPackage interface and uses the registration attributes defined in the framework to
	/// register itself and its components with the shell. These attributes tell the pkgdef creation
	/// utility what data to put into .pkgdef file.
	///
	/// To get loaded into VS, the package must be referred by &lt;Asset Type="Microsoft.VisualStudio.VsPackage" ...&gt; in .vsixmanifest file.
	/// </summary>
	[PackageRegistration(UseManagedResourcesOnly = true, AllowsBackgroundLoading = true)]
	[InstalledProductRegistration("#110", "#112", "1.5.2", IconResourceID = 400)]
	[ProvideMenuResource("Menus.ctmenu", 1)]
	[Guid(PackageGuids.PackageGuidString)]
    [ProvideAutoLoad(UIContextGuids80.SolutionExists, PackageAutoLoadFlags.BackgroundLoad)]
    [ProvideAutoLoad(UIContextGuids80.NoSolution, PackageAutoLoadFlags.BackgroundLoad)]
    public sealed partial class ValraBexPackage : AsyncPackage
	{
        private DTE2 _dte;
        private EnvDTE.DTEEvents _dteEvents;
        private AddinInitializer _addinInitializer;
        private dynamic _addin;
        /// <summary>
        /// This one-element object array is passed by ref as the custom argument to every add-in
        /// lifecycle call. The same instance is shared from connection through shutdown.
        /// </summary>
        private Array _addinCustom = Array.CreateInstance(typeof(object), 1);

        /// <summary>
        /// Initializes a new instance of the <see cref="ValraBexPackage"/> class.
        /// </summary>
        public ValraBexPackage()
        {
            // Inside this method you can place any initialization code that does not require
            // any Visual Studio service because at this point the package object is created but
            // not sited yet inside Visual Studio environment. The place to do all the other
            // initialization is the Initialize method.
        }

        ///////////////////////////////////////////////////////////////////////////
        // Overriden Package Implementation

        protected override async Task InitializeAsync(System.Threading.CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
        {
            await base.InitializeAsync(cancellationToken, progress);

            // The add-in is loaded on the main thread because it is handed the DTE object and its
            // commands are registered with the menu command service.
            await JoinableTaskFactory.SwitchToMainThreadAsync();
            InitializeAddin();
        }

        private void DTEEvents_OnBeginShutdown()
        {
            // Shutdown calls are made only when loading succeeded. OnBeginShutdown comes first,
            // then OnDisconnection with HostShutdown.
            if (_addin != null)
            {
                _addin.OnBeginShutdown(ref _addinCustom);
                _addin.OnDisconnection(Extensibility.ext_DisconnectMode.ext_dm_HostShutdown, ref _addinCustom);
            }
        }

        private void LoadAddin()
        {
            // Read the registry to see where Attach is stored
            string fallbackValueName = "InstallDirectory";
            string registryValueName = fallbackValueName;
            // The argument after "/rootsuffix" selects a per-instance value. For example,
            // "/rootsuffix Exp" reads "InstallDirectory_Exp". Only the switch is matched
            // case-insensitively, and if the switch is the last argument, no suffix is added.
            string[] argv = Environment.GetCommandLineArgs();
            string lastArg = "";
            foreach (string arg in argv)
            {
                if (lastArg.ToLowerInvariant() == "/rootsuffix")
                {
                    registryValueName = registryValueName + "_" + arg;
                    break;
                }
                lastArg = arg;
            }
            string registryPath = "Software\\Solmeria Solutions\\Solmeria Attach";
            string attachPath = null;
            // A missing key or a non-string value raises an exception inside this block. The
            // exception is swallowed and leaves attachPath null.
            try
            {
#pragma warning disable CA1416
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(registryPath))
                {
                    attachPath = (string)key.GetValue(registryValueName);
                    if (attachPath == null && registryValueName != fallbackValueName)
                    {
                        // Fall back to a non-suffixed registry value if there is one
                        attachPath = (string)key.GetValue(fallbackValueName);
                    }
                    if (attachPath != null)
                    {
                        // A folder value D becomes D\ValraBex_14.dll; Path.Combine uses the
                        // system's separator, which Mono needs to find the add-in's .dll.config.
                        attachPath = System.IO.Path.Combine(attachPath, "ValraBex_14.dll");
                    }
#pragma warning restore CA1416
                }
            } catch(Exception)
            {
            }

            // On failure the user is told, and neither the add-in nor the menu commands are set
            // up. _addin stays null, so shutdown skips the add-in calls.
            if (attachPath == null)
            {
                System.Windows.Forms.MessageBox.Show("Your Solmeria Attach installation is broken (couldn't read HKCU\\Software\\Solmeria Solutions\\Solmeria Attach\\InstallDirectory).  You might need to re-install it.", "Solmeria Attach", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                return;
            }

            // After this point the ValraBex directory is on our side, so we can be fearless
            System.Reflection.Assembly asm = System.Reflection.Assembly.LoadFrom(attachPath);
            // The order is create, OnConnection in Startup mode, then OnStartupComplete. The
            // commands are bound last, once the add-in is ready.
            _addin = asm.CreateInstance("ValraBex.Addin");
            _addin.OnConnection(_dte, Extensibility.ext_ConnectMode.ext_cm_Startup, null, ref _addinCustom);
            _addin.OnStartupComplete(ref _addinCustom);

            // Make sure the command handlers in Command.cs have _addin initialized
            Command.Initialize(this, _addin);
        }
    }

    /// <summary>
    /// A little helper class that makes sure we don't connect to Attach until VS's UI shell has been initialized
    /// and is ready for us.
    /// </summary>
    class AddinInitializer : IVsShellPropertyEvents
    {
        IVsShell _shellService;
        uint _cookie;
        Action _callback;

        internal AddinInitializer(IVsShell shellService, Action callback)
        {
            _shellService = shellService;
            _callback = callback;
            // This throws if the shell refuses the subscription, so construction fails rather than
            // waiting silently.
            ErrorHandler.ThrowOnFailure(_shellService.AdviseShellPropertyChanges(this, out _cookie));
        }

        int IVsShellPropertyEvents.OnShellPropertyChange(int propid, object var)
        {
            // The shell is now initialized, so we can let Solmeria Attach know that the IDE is in a usable state.
            // The subscription is dropped first, as the notification is needed only once.
            if (propid == (int)__VSSPROPID4.VSSPROPID_ShellInitialized && (bool)var)
            {
                _shellService.UnadviseShellPropertyChanges(_cookie);
                _cookie = 0;
                _callback();
            }
            return VSConstants.S_OK;
        }
    }
}
