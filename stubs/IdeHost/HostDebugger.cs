// Stands in for the IDE: its debugger (EnvDTE80.Debugger2) with the machine's real processes
// (full exe path, id, user), the processes it is attached to, its breakpoints and its mode
// events. Attaching is recorded and reported; no process is really debugged.
// Members that nobody calls throw NotImplementedException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using EnvDTE;
using EnvDTE80;

namespace IdeHost
{
    public class HostDebugger : Debugger2
    {
        private readonly HostDte _dte;
        private readonly HostDebuggerEvents _events;
        private readonly List<Process> _debugged = new List<Process>();
        private readonly List<Breakpoint> _breakpoints = new List<Breakpoint>();
        private dbgDebugMode _mode = dbgDebugMode.dbgDesignMode;
        private Process _currentProcess;

        public HostDebugger(HostDte dte, HostDebuggerEvents events)
        {
            _dte = dte;
            _events = events;
        }

        /// <summary>Each attach as "exe path|id|engine", in order.</summary>
        public List<string> Attaches { get; } = new List<string>();

        public dbgDebugMode CurrentMode => _mode;
        public Process CurrentProcess { get => _currentProcess; set => _currentProcess = value; }
        public DTE DTE => _dte;
        public DTE Parent => _dte;

        /// <summary>The processes running on this machine now.</summary>
        public Processes LocalProcesses
        {
            get
            {
                var list = new List<Process>();
                foreach (System.Diagnostics.Process p in System.Diagnostics.Process.GetProcesses())
                {
                    string path;
                    try
                    {
                        path = p.MainModule.FileName;
                    }
                    catch (Exception)
                    {
                        continue; // gone, or not readable by this user
                    }
                    if (!Path.IsPathRooted(path))
                        continue; // a kernel thread: no executable
                    list.Add(new HostProcess(this, path, p.Id, LocalUsers.OwnerOf(p.Id)));
                }
                return new HostProcesses(this, list);
            }
        }

        public Processes DebuggedProcesses => new HostProcesses(this, _debugged.ToList());
        public Breakpoints Breakpoints => new HostBreakpoints(this, _breakpoints, _breakpoints);

        /// <summary>What the debug session does when a process is attached: it is debugged from now on.</summary>
        internal void Attached(HostProcess process, object engines)
        {
            if (_debugged.Any(p => p.ProcessID == process.ProcessID))
                throw new COMException("process " + process.ProcessID + " is already being debugged");
            string engine = DescribeEngines(engines);
            Attaches.Add(process.Name + "|" + process.ProcessID + "|" + engine);
            _debugged.Add(process);
            _dte.Report("Attach2: " + process.Name + " (id " + process.ProcessID + ", " + process.UserName + ") with engine " + engine);
            if (_mode == dbgDebugMode.dbgDesignMode)
                EnterRunMode(dbgEventReason.dbgEventReasonAttachProgram);
            _currentProcess = process;
            _events.RaiseOnContextChanged(process);
        }

        private static string DescribeEngines(object engines)
        {
            if (engines is string s)
                return s;
            if (engines is Engine e)
                return e.Name + " " + e.ID;
            if (engines is IEnumerable list)
                return string.Join(", ", list.Cast<object>().Select(DescribeEngines));
            return engines == null ? "(none)" : engines.ToString();
        }

        /// <summary>A debug session starts or goes on (Debug menu: Run).</summary>
        public void EnterRunMode(dbgEventReason reason = dbgEventReason.dbgEventReasonGo)
        {
            _mode = dbgDebugMode.dbgRunMode;
            _dte.Report("debugger: run mode (" + reason + ")");
            _events.RaiseOnEnterRunMode(reason);
        }

        /// <summary>The debug session ends (Debug menu: Stop): no process is debugged any more.</summary>
        public void EnterDesignMode()
        {
            _debugged.Clear();
            _currentProcess = null;
            _mode = dbgDebugMode.dbgDesignMode;
            _dte.Report("debugger: design mode");
            _events.RaiseOnEnterDesignMode(dbgEventReason.dbgEventReasonStopDebugging);
        }

        /// <summary>Break all: the debugged processes stop at once.</summary>
        public void Break(bool WaitForBreakMode)
        {
            _mode = dbgDebugMode.dbgBreakMode;
            _dte.Report("debugger: break mode (Debugger.Break)");
            _events.RaiseOnEnterBreakMode(dbgEventReason.dbgEventReasonUserBreak);
        }

        internal void Report(string text) => _dte.Report(text);

