using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Windows.Forms;
using EnvDTE;
using EnvDTE80;

namespace ValraBex
{
    /// <summary>
    /// The add-in's start: the IDE packages create it by name and call it through dynamic. It
    /// connects the settings to the IDE, follows the solution and the debugger, and runs the three
    /// menu commands.
    /// </summary>
    public class Addin
    {
        private SolutionEvents solutionEvents;
        private DebuggerEvents debuggerEvents;

        /// <summary>
        /// The connect mode is taken as object, since each package passes its own enum type.
        /// </summary>
        public void OnConnection(object application, object connectMode, object addInInst, ref Array custom)
        {
            Settings.Dte = (DTE2)application;
            Settings.OwnerWindow = new WindowProxy((IntPtr)Settings.Dte.MainWindow.HWnd);
            Util.Log_setModuleName(Path.GetFileNameWithoutExtension(typeof(Addin).Assembly.Location));
            Settings.SetSolution(Settings.Dte.Solution.FullName);

            // The event objects are kept in fields so their sources stay referenced.
            solutionEvents = Settings.Dte.Events.SolutionEvents;
            solutionEvents.Opened += OnSolutionChanged;
            solutionEvents.AfterClosing += OnSolutionChanged;
            solutionEvents.Renamed += OnSolutionRenamed;
            debuggerEvents = Settings.Dte.Events.DebuggerEvents;
            debuggerEvents.OnEnterRunMode += OnDebuggerModeChanged;
            debuggerEvents.OnEnterDesignMode += OnDebuggerModeChanged;
            debuggerEvents.OnEnterBreakMode += OnDebuggerBreakMode;
            debuggerEvents.OnContextChanged += OnDebuggerContextChanged;
        }

        public void OnStartupComplete(ref Array custom)
        {
            Settings.CheckTrial(false, true);
            Settings.SendUpdate(true, true);
        }

        public void OnBeginShutdown(ref Array custom)
        {
            Disconnect();
        }

        public void OnDisconnection(object disconnectMode, ref Array custom)
        {
            Disconnect();
        }

        /// <summary>
        /// Runs once: the later of the two shutdown calls finds the events already unhooked.
        /// </summary>
        private void Disconnect()
        {
            if (solutionEvents == null) return;
            Settings.SendEmptyUpdate();
            solutionEvents.Opened -= OnSolutionChanged;
            solutionEvents.AfterClosing -= OnSolutionChanged;
            solutionEvents.Renamed -= OnSolutionRenamed;
            debuggerEvents.OnEnterRunMode -= OnDebuggerModeChanged;
            debuggerEvents.OnEnterDesignMode -= OnDebuggerModeChanged;
            debuggerEvents.OnEnterBreakMode -= OnDebuggerBreakMode;
            debuggerEvents.OnContextChanged -= OnDebuggerContextChanged;
            solutionEvents = null;
            debuggerEvents = null;
        }

        public void QueryStatus(string commandName, vsCommandStatusTextWanted neededText, ref vsCommandStatus status, ref object commandText)
        {
            if (commandName == "Addin.Configure" || commandName == "Addin.AttachNow" || commandName == "Addin.EnableDisable")
            {
                status = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled;
                if (commandName == "Addin.EnableDisable" && Settings.CurrentSolutionSettings.addinEnabled) status |= vsCommandStatus.vsCommandStatusLatched;
            }
        }

        public void Exec(string commandName, vsCommandExecOption executeOption, ref object variantIn, ref object variantOut, ref bool handled)
        {
            handled = true;
            switch (commandName)
            {
                case "Addin.Configure":
                    using (OptionsForm dialog = new OptionsForm()) dialog.ShowDialog(Settings.OwnerWindow);
                    break;
                case "Addin.EnableDisable":
                    // The file is reloaded first so that changes saved by other instances survive.
                    Settings.Load();
                    Settings.CurrentSolutionSettings.addinEnabled = !Settings.CurrentSolutionSettings.addinEnabled;
                    Settings.Save();
                    break;
                case "Addin.AttachNow":
                    if (Settings.CheckTrial(false, false)) AttachNow();
                    break;
                default:
                    handled = false;
                    break;
            }
        }

