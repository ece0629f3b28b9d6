// Stands in for the IDE: its open solution (EnvDTE.Solution) and the solution events
// (EnvDTE.SolutionEvents). A solution is only a path here: opening, closing and renaming change
// FullName and raise Opened, BeforeClosing/AfterClosing and Renamed as the IDE does.
// Members that nobody calls throw NotImplementedException.
using System;
using System.Collections;
using System.IO;
using EnvDTE;

namespace IdeHost
{
    public class HostSolution : Solution
    {
        private readonly HostDte _dte;
        private readonly HostSolutionEvents _events;
        private string _fullName = "";

        public HostSolution(HostDte dte, HostSolutionEvents events)
        {
            _dte = dte;
            _events = events;
        }

        /// <summary>The solution file's full path, or "" while no solution is open (as in the IDE).</summary>
        public string FullName => _fullName;
        public string FileName => _fullName;
        public bool IsOpen => _fullName != "";
        public DTE DTE => _dte;
        public DTE Parent => _dte;

        /// <summary>Closes the open solution, if any, then opens the given one and raises Opened.</summary>
        public void Open(string FileName)
        {
            Close(false);
            _fullName = Path.GetFullPath(FileName);
            _dte.Report("solution opened: " + _fullName);
            _events.RaiseOpened();
        }

        /// <summary>Raises BeforeClosing, forgets the solution, raises AfterClosing.</summary>
        public void Close(bool SaveFirst)
        {
            if (!IsOpen)
                return;
            _events.RaiseBeforeClosing();
            _dte.Report("solution closed: " + _fullName);
            _fullName = "";
            _events.RaiseAfterClosing();
        }

        /// <summary>Saves the open solution under a new name: FullName changes and Renamed gets the old one.</summary>
        public void SaveAs(string FileName)
        {
            string oldName = _fullName;
            _fullName = Path.GetFullPath(FileName);
            _dte.Report("solution renamed: " + oldName + " -> " + _fullName);
            _events.RaiseRenamed(oldName);
        }

        // Not called by the packages or the add-in:
        public IEnumerator GetEnumerator() => throw new NotImplementedException();
        public int Count => throw new NotImplementedException();
        public Properties Properties => throw new NotImplementedException();
        public bool IsDirty { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string get_TemplatePath(string ProjectType) => throw new NotImplementedException();
        public bool Saved { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public Globals Globals => throw new NotImplementedException();
#pragma warning disable CS0618 // obsolete in EnvDTE, still part of the interface
        public AddIns AddIns => throw new NotImplementedException();
#pragma warning restore CS0618
        public object get_Extender(string ExtenderName) => throw new NotImplementedException();
        public object ExtenderNames => throw new NotImplementedException();
        public string ExtenderCATID => throw new NotImplementedException();
        public SolutionBuild SolutionBuild => throw new NotImplementedException();
        public Projects Projects => throw new NotImplementedException();
        public Project Item(object index) => throw new NotImplementedException();
        public Project AddFromTemplate(string FileName, string Destination, string ProjectName, bool Exclusive) => throw new NotImplementedException();
        public Project AddFromFile(string FileName, bool Exclusive) => throw new NotImplementedException();
        public void Remove(Project proj) => throw new NotImplementedException();
        public void Create(string Destination, string Name) => throw new NotImplementedException();
        public ProjectItem FindProjectItem(string FileName) => throw new NotImplementedException();
        public string ProjectItemsTemplatePath(string ProjectKind) => throw new NotImplementedException();
    }

    /// <summary>Stands in for the IDE's SolutionEvents: keeps the handlers, HostSolution raises them.</summary>
    public class HostSolutionEvents : HostEventSource, SolutionEvents
    {
        public event _dispSolutionEvents_OpenedEventHandler Opened;
        public event _dispSolutionEvents_BeforeClosingEventHandler BeforeClosing;
        public event _dispSolutionEvents_AfterClosingEventHandler AfterClosing;
        public event _dispSolutionEvents_QueryCloseSolutionEventHandler QueryCloseSolution;
        public event _dispSolutionEvents_RenamedEventHandler Renamed;
        public event _dispSolutionEvents_ProjectAddedEventHandler ProjectAdded;
        public event _dispSolutionEvents_ProjectRemovedEventHandler ProjectRemoved;
        public event _dispSolutionEvents_ProjectRenamedEventHandler ProjectRenamed;

        internal void RaiseOpened() => Raise(Opened, handler => handler());
        internal void RaiseBeforeClosing() => Raise(BeforeClosing, handler => handler());
        internal void RaiseAfterClosing() => Raise(AfterClosing, handler => handler());
        internal void RaiseRenamed(string oldName) => Raise(Renamed, handler => handler(oldName));
    }
}
