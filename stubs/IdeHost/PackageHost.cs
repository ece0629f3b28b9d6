// Stands in for the IDE: loads one of the two packages the way shared HOST-NOTES.md (route A)
// describes: the IDE's services on an OLE service provider, the package sited with it, its own
// InitializeAsync run on the main thread; then finds and runs the menu commands it registered.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Threading;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace IdeHost
{
    public class PackageHost
    {
        /// <summary>The three menu commands both packages register (ids of their command set), by script name.</summary>
        public static readonly Dictionary<string, int> Commands = new Dictionary<string, int>
        {
            { "Configure", 0x0100 },
            { "AttachNow", 0x0101 },
            { "EnableDisable", 0x0102 },
        };

        /// <summary>Their labels in the Tools menu.</summary>
        public static readonly Dictionary<int, string> Labels = new Dictionary<int, string>
        {
            { 0x0100, "Configure..." },
            { 0x0101, "Attach Now" },
            { 0x0102, "Enable/Disable" },
        };

        private readonly HostDte _dte;

        /// <summary>
        /// Creates the package ("CynoBex" or "VSIX2022"), sites it and runs its InitializeAsync to
        /// the end. Call on the main thread; mainThreadContext is the one that thread pumps.
        /// </summary>
        public PackageHost(string packageName, HostDte dte, SynchronizationContext mainThreadContext)
        {
            _dte = dte;
            Type packageType;
            switch (packageName)
            {
                case "CynoBex":
                    packageType = typeof(CynoBex.ValraBexPackage);
                    CommandSet = (Guid)packageType.Assembly.GetType("CynoBex.Command").GetField("MenuGroup").GetValue(null);
                    break;
                case "VSIX2022":
                    packageType = typeof(VSIX2022.ValraBexPackage2022);
                    CommandSet = (Guid)packageType.Assembly.GetType("VSIX2022.PackageGuids").GetField("VSIX2022").GetValue(null);
                    break;
                default:
                    throw new ArgumentException("unknown package " + packageName + " (CynoBex or VSIX2022)");
            }

            JoinableTaskContext = new JoinableTaskContext(Thread.CurrentThread, mainThreadContext);
            var services = new HostServices();
            services.Add(typeof(SDTE), dte);
            services.Add(typeof(SVsTaskSchedulerService), new HostTaskScheduler(JoinableTaskContext));
            services.Add(typeof(SVsActivityLog), new HostActivityLog(dte));
            ServiceProvider.CreateFromSetSite(services);

            Package = (Package)Activator.CreateInstance(packageType);
            ((IVsPackage)Package).SetSite(services);
            dte.Report("package " + packageName + " sited, InitializeAsync runs");
            MethodInfo initialize = packageType.GetMethod("InitializeAsync", BindingFlags.Instance | BindingFlags.NonPublic);
            try
            {
                JoinableTaskContext.Factory.Run(() => (Task)initialize.Invoke(Package, new object[] { CancellationToken.None, new Progress<ServiceProgressData>() }));
                dte.Report("package " + packageName + " initialised");
            }
            catch (Exception e)
            {
                // The IDE logs a package that fails to load and goes on; what it registered stays.
                InitializeException = e;
                dte.Report("package " + packageName + " failed to initialise: " + e);
            }
        }

        public Package Package { get; }
        /// <summary>What the package's InitializeAsync threw, or null.</summary>
        public Exception InitializeException { get; }
        public Guid CommandSet { get; }
        public JoinableTaskContext JoinableTaskContext { get; }

        /// <summary>The package's registered command with this id, or null when it registered none.</summary>
        public OleMenuCommand FindCommand(int id)
        {
            var commandService = ((IServiceProvider)Package).GetService(typeof(IMenuCommandService)) as IMenuCommandService;
            return commandService?.FindCommand(new CommandID(CommandSet, id)) as OleMenuCommand;
        }

        /// <summary>
        /// Asks the command for its status as the IDE does before it shows a menu (OleStatus raises
        /// BeforeQueryStatus). False when the command is not registered or its status failed.
        /// </summary>
        public bool QueryStatus(OleMenuCommand command)
        {
            if (command == null)
                return false;
            try
            {
                _ = command.OleStatus;
                return true;
            }
            catch (Exception e)
            {
                _dte.Report("QueryStatus of " + Labels[command.CommandID.ID] + " failed: " + Unwrap(e));
                return false;
            }
        }

        /// <summary>Runs the command as a click in the Tools menu does; what it throws is reported, as the IDE does.</summary>
        public void Exec(int id)
        {
            OleMenuCommand command = FindCommand(id);
            if (command == null)
            {
                _dte.Report("Tools > " + Labels[id] + ": not registered by the package");
                return;
            }
            QueryStatus(command);
            _dte.Report("Tools > " + Labels[id]);
            try
            {
                command.Invoke();
            }
            catch (Exception e)
            {
                _dte.Report("Tools > " + Labels[id] + " failed: " + Unwrap(e));
            }
            if (QueryStatus(command))
                _dte.Report("Tools > " + Labels[id] + (command.Checked ? ": checked" : ": not checked"));
        }

        /// <summary>Whether the command shows a check mark now (its BeforeQueryStatus runs first).</summary>
        public bool IsChecked(int id)
        {
            OleMenuCommand command = FindCommand(id);
            return QueryStatus(command) && command.Checked;
        }

        private static string Unwrap(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null)
                e = e.InnerException;
            return e.GetType().Name + ": " + e.Message;
        }
    }

    /// <summary>
    /// Stands in for the IDE's service provider (OLE IServiceProvider) that the package is sited
    /// with: the services it was given by GUID, handed out as IUnknown.
    /// </summary>
    public class HostServices : IOleServiceProvider
    {
        private readonly Dictionary<Guid, object> _services = new Dictionary<Guid, object>();

        public void Add(Type serviceType, object service) => _services[serviceType.GUID] = service;

        public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
        {
            ppvObject = IntPtr.Zero;
            if (!_services.TryGetValue(guidService, out object service))
                return VSConstants.E_NOINTERFACE;
            ppvObject = Marshal.GetIUnknownForObject(service);
            return VSConstants.S_OK;
        }
    }

    /// <summary>
    /// Stands in for the IDE's task scheduler service: the Shell framework only asks it for the
    /// IDE's JoinableTaskContext.
    /// </summary>
    public class HostTaskScheduler : IVsTaskSchedulerService, IVsTaskSchedulerService2
    {
        private readonly JoinableTaskContext _context;

        public HostTaskScheduler(JoinableTaskContext context)
        {
            _context = context;
        }

        public object GetAsyncTaskContext() => _context;

        // Not called by the Shell framework on this route:
        public object GetTaskScheduler(uint context) => throw new NotImplementedException();
        public IVsTask CreateTask(uint context, IVsTaskBody pTaskBody) => throw new NotImplementedException();
        public IVsTask CreateTaskEx(uint context, uint options, IVsTaskBody pTaskBody, object pAsyncState) => throw new NotImplementedException();
        public IVsTask ContinueWhenAllCompleted(uint context, uint dwTasks, IVsTask[] pDependentTasks, IVsTaskBody pTaskBody) => throw new NotImplementedException();
        public IVsTask ContinueWhenAllCompletedEx(uint context, uint dwTasks, IVsTask[] pDependentTasks, uint options, IVsTaskBody pTaskBody, object pAsyncState) => throw new NotImplementedException();
        public IVsTaskCompletionSource CreateTaskCompletionSource() => throw new NotImplementedException();
        public IVsTaskCompletionSource CreateTaskCompletionSourceEx(uint options, object AsyncState) => throw new NotImplementedException();
    }

    /// <summary>Stands in for the IDE's activity log: each entry is reported by the host.</summary>
    public class HostActivityLog : IVsActivityLog
    {
        private readonly HostDte _dte;

        public HostActivityLog(HostDte dte)
        {
            _dte = dte;
        }

        private int Log(uint actType, string source, string description, string more = "")
        {
            _dte.Report("activity log (" + (__ACTIVITYLOG_ENTRYTYPE)actType + ") " + source + ": " + description + more);
            return VSConstants.S_OK;
        }

        public int LogEntry(uint actType, string pszSource, string pszDescription) => Log(actType, pszSource, pszDescription);
        public int LogEntryGuid(uint actType, string pszSource, string pszDescription, Guid guid) => Log(actType, pszSource, pszDescription, " " + guid);
        public int LogEntryHr(uint actType, string pszSource, string pszDescription, int hr) => Log(actType, pszSource, pszDescription, " hr " + hr);
        public int LogEntryGuidHr(uint actType, string pszSource, string pszDescription, Guid guid, int hr) => Log(actType, pszSource, pszDescription, " " + guid + " hr " + hr);
        public int LogEntryPath(uint actType, string pszSource, string pszDescription, string pszPath) => Log(actType, pszSource, pszDescription, " " + pszPath);
        public int LogEntryGuidPath(uint actType, string pszSource, string pszDescription, Guid guid, string pszPath) => Log(actType, pszSource, pszDescription, " " + guid + " " + pszPath);
        public int LogEntryHrPath(uint actType, string pszSource, string pszDescription, int hr, string pszPath) => Log(actType, pszSource, pszDescription, " hr " + hr + " " + pszPath);
        public int LogEntryGuidHrPath(uint actType, string pszSource, string pszDescription, Guid guid, int hr, string pszPath) => Log(actType, pszSource, pszDescription, " " + guid + " hr " + hr + " " + pszPath);
    }
}