        /// <summary>
        /// Attaches to each running process, not debugged yet, that an enabled rule of the current
        /// solution matches, under the rule's child-debugging mode and condition.
        /// </summary>
        private void AttachNow()
        {
            Debugger2 debugger = (Debugger2)Settings.Dte.Debugger;
            bool attached = false;
            Dictionary<int, int> debugged = DebuggedIds();
            foreach (Process2 process in debugger.LocalProcesses)
            {
                if (debugged.ContainsKey(process.ProcessID)) continue;
                foreach (_ExeSettings es in Settings.FindExeSettings(process.Name))
                {
                    if (es.childDebugging == ChildDebugging.NoDuplicates && es.isMatch(debugger.DebuggedProcesses)) continue;
                    if (!MeetsRule(es, process, debugged)) continue;
                    try
                    {
                        process.Attach2(Settings.DebuggerTypeToEngine(es.debuggerType));
                        debugged[process.ProcessID] = process.ProcessID;
                        attached = true;
                        if (es.onAttachAction == OnAttachAction.Break) debugger.Break(false);
                    }
                    catch (Exception ex)
                    {
                        Util.Log_writeLog(Util.LogLevel.ERR, "%s: %s", process.Name, ex.Message);
                        if (!Settings.SuppressAllAttachErrors && !Settings.SuppressedAttachErrors.Contains(ex.Message))
                        {
                            MessageBox.Show(Settings.OwnerWindow, ex.Message, Consts.Title, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                    }
                    break;
                }
            }
            if (attached) Util.FlashMainWindow();
        }

        private static Dictionary<int, int> DebuggedIds()
        {
            Dictionary<int, int> ids = new Dictionary<int, int>();
            if (Settings.Dte.Debugger.DebuggedProcesses != null)
            {
                foreach (Process process in Settings.Dte.Debugger.DebuggedProcesses) ids[process.ProcessID] = process.ProcessID;
            }
            return ids;
        }

        /// <summary>
        /// Children and Grandchildren need a debugged parent or grandparent; a condition needs its
        /// non-empty fields met. Windows is asked for the process details only when the rule needs
        /// them.
        /// </summary>
        private static bool MeetsRule(_ExeSettings es, Process2 process, Dictionary<int, int> debugged)
        {
            bool needsAncestors = es.childDebugging == ChildDebugging.Children || es.childDebugging == ChildDebugging.Grandchildren;
            _Condition condition = es.condition;
            if (!needsAncestors && condition.isEmpty()) return true;
            try
            {
                int parentId;
                string commandLine = ProcessDetails(process.ProcessID, out parentId);
                if (needsAncestors)
                {
                    Dictionary<int, int> ancestors = new Dictionary<int, int>();
                    ancestors[parentId] = parentId;
                    if (es.childDebugging == ChildDebugging.Grandchildren)
                    {
                        int grandparentId;
                        ProcessDetails(parentId, out grandparentId);
                        ancestors[grandparentId] = grandparentId;
                    }
                    if (!Util.HaveCommonKey(ancestors, debugged)) return false;
                }
                if (!Contains(commandLine, condition.commandLine) || !Contains(commandLine, condition.w3wpAppPool) || !Contains(commandLine, condition.iisexpressAppPool) || !Contains(commandLine, condition.iisexpressWebSite)) return false;
                if (condition.username != "" && !process.UserName.EndsWith(condition.username, StringComparison.OrdinalIgnoreCase)) return false;
                if (condition.caption != "" && !Contains(System.Diagnostics.Process.GetProcessById(process.ProcessID).MainWindowTitle, condition.caption)) return false;
                return true;
            }
            catch (Exception ex)
            {
                Util.Log_writeLog(Util.LogLevel.ERR, "%s: %s", process.Name, ex.Message);
                return false;
            }
        }

        private static bool Contains(string text, string part)
        {
            return part == "" || (text ?? "").IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// The command line and parent id of a process, from Windows' own process information.
        /// </summary>
        private static string ProcessDetails(int processId, out int parentId)
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT CommandLine, ParentProcessId FROM Win32_Process WHERE ProcessId = " + processId))
            {
                foreach (ManagementObject found in searcher.Get())
                {
                    parentId = (int)(uint)found["ParentProcessId"];
                    return (string)found["CommandLine"];
                }
            }
            parentId = 0;
            return "";
        }

        private void OnSolutionChanged()
        {
            Settings.SetSolution(Settings.Dte.Solution.FullName);
        }

        private void OnSolutionRenamed(string oldName)
        {
            Settings.RenameSolution(Settings.Dte.Solution.FullName);
        }

        private void OnDebuggerModeChanged(dbgEventReason reason)
        {
            Settings.SendUpdate(true, false);
        }

        private void OnDebuggerBreakMode(dbgEventReason reason, ref dbgExecutionAction executionAction)
        {
            Settings.SendUpdate(true, false);
        }

        private void OnDebuggerContextChanged(Process newProcess, Program newProgram, Thread newThread, StackFrame newStackFrame)
        {
            Settings.SendUpdate(true, false);
        }
    }
}
