// Stands in for the IDE: its automation object (EnvDTE80.DTE2) as the packages and the add-in
// use it: the main window, the open solution, the debugger, ItemOperations and the IDE's events.
// Members that nobody calls throw NotImplementedException.
using System;
using System.Collections.Generic;
using System.IO;
using EnvDTE;
using EnvDTE80;

namespace IdeHost
{
    public class HostDte : DTE2
    {
        private readonly HostWindow _mainWindow;
        private readonly HostSolution _solution;
        private readonly HostDebugger _debugger;
        private readonly HostEvents _events;
        private readonly HostItemOperations _itemOperations;

        /// <summary>
        /// mainWindowHandle is what Dte.MainWindow.HWnd gives (the host's window, or zero in a
        /// test without one).
        /// </summary>
        public HostDte(IntPtr mainWindowHandle = default(IntPtr))
        {
            _mainWindow = new HostWindow(this, mainWindowHandle, "IdeHost");
            _events = new HostEvents(Report);
            _solution = new HostSolution(this, _events.HostSolutionEvents);
            _debugger = new HostDebugger(this, _events.HostDebuggerEvents);
            _itemOperations = new HostItemOperations(this);
        }

        /// <summary>Every line the stand-in reports goes to standard output and to this event.</summary>
        public event Action<string> Reported;

        internal void Report(string text)
        {
            Console.WriteLine("[IdeHost] " + text);
            Reported?.Invoke(text);
        }

        public HostSolution HostSolution => _solution;
        public HostDebugger HostDebugger => _debugger;
        public HostEvents HostEvents => _events;
        public HostItemOperations HostItemOperations => _itemOperations;

        /// <summary>What the IDE does when its main window closes: DTEEvents.OnBeginShutdown.</summary>
        public void BeginShutdown()
        {
            Report("shutdown: DTEEvents.OnBeginShutdown to " + _events.HostDteEvents.RaiseOnBeginShutdown() + " handler(s)");
        }

        public Window MainWindow => _mainWindow;
        public Solution Solution => _solution;
        public Debugger Debugger => _debugger;
        public Events Events => _events;
        public ItemOperations ItemOperations => _itemOperations;
        public DTE DTE => this;
        public DTE Application => this;
        public vsIDEMode Mode => _debugger.CurrentMode == dbgDebugMode.dbgDesignMode ? vsIDEMode.vsIDEModeDesign : vsIDEMode.vsIDEModeDebug;

