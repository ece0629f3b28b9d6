/*
 * A Visual Studio package that loads an external add-in assembly at startup and drives it through
 * its connection and shutdown methods. InitializeAsync registers the menu commands, publishes the
 * package in Instance and, on the UI thread, looks up DTE. If DTE isn't ready yet,
 * AddinInitializer waits for shell initialization and retries. LoadAddin reads the add-in's
 * install directory from the registry, loads the DLL, and stores the created Addin object in
 * _addin, which the command classes call late-bound. At shell shutdown the add-in is told to shut
 * down and disconnect, using the same _addinCustom array it received at connection.
 */
using Community.VisualStudio.Toolkit;
using EnvDTE;
using EnvDTE80;
using Extensibility;
using Microsoft.Win32;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Task = System.Threading.Tasks.Task;

namespace VSIX2022
{
    [PackageRegistration(UseManagedResourcesOnly = true, AllowsBackgroundLoading = true)]
    [InstalledProductRegistration(Vsix.Name, Vsix.Description, Vsix.Version)]
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [Guid(PackageGuids.VSIX2022String)]
    [ProvideAutoLoad(UIContextGuids80.SolutionExists, PackageAutoLoadFlags.BackgroundLoad)]
    [ProvideAutoLoad(UIContextGuids80.NoSolution, PackageAutoLoadFlags.BackgroundLoad)]
  public sealed class ValraBexPackage2022 : ToolkitPackage
  {
      /// <summary>
      /// Set during InitializeAsync; the command classes reach the add-in through it.
      /// </summary>
      internal static ValraBexPackage2022 Instance;
      private DTE2 _dte;
      private DTEEvents _dteEvents;
      private AddinInitializer _addinInitializer;
      /// <summary>
      /// Typed as object, so every call to the add-in goes through dynamic; it stays null until
      /// LoadAddin creates the add-in.
      /// </summary>
      internal object _addin;

    protected override async Task InitializeAsync(CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
    {
      await this.RegisterCommandsAsync();
      Instance = this;
      // The DTE service lookup and the add-in calls below run on the UI thread.
      await this.JoinableTaskFactory.SwitchToMainThreadAsync();
      this.InitializeAddin();
    }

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
          // Kept in a field so the initializer lives until the shell is initialized, when it calls
          // InitializeAddin again.
          this._addinInitializer = new AddinInitializer(shellService, this.InitializeAddin);
          return;
        }
        // Held in a field so the events object, and the handler attached to it, stay alive.
        _dteEvents = _dte.Events.DTEEvents;
        _dteEvents.OnBeginShutdown += DTEEvents_OnBeginShutdown;
        this.LoadAddin();
      }
    }

    private void DTEEvents_OnBeginShutdown()
    {
      dynamic dynaddin = _addin;
      if (dynaddin != null)
      {
        dynaddin.OnBeginShutdown(ref _addinCustom);
        dynaddin.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref _addinCustom);
      }
    }

    /// <summary>
    /// A one-element array passed by ref to every add-in lifecycle call, from connection through
    /// disconnection.
    /// </summary>
    private Array _addinCustom = Array.CreateInstance(typeof(Object), 1);

    private void LoadAddin()
    {
      string valueName = "InstallDirectory";
      string valueNameFallback = valueName;
      string[] commandLineArgs = Environment.GetCommandLineArgs();
      string commandLineArgPrev = "";
      // Given an argument pair such as "/rootsuffix Exp" (matched in any case), the value name
      // becomes InstallDirectory_Exp. The loop stops at the first such pair.
      foreach (string commandLineArg in commandLineArgs)
      {
        if (commandLineArgPrev.ToLowerInvariant() == "/rootsuffix")
        {
          valueName += "_" + commandLineArg;
          break;
        }

        commandLineArgPrev = commandLineArg;
      }

      string regSubKey = "Software\\Solmeria Solutions\\Solmeria Attach";
      string valraBexDir = null;
      try
      {
        // If the key is missing, regKey is null and GetValue throws, as does a non-string value at
        // the cast. In either case the catch leaves valraBexDir null, so the message below is
        // shown.
        using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(regSubKey))
        {
          valraBexDir = (string)regKey.GetValue(valueName);
          // Falls back to the plain InstallDirectory value when the suffixed value is absent.
          if (valraBexDir == null && valueName != valueNameFallback)
          {
            valraBexDir = (string)regKey.GetValue(valueNameFallback);
          }

          if (valraBexDir != null)
          {
            valraBexDir = System.IO.Path.Combine(valraBexDir, "ValraBex_17.dll");
          }
        }
      }
      catch (Exception)
      {
      }

      if (valraBexDir == null)
      {
        MessageBox.Show("Your Solmeria Attach installation is broken (couldn't read HKCU\\Software\\Solmeria Solutions\\Solmeria Attach\\InstallDirectory).  You might need to re-install it.", "Solmeria Attach", MessageBoxButtons.OK, MessageBoxIcon.Information);
      }
      else
      {
        Assembly addinAssembly = Assembly.LoadFrom(valraBexDir);
        _addin = addinAssembly.CreateInstance("ValraBex.Addin");

        // Call add-in's OnConnection() method:
        dynamic dynaddin = _addin;
        // The add-in receives the DTE object and startup mode, then OnStartupComplete follows, as
        // for a host that has finished loading.
        dynaddin.OnConnection(this._dte, ext_ConnectMode.ext_cm_Startup, null, ref _addinCustom);

        // Call add-in's OnStartupComplete() method:
        dynaddin.OnStartupComplete(ref _addinCustom);
      }
    }
  }

    /// <summary>
    /// Runs the callback once, when the shell reports ShellInitialized as true.
    /// </summary>
    internal class AddinInitializer : IVsShellPropertyEvents
    {
        private IVsShell _shellService;
        /// <summary>
        /// Identifies the subscription so it can be dropped after the one notification.
        /// </summary>
        private uint _cookie;
        private Action _callback;

        internal AddinInitializer(IVsShell shellService, Action callback)
        {
            this._shellService = shellService;
            this._callback = callback;
            // Subscribes at once; a failing HRESULT throws out of the constructor.
            ErrorHandler.ThrowOnFailure(this._shellService.AdviseShellPropertyChanges(this, out this._cookie));
        }

        int IVsShellPropertyEvents.OnShellPropertyChange(int propid, object var)
        {
            // property is changed.
            if (propid == (int)__VSSPROPID4.VSSPROPID_ShellInitialized)
            {
                // A false value keeps the subscription, so the initializer waits for a later
                // change.
                if ((bool)var)
                {
                    // The subscription is dropped first, as the notification is needed only once.
                    this._shellService.UnadviseShellPropertyChanges(this._cookie);
                    this._cookie = 0;
                    this._callback();
                }
            }

            // Returns S_OK for every property, including the ones ignored here.
            return VSConstants.S_OK;
        }
    }
}
