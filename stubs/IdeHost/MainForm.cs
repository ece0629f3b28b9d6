// Stands in for the IDE: its main window. File menu for the solution, Tools menu with the
// package's three commands (check marks from their BeforeQueryStatus), Debug menu for the
// debugger's mode; the list shows what the stand-in reports. Closing it raises
// DTEEvents.OnBeginShutdown. Command-line steps run here once the package is loaded.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell;

namespace IdeHost
{
    public class MainForm : Form
    {
        private readonly string _packageName;
        private readonly Queue<KeyValuePair<string, string>> _steps;
        private readonly bool _closeDialogs;
        private readonly HostDte _dte;
        private readonly ListBox _log = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        private readonly ToolStripMenuItem _toolsMenu = new ToolStripMenuItem("&Tools");
        private PackageHost _host;
        private bool _shutdown;

        public MainForm(string packageName, IEnumerable<KeyValuePair<string, string>> steps, bool closeDialogs)
        {
            _packageName = packageName;
            _steps = new Queue<KeyValuePair<string, string>>(steps);
            _closeDialogs = closeDialogs;
            Text = "IdeHost (stands in for the IDE) - " + packageName;
            // Wide and tall enough that the add-in's options dialog, centred on it, is whole on a
            // 1280 x 900 screen.
            Width = 1100;
            Height = 640;

            var menu = new MenuStrip();
            var fileMenu = new ToolStripMenuItem("&File");
            fileMenu.DropDownItems.Add("&Open Solution...", null, (s, e) => PickSolution(false));
            fileMenu.DropDownItems.Add("&Close Solution", null, (s, e) => _dte.HostSolution.Close(false));
            fileMenu.DropDownItems.Add("Save Solution &As...", null, (s, e) => PickSolution(true));
            fileMenu.DropDownItems.Add("E&xit", null, (s, e) => Close());
            _toolsMenu.DropDownOpening += (s, e) => FillToolsMenu();
            _toolsMenu.DropDownItems.Add("(loading)");
            var debugMenu = new ToolStripMenuItem("&Debug");
            debugMenu.DropDownItems.Add("&Run (enter run mode)", null, (s, e) => _dte.HostDebugger.EnterRunMode());
            debugMenu.DropDownItems.Add("&Break All", null, (s, e) => _dte.HostDebugger.Break(false));
            debugMenu.DropDownItems.Add("&Stop (enter design mode)", null, (s, e) => _dte.HostDebugger.EnterDesignMode());
            menu.Items.AddRange(new ToolStripItem[] { fileMenu, _toolsMenu, debugMenu });
            Controls.Add(_log);
            Controls.Add(menu);
            MainMenuStrip = menu;

            _dte = new HostDte(Handle);
            _dte.Reported += text =>
            {
                if (InvokeRequired)
                    BeginInvoke((Action)(() => _log.Items.Add(text)));
                else
                    _log.Items.Add(text);
            };
            Application.ThreadException += (s, e) => _dte.Report("unhandled exception: " + e.Exception);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (_closeDialogs)
            {
                var timer = new System.Windows.Forms.Timer { Interval = 300 };
                timer.Tick += (s, a) => CloseDialogs();
                timer.Start();
            }
            // The IDE loads the package in the background once it is up (ProvideAutoLoad).
            _dte.Report("stands in for the IDE; install folder value " + InstallFolder.KeyPath + "\\" + InstallFolder.ValueName + ": "
                + (Microsoft.Win32.Registry.CurrentUser.OpenSubKey(InstallFolder.KeyPath)?.GetValue(InstallFolder.ValueName) ?? "(none)"));
            try
            {
                _host = new PackageHost(_packageName, _dte, SynchronizationContext.Current);
            }
            catch (Exception ex)
            {
                _dte.Report("loading the package failed: " + ex);
            }
            BeginInvoke((Action)RunNextStep);
        }

        /// <summary>Runs the command-line steps one by one, each from the message loop.</summary>
        private void RunNextStep()
        {
            if (_steps.Count == 0)
                return;
            KeyValuePair<string, string> step = _steps.Dequeue();
            _dte.Report("step: " + step.Key + (step.Value != null ? " " + step.Value : ""));
            switch (step.Key)
            {
                case "--solution": _dte.HostSolution.Open(step.Value); break;
                case "--close-solution": _dte.HostSolution.Close(false); break;
                case "--rename-solution": _dte.HostSolution.SaveAs(step.Value); break;
                case "--exec": Exec(PackageHost.Commands[step.Value]); break;
                case "--debug":
                    if (step.Value == "run") _dte.HostDebugger.EnterRunMode();
                    else if (step.Value == "break") _dte.HostDebugger.Break(false);
                    else _dte.HostDebugger.EnterDesignMode();
                    break;
                case "--exit": Close(); return;
            }
            BeginInvoke((Action)RunNextStep);
        }

        private void Exec(int id)
        {
            if (_host == null)
                _dte.Report("no package loaded");
            else
                _host.Exec(id);
        }

        /// <summary>The package's commands, each with the state its BeforeQueryStatus gives now.</summary>
        private void FillToolsMenu()
        {
            _toolsMenu.DropDownItems.Clear();
            foreach (int id in PackageHost.Labels.Keys)
            {
                var item = new ToolStripMenuItem(PackageHost.Labels[id]);
                OleMenuCommand command = _host?.FindCommand(id);
                if (_host != null && _host.QueryStatus(command))
                {
                    item.Enabled = command.Enabled;
                    item.Visible = command.Visible;
                    item.Checked = command.Checked;
                }
                else
                {
                    item.Enabled = false;
                }
                int commandId = id;
                item.Click += (s, e) => Exec(commandId);
                _toolsMenu.DropDownItems.Add(item);
            }
        }

        private void PickSolution(bool saveAs)
        {
            using (FileDialog dialog = saveAs ? (FileDialog)new SaveFileDialog() : new OpenFileDialog())
            {
                dialog.Filter = "Solution files (*.sln)|*.sln|All files (*.*)|*.*";
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                if (saveAs)
                    _dte.HostSolution.SaveAs(dialog.FileName);
                else
                    _dte.HostSolution.Open(dialog.FileName);
            }
        }

        /// <summary>
        /// --close-dialogs: a scripted run has nobody to answer dialogs, so each modal window that
        /// opens (a message box, the add-in's dialogs) is reported with its texts and closed.
        /// </summary>
        private void CloseDialogs()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (form == this || !form.Visible || !form.Modal)
                    continue;
                var texts = new List<string>();
                // Mono's message box draws its text itself and keeps it in this field.
                if (form.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)?.GetValue(form) is string message)
                    texts.Add(message);
                CollectTexts(form, texts);
                _dte.Report("dialog \"" + form.Text + "\" closed by --close-dialogs: " + string.Join(" | ", texts));
                form.Close();
            }
        }

        private static void CollectTexts(Control control, List<string> texts)
        {
            foreach (Control child in control.Controls)
            {
                if (child is Label && child.Text != "")
                    texts.Add(child.Text);
                CollectTexts(child, texts);
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (!e.Cancel && !_shutdown)
            {
                _shutdown = true;
                _dte.BeginShutdown();
            }
        }
    }
}