        // Not called by the packages or the add-in:
        public Languages Languages => throw new NotImplementedException();
        public EnvDTE.Program CurrentProgram { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public Thread CurrentThread { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public StackFrame CurrentStackFrame { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public bool HexDisplayMode { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public bool HexInputMode { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public dbgEventReason LastBreakReason => throw new NotImplementedException();
        public Breakpoint BreakpointLastHit => throw new NotImplementedException();
        public Breakpoints AllBreakpointsLastHit => throw new NotImplementedException();
        public Transports Transports => throw new NotImplementedException();
        public Expression GetExpression(string ExpressionText, bool UseAutoExpandRules, int Timeout) => throw new NotImplementedException();
        public void DetachAll() => throw new NotImplementedException();
        public void StepInto(bool WaitForBreakOrEnd) => throw new NotImplementedException();
        public void StepOver(bool WaitForBreakOrEnd) => throw new NotImplementedException();
        public void StepOut(bool WaitForBreakOrEnd) => throw new NotImplementedException();
        public void Go(bool WaitForBreakOrEnd) => throw new NotImplementedException();
        public void Stop(bool WaitForDesignMode) => throw new NotImplementedException();
        public void SetNextStatement() => throw new NotImplementedException();
        public void RunToCursor(bool WaitForBreakOrEnd) => throw new NotImplementedException();
        public void ExecuteStatement(string Statement, int Timeout, bool TreatAsExpression) => throw new NotImplementedException();
        public void TerminateAll() => throw new NotImplementedException();
        public void WriteMinidump(string FileName, dbgMinidumpOption Option) => throw new NotImplementedException();
        public Processes GetProcesses(Transport pTransport, string TransportQualifier) => throw new NotImplementedException();
        public Expression GetExpression2(string ExpressionText, bool UseAutoExpandRules, bool TreatAsStatement, int Timeout) => throw new NotImplementedException();
    }

    /// <summary>Stands in for a process as the IDE's debugger lists it (EnvDTE80.Process2).</summary>
    public class HostProcess : Process2
    {
        private readonly HostDebugger _debugger;

        public HostProcess(HostDebugger debugger, string name, int id, string userName)
        {
            _debugger = debugger;
            Name = name;
            ProcessID = id;
            UserName = userName;
        }

        /// <summary>The full path of the process's executable.</summary>
        public string Name { get; }
        public int ProcessID { get; }
        /// <summary>The owner, as DOMAIN\user.</summary>
        public string UserName { get; }
        public bool IsBeingDebugged => _debugger.DebuggedProcesses.Cast<Process>().Any(p => p.ProcessID == ProcessID);
        public Debugger Parent => _debugger;
        public DTE DTE => _debugger.DTE;

        public void Attach2(object Engines) => _debugger.Attached(this, Engines);

        // Not called by the packages or the add-in:
        public Programs Programs => throw new NotImplementedException();
        public Processes Collection => throw new NotImplementedException();
        public Transport Transport => throw new NotImplementedException();
        public string TransportQualifier => throw new NotImplementedException();
        public Threads Threads => throw new NotImplementedException();
        public void Attach() => throw new NotImplementedException();
        public void Detach(bool WaitForBreakOrEnd) => throw new NotImplementedException();
        public void Break(bool WaitForBreakMode) => throw new NotImplementedException();
        public void Terminate(bool WaitForBreakOrEnd) => throw new NotImplementedException();
    }

    /// <summary>Stands in for the IDE's process collections (EnvDTE.Processes): a fixed list, Item counts from 1.</summary>
    public class HostProcesses : Processes
    {
        private readonly HostDebugger _debugger;
        private readonly List<Process> _list;

        public HostProcesses(HostDebugger debugger, List<Process> list)
        {
            _debugger = debugger;
            _list = list;
        }

        public int Count => _list.Count;
        public Process Item(object index) => index is string name ? _list.First(p => p.Name == name) : _list[Convert.ToInt32(index) - 1];
        public IEnumerator GetEnumerator() => _list.GetEnumerator();
        public DTE DTE => _debugger.DTE;
        public Debugger Parent => _debugger;
    }

    /// <summary>
    /// Stands in for the IDE's breakpoint collections (EnvDTE.Breakpoints): the debugger's list,
    /// or the ones an Add just made. Add keeps the new breakpoint in the debugger's list.
    /// </summary>
    public class HostBreakpoints : Breakpoints
    {
        private readonly HostDebugger _debugger;
        private readonly List<Breakpoint> _all;
        private readonly List<Breakpoint> _list;

        public HostBreakpoints(HostDebugger debugger, List<Breakpoint> all, List<Breakpoint> list)
        {
            _debugger = debugger;
            _all = all;
            _list = list;
        }

        public int Count => _list.Count;
        public Breakpoint Item(object index) => index is string name ? _list.First(b => b.Name == name) : _list[Convert.ToInt32(index) - 1];
        public IEnumerator GetEnumerator() => _list.ToList().GetEnumerator();
        public DTE DTE => _debugger.DTE;
        public Debugger Parent => _debugger;

        public Breakpoints Add(string Function, string File, int Line, int Column, string Condition, dbgBreakpointConditionType ConditionType,
            string Language, string Data, int DataCount, string Address, int HitCount, dbgHitCountType HitCountType)
        {
            var breakpoint = new HostBreakpoint(_debugger, _all, Function, File, Line, Column, Condition);
            _all.Add(breakpoint);
            _debugger.Report("breakpoint added: " + (File != "" ? File + ":" + Line : Function) + (Condition != "" ? " when " + Condition : ""));
            return new HostBreakpoints(_debugger, _all, new List<Breakpoint> { breakpoint });
        }
    }

    /// <summary>Stands in for an IDE breakpoint (EnvDTE.Breakpoint): where it is, and Delete.</summary>
    public class HostBreakpoint : Breakpoint
    {
        private readonly HostDebugger _debugger;
        private readonly List<Breakpoint> _all;

        public HostBreakpoint(HostDebugger debugger, List<Breakpoint> all, string function, string file, int line, int column, string condition)
        {
            _debugger = debugger;
            _all = all;
            FunctionName = function;
            File = file;
            FileLine = line;
            FileColumn = column;
            Condition = condition;
            Name = file != "" ? Path.GetFileName(file) + ", line " + line : function;
        }

        public string Name { get; set; }
        public string FunctionName { get; }
        public string File { get; }
        public int FileLine { get; }
        public int FileColumn { get; }
        public string Condition { get; }
        public DTE DTE => _debugger.DTE;

        public void Delete()
        {
            _all.Remove(this);
            _debugger.Report("breakpoint deleted: " + (File != "" ? File + ":" + FileLine : FunctionName));
        }

        // Not called by the packages or the add-in:
        public dbgBreakpointType Type => throw new NotImplementedException();
        public dbgBreakpointLocationType LocationType => throw new NotImplementedException();
        public int FunctionLineOffset => throw new NotImplementedException();
        public int FunctionColumnOffset => throw new NotImplementedException();
        public dbgBreakpointConditionType ConditionType => throw new NotImplementedException();
        public string Language => throw new NotImplementedException();
        public dbgHitCountType HitCountType => throw new NotImplementedException();
        public int HitCountTarget => throw new NotImplementedException();
        public bool Enabled { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string Tag { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public int CurrentHits => throw new NotImplementedException();
        public EnvDTE.Program Program => throw new NotImplementedException();
        public Breakpoint Parent => throw new NotImplementedException();
        public Breakpoints Collection => throw new NotImplementedException();
        public Breakpoints Children => throw new NotImplementedException();
        public void ResetHitCount() => throw new NotImplementedException();
    }

    /// <summary>Stands in for the IDE's DebuggerEvents: keeps the handlers, HostDebugger raises them.</summary>
    public class HostDebuggerEvents : HostEventSource, DebuggerEvents
    {
        public event _dispDebuggerEvents_OnEnterRunModeEventHandler OnEnterRunMode;
        public event _dispDebuggerEvents_OnEnterDesignModeEventHandler OnEnterDesignMode;
        public event _dispDebuggerEvents_OnEnterBreakModeEventHandler OnEnterBreakMode;
        public event _dispDebuggerEvents_OnExceptionThrownEventHandler OnExceptionThrown;
        public event _dispDebuggerEvents_OnExceptionNotHandledEventHandler OnExceptionNotHandled;
        public event _dispDebuggerEvents_OnContextChangedEventHandler OnContextChanged;

        internal void RaiseOnEnterRunMode(dbgEventReason reason) => Raise(OnEnterRunMode, handler => handler(reason));
        internal void RaiseOnEnterDesignMode(dbgEventReason reason) => Raise(OnEnterDesignMode, handler => handler(reason));
        internal void RaiseOnContextChanged(Process process) => Raise(OnContextChanged, handler => handler(process, null, null, null));

        internal void RaiseOnEnterBreakMode(dbgEventReason reason)
        {
            dbgExecutionAction action = dbgExecutionAction.dbgExecutionActionDefault;
            Raise(OnEnterBreakMode, handler => handler(reason, ref action));
        }
    }

    /// <summary>Who owns a process of this machine, as DOMAIN\user (read from /proc and /etc/passwd).</summary>
    static class LocalUsers
    {
        public static string OwnerOf(int pid)
        {
            try
            {
                string uid = System.IO.File.ReadAllLines("/proc/" + pid + "/status")
                    .First(l => l.StartsWith("Uid:")).Split(new[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries)[1];
                string user = System.IO.File.ReadAllLines("/etc/passwd").Select(l => l.Split(':'))
                    .Where(f => f.Length > 2 && f[2] == uid).Select(f => f[0]).FirstOrDefault() ?? uid;
                return Environment.UserDomainName + "\\" + user;
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