        // Not called by the packages or the add-in:
        public string Name => throw new NotImplementedException();
        public string FileName => throw new NotImplementedException();
        public string Version => throw new NotImplementedException();
        public object CommandBars => throw new NotImplementedException();
        public EnvDTE.Windows Windows => throw new NotImplementedException();
#pragma warning disable CS0618 // obsolete in EnvDTE, still part of the interface
        public AddIns AddIns => throw new NotImplementedException();
#pragma warning restore CS0618
        public Window ActiveWindow => throw new NotImplementedException();
        public vsDisplay DisplayMode { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public Commands Commands => throw new NotImplementedException();
        public Properties get_Properties(string Category, string Page) => throw new NotImplementedException();
        public SelectedItems SelectedItems => throw new NotImplementedException();
        public string CommandLineArguments => throw new NotImplementedException();
        public bool get_IsOpenFile(string ViewKind, string FileName) => throw new NotImplementedException();
        public int LocaleID => throw new NotImplementedException();
        public WindowConfigurations WindowConfigurations => throw new NotImplementedException();
        public Documents Documents => throw new NotImplementedException();
        public Document ActiveDocument => throw new NotImplementedException();
        public Globals Globals => throw new NotImplementedException();
        public StatusBar StatusBar => throw new NotImplementedException();
        public string FullName => throw new NotImplementedException();
        public bool UserControl { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public ObjectExtenders ObjectExtenders => throw new NotImplementedException();
        public Find Find => throw new NotImplementedException();
        public UndoContext UndoContext => throw new NotImplementedException();
        public Macros Macros => throw new NotImplementedException();
        public object ActiveSolutionProjects => throw new NotImplementedException();
        public DTE MacrosIDE => throw new NotImplementedException();
        public string RegistryRoot => throw new NotImplementedException();
        public ContextAttributes ContextAttributes => throw new NotImplementedException();
        public SourceControl SourceControl => throw new NotImplementedException();
        public bool SuppressUI { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string Edition => throw new NotImplementedException();
        public ToolWindows ToolWindows => throw new NotImplementedException();
        public void Quit() => throw new NotImplementedException();
        public object GetObject(string Name) => throw new NotImplementedException();
        public Window OpenFile(string ViewKind, string FileName) => throw new NotImplementedException();
        public void ExecuteCommand(string CommandName, string CommandArgs) => throw new NotImplementedException();
        public wizardResult LaunchWizard(string VSZFile, ref object[] ContextParams) => throw new NotImplementedException();
        public string SatelliteDllPath(string Path, string Name) => throw new NotImplementedException();
        public uint GetThemeColor(vsThemeColors Element) => throw new NotImplementedException();
    }

    /// <summary>
    /// Stands in for an IDE window (EnvDTE.Window): the main window, or the one a file was opened
    /// in. Only its handle and caption are real.
    /// </summary>
    public class HostWindow : Window
    {
        private readonly HostDte _dte;
        private readonly IntPtr _hwnd;

        public HostWindow(HostDte dte, IntPtr hwnd, string caption)
        {
            _dte = dte;
            _hwnd = hwnd;
            Caption = caption;
        }

        public IntPtr HWnd => _hwnd;
        public string Caption { get; set; }
        public DTE DTE => _dte;

        // Not called by the packages or the add-in:
        public EnvDTE.Windows Collection => throw new NotImplementedException();
        public bool Visible { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public int Left { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public int Top { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public int Width { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public int Height { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public vsWindowState WindowState { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public vsWindowType Type => throw new NotImplementedException();
        public LinkedWindows LinkedWindows => throw new NotImplementedException();
        public Window LinkedWindowFrame => throw new NotImplementedException();
        public string Kind => throw new NotImplementedException();
        public string ObjectKind => throw new NotImplementedException();
        public object Object => throw new NotImplementedException();
        public object get_DocumentData(string bstrWhichData) => throw new NotImplementedException();
        public ProjectItem ProjectItem => throw new NotImplementedException();
        public Project Project => throw new NotImplementedException();
        public Document Document => throw new NotImplementedException();
        public object Selection => throw new NotImplementedException();
        public bool Linkable { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public bool IsFloating { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public bool AutoHides { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public ContextAttributes ContextAttributes => throw new NotImplementedException();
        public void SetFocus() => throw new NotImplementedException();
        public void SetKind(vsWindowType eKind) => throw new NotImplementedException();
        public void Detach() => throw new NotImplementedException();
        public void Attach(IntPtr lWindowHandle) => throw new NotImplementedException();
        public void Activate() => throw new NotImplementedException();
        public void Close(vsSaveChanges SaveChanges) => throw new NotImplementedException();
        public void SetSelectionContainer(ref object[] Objects) => throw new NotImplementedException();
        public void SetTabPicture(object Picture) => throw new NotImplementedException();
    }

    /// <summary>
    /// Stands in for the IDE's ItemOperations: OpenFile reports the file (and whether it exists)
    /// and keeps the list of opened files; the host window shows them.
    /// </summary>
    public class HostItemOperations : ItemOperations
    {
        private readonly HostDte _dte;

        public HostItemOperations(HostDte dte)
        {
            _dte = dte;
        }

        /// <summary>The files opened so far, in order.</summary>
        public List<string> OpenedFiles { get; } = new List<string>();

        public Window OpenFile(string FileName, string ViewKind)
        {
            OpenedFiles.Add(FileName);
            _dte.Report("ItemOperations.OpenFile " + FileName + " (view " + ViewKind + ")" + (File.Exists(FileName) ? "" : ": no such file"));
            return new HostWindow(_dte, IntPtr.Zero, Path.GetFileName(FileName));
        }

        public DTE DTE => _dte;
        public DTE Parent => _dte;

        // Not called by the packages or the add-in:
        public vsPromptResult PromptToSave => throw new NotImplementedException();
        public Window NewFile(string Item, string Name, string ViewKind) => throw new NotImplementedException();
        public bool IsFileOpen(string FileName, string ViewKind) => throw new NotImplementedException();
        public ProjectItem AddExistingItem(string FileName) => throw new NotImplementedException();
        public ProjectItem AddNewItem(string Item, string Name) => throw new NotImplementedException();
        public Window Navigate(string URL, vsNavigateOptions Options) => throw new NotImplementedException();
    }

    /// <summary>
    /// Stands in for the IDE's event sources (EnvDTE80.Events2): the DTE, solution and debugger
    /// events, each one object that keeps its subscribers.
    /// </summary>
    public class HostEvents : Events2
    {
        public HostDteEvents HostDteEvents { get; } = new HostDteEvents();
        public HostSolutionEvents HostSolutionEvents { get; } = new HostSolutionEvents();
        public HostDebuggerEvents HostDebuggerEvents { get; } = new HostDebuggerEvents();

        public HostEvents(Action<string> report)
        {
            HostDteEvents.Report = HostSolutionEvents.Report = HostDebuggerEvents.Report = report;
        }

        public DTEEvents DTEEvents => HostDteEvents;
        public SolutionEvents SolutionEvents => HostSolutionEvents;
        public DebuggerEvents DebuggerEvents => HostDebuggerEvents;

        // Not called by the packages or the add-in:
        public object get_CommandBarEvents(object CommandBarControl) => throw new NotImplementedException();
        CommandBarEvents Events.get_CommandBarEvents(object CommandBarControl) => throw new NotImplementedException();
        public CommandEvents get_CommandEvents(string Guid, int ID) => throw new NotImplementedException();
        public SelectionEvents SelectionEvents => throw new NotImplementedException();
        public BuildEvents BuildEvents => throw new NotImplementedException();
        public WindowEvents get_WindowEvents(Window WindowFilter) => throw new NotImplementedException();
        public OutputWindowEvents get_OutputWindowEvents(string Pane) => throw new NotImplementedException();
        public FindEvents FindEvents => throw new NotImplementedException();
        public TaskListEvents get_TaskListEvents(string Filter) => throw new NotImplementedException();
        public DocumentEvents get_DocumentEvents(Document Document) => throw new NotImplementedException();
        public ProjectItemsEvents SolutionItemsEvents => throw new NotImplementedException();
        public ProjectItemsEvents MiscFilesEvents => throw new NotImplementedException();
        public TextEditorEvents get_TextEditorEvents(TextDocument TextDocumentFilter) => throw new NotImplementedException();
        public ProjectItemsEvents ProjectItemsEvents => throw new NotImplementedException();
        public ProjectsEvents ProjectsEvents => throw new NotImplementedException();
        public TextDocumentKeyPressEvents get_TextDocumentKeyPressEvents(TextDocument TextDocument) => throw new NotImplementedException();
        public CodeModelEvents get_CodeModelEvents(CodeElement Reserved) => throw new NotImplementedException();
        public WindowVisibilityEvents get_WindowVisibilityEvents(Window WindowFilter) => throw new NotImplementedException();
        public DebuggerProcessEvents DebuggerProcessEvents => throw new NotImplementedException();
        public DebuggerExpressionEvaluationEvents DebuggerExpressionEvaluationEvents => throw new NotImplementedException();
        public PublishEvents PublishEvents => throw new NotImplementedException();
        public object GetObject(string Name) => throw new NotImplementedException();
    }

    /// <summary>
    /// What the IDE's event sources share: each handler is called in turn, and one that throws is
    /// reported and stops neither the others nor the IDE.
    /// </summary>
    public abstract class HostEventSource
    {
        internal Action<string> Report = text => { };

        /// <summary>Gives the number of handlers it reached.</summary>
        internal int Raise<T>(T handlers, Action<T> call) where T : Delegate
        {
            Delegate[] list = handlers?.GetInvocationList() ?? new Delegate[0];
            foreach (T handler in list)
            {
                try
                {
                    call(handler);
                }
                catch (Exception ex)
                {
                    Report("event handler " + handler.Method.DeclaringType + "." + handler.Method.Name + " failed: " + ex);
                }
            }
            return list.Length;
        }
    }

    /// <summary>Stands in for the IDE's DTEEvents: keeps the handlers, the host raises OnBeginShutdown.</summary>
    public class HostDteEvents : HostEventSource, DTEEvents
    {
        public event _dispDTEEvents_OnStartupCompleteEventHandler OnStartupComplete;
        public event _dispDTEEvents_OnBeginShutdownEventHandler OnBeginShutdown;
        public event _dispDTEEvents_ModeChangedEventHandler ModeChanged;
        public event _dispDTEEvents_OnMacrosRuntimeResetEventHandler OnMacrosRuntimeReset;

        /// <summary>Raises OnBeginShutdown; gives the number of handlers it reached.</summary>
        public int RaiseOnBeginShutdown() => Raise(OnBeginShutdown, handler => handler());
    }
}
