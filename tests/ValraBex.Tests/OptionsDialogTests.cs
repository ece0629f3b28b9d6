using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using ComponentOwl.BetterListView;
using ValraBex;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace ValraBex.Tests
{
    /// <summary>
    /// The options dialog's list of rules, driven during its modal loop as a user would: its
    /// buttons, the list's keys and mouse, and the list's own label editors.
    /// </summary>
    [Collection("IDE")]
    public class OptionsDialogTests
    {
        /// <summary>Selects a new solution holding rules with these names, all Native.</summary>
        static void NewSolution(params string[] names)
        {
            TestHost.NewDte();
            Settings.SetSolution("/solutions/" + Guid.NewGuid() + "/o.sln");
            foreach (string name in names) Settings.CurrentSolutionSettings.exes.Add(new _ExeSettings { name = name });
            Settings.Save();
        }

        /// <summary>
        /// Shows the dialog and runs the script on its list once it is up; the script ends with a
        /// button that closes the dialog. Each dialog opened over it meanwhile is handed to the
        /// answer (by default closed) and kept in Answered. A failure closes the dialog and is
        /// thrown here.
        /// </summary>
        static void Drive(Action<OptionsForm, BetterListView> script, Action<Form> answer = null)
        {
            Exception failure = null;
            Answered.Clear();
            using (OptionsForm dialog = new OptionsForm())
            using (Timer timer = new Timer { Interval = 50 })
            using (Timer answerer = new Timer { Interval = 50 })
            {
                timer.Tick += (sender, e) =>
                {
                    timer.Stop();
                    try { script(dialog, Field<BetterListView>(dialog, "exeListView")); }
                    catch (Exception ex) { failure = ex; dialog.Close(); }
                };
                answerer.Tick += (sender, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f != dialog && !Answered.Contains(f)).ToArray())
                    {
                        Answered.Add(form);
                        try { (answer ?? (f => f.Close()))(form); }
                        catch (Exception ex) { failure = ex; form.Close(); dialog.Close(); }
                    }
                };
                timer.Start();
                answerer.Start();
                dialog.ShowDialog();
            }
            if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
        }

        static readonly List<Form> Answered = new List<Form>();

        /// <summary>Lets the dialog's own timers run until done holds.</summary>
        static void Until(Func<bool> done)
        {
            for (int i = 0; i < 200 && !done(); i++)
            {
                Thread.Sleep(10);
                Application.DoEvents();
            }
            Assert.True(done());
        }

        /// <summary>Opens the first row's column editor, picks an entry and presses Enter.</summary>
        static void Choose(BetterListView list, int column, Func<ComboBox, int> entry)
        {
            list.BeginEdit(list.Items[0].SubItems[column]);
            BetterListViewComboBoxEmbeddedControl dropDown = list.Controls.OfType<BetterListViewComboBoxEmbeddedControl>().Single();
            dropDown.SelectedIndex = entry(dropDown);
            Press(dropDown, Keys.Enter);
        }

        static T Field<T>(Form form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        static void Handler(Control control, string name, EventArgs e)
        {
            typeof(Control).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
        }

        static void Press(Control control, Keys key) => Handler(control, "OnKeyDown", new KeyEventArgs(key));

        static string[] StoredNames()
        {
            Settings.Load();
            return Settings.CurrentSolutionSettings.exes.Select(rule => rule.name).ToArray();
        }

        [Fact]
        public void AddAndDoubleClickOnEmptySpaceAddARowAndEditItsName()
        {
            NewSolution("first.exe");
            int from = TestHost.ServiceLineCount;
            Drive((dialog, list) =>
            {
                Field<Button>(dialog, "addButton").PerformClick();
                BetterListViewTextBoxEmbeddedControl editor = list.Controls.OfType<BetterListViewTextBoxEmbeddedControl>().Single();
                Assert.Same(list.Items[1], Assert.Single(list.SelectedItems));
                editor.Text = "second.exe";
                Press(editor, Keys.Enter);

                MouseEventArgs empty = new MouseEventArgs(MouseButtons.Left, 1, list.Width / 2, list.Height - 20, 0);
                Handler(list, "OnMouseDown", empty);
                Handler(list, "OnMouseUp", empty);
                Handler(list, "OnDoubleClick", empty);
                editor = list.Controls.OfType<BetterListViewTextBoxEmbeddedControl>().Single();
                Assert.Same(list.Items[2], Assert.Single(list.SelectedItems));
                editor.Text = "third.exe";
                Press(editor, Keys.Enter);

                Field<Button>(dialog, "okButton").PerformClick();
            });
            Assert.Equal(new[] { "first.exe", "second.exe", "third.exe" }, StoredNames());
            TestHost.WaitForService(from, "3 exe(s)");
        }

        [Fact]
        public void ARefusedNameShowsTheMessageAndReopensTheEditor()
        {
            NewSolution("app.exe");
            Drive((dialog, list) =>
            {
                list.Items[0].BeginEdit();
                BetterListViewTextBoxEmbeddedControl editor = list.Controls.OfType<BetterListViewTextBoxEmbeddedControl>().Single();
                editor.Text = "";
                Press(editor, Keys.Enter);
                Assert.Single(Answered);
                Until(() => list.Controls.OfType<BetterListViewTextBoxEmbeddedControl>().Any());
                editor = list.Controls.OfType<BetterListViewTextBoxEmbeddedControl>().Single();
                editor.Text = "fixed.exe";
                Press(editor, Keys.Enter);
                Field<Button>(dialog, "okButton").PerformClick();
            });
            Assert.Equal(new[] { "fixed.exe" }, StoredNames());
        }

        [Fact]
        public void ColumnsAreEditedThroughTheirDropDownListsAndBreakNeedsNative()
        {
            NewSolution("app.exe");
            string managed = Settings.DebuggerTypeToString(DebuggerType.Managed);
            string breakText = Settings.OnAttachActionToString(OnAttachAction.Break);
            Drive((dialog, list) =>
            {
                Choose(list, 1, dropDown => dropDown.FindStringExact(managed));
                Assert.Equal(managed, list.Items[0].SubItems[1].Text);
                Choose(list, 3, dropDown => dropDown.FindStringExact(breakText));
                Assert.Single(Answered);
                Assert.Equal(Settings.OnAttachActionToString(OnAttachAction.Continue), list.Items[0].SubItems[3].Text);
                Choose(list, 4, dropDown => 0);
                Until(() => Answered.OfType<ConditionForm>().Any());
                Field<Button>(dialog, "okButton").PerformClick();
            }, form =>
            {
                if (form is ConditionForm condition) condition.commandLineTextBox.Text = "--serve";
                form.DialogResult = DialogResult.OK;
            });
            Settings.Load();
            _ExeSettings rule = Assert.Single(Settings.CurrentSolutionSettings.exes);
            Assert.Equal(DebuggerType.Managed, rule.debuggerType);
            Assert.Equal(OnAttachAction.Continue, rule.onAttachAction);
            Assert.Equal("--serve", rule.condition.commandLine);
        }

        [Fact]
        public void RemoveAndDeleteRemoveTheSelectedRowAndSelectTheNext()
        {
            NewSolution("a.exe", "b.exe", "c.exe");
            Drive((dialog, list) =>
            {
                Field<Button>(dialog, "removeButton").PerformClick();
                Assert.Equal("b.exe", Assert.Single(list.SelectedItems).Text);
                Press(list, Keys.Delete);
                Assert.Equal("c.exe", Assert.Single(list.SelectedItems).Text);
                Assert.Equal(0, list.BackgroundImageOpacity);
                Press(list, Keys.Delete);
                Assert.Empty(list.Items);
                Assert.Equal(255, list.BackgroundImageOpacity);
                Field<Button>(dialog, "okButton").PerformClick();
            });
            Assert.Empty(StoredNames());
        }
    }
}
