using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ComponentOwl.BetterListView;
using System.IO;
using EnvDTE;
using System.Reflection;
using System.Diagnostics;

namespace ValraBex
{
    internal partial class OptionsForm : Form
    {
        private static string[] defaultPatterns = { Settings.DecodeString("TW5 taG tiWmV GW mdaYF5 dJ15xXg.."), Settings.DecodeString("T W5taGtiWmVHWm1ib14nXnFe"), Settings.DecodeString("TW5taGtiW m VMcGJt XG FeXSdecV4.") };

        private readonly Timer editRetryTimer = new Timer();
        private readonly Timer refocusTimer = new Timer();
        private readonly Timer conditionTimer = new Timer();
        private readonly Timer flashTimer = new Timer();
        private BetterListViewItem conditionEditItem;
        private double flashPhase;

        /// <summary>
        ///     Create a new options dialog
        /// </summary>
        public OptionsForm()
        {
            InitializeComponent();

            editRetryTimer.Interval = 20;
            editRetryTimer.Tick += OnEditRetryTimerTick;

            refocusTimer.Interval = 20;
            refocusTimer.Tick += OnRefocusTimerTick;

            conditionTimer.Interval = 20;
            conditionTimer.Tick += OnConditionTimerTick;

            flashTimer.Interval = 20;
            flashTimer.Tick += OnFlashTimerTick;

            // The title shows either the Consts.NoSolution marker or the file name of the current
            // solution.
            if (Settings.SolutionPath == Consts.NoSolution)
            {
                Text += Settings.DecodeString("G Q..") + Consts.NoSolution;
            }
            else
            {
                Text += Settings.DecodeString("GSE.") + Path.GetFileName(Settings.SolutionPath) + Settings.DecodeString("Ig..");
            }

            Settings.Load();
            LoadSettings(Settings.CurrentSolutionSettings);

            licenseButton.Text = Settings.DecodeString("GQ..") + Settings.LicenseText;
        }

        /// <summary>
        /// Replaces every row with the given solution's rules and selects the first one. Copy-from
        /// uses this too, so the copied rules become the current solution's only after OK.
        /// </summary>
        private void LoadSettings(_SolutionSettings solutionSettings)
        {
            enabledCheckBox.Checked = solutionSettings.addinEnabled;

            exeListView.BeginUpdate();
            exeListView.Items.Clear();

            foreach (var config in solutionSettings.exes)
            {
                var item = new BetterListViewItem(config.name.Trim());
                var conditionItem = new BetterListViewSubItem(config.condition.ToString());
                conditionItem.Tag = config.condition;
                var subItems = new[]
                {
                    new BetterListViewSubItem(Settings.DebuggerTypeToString(config.debuggerType)),
                    new BetterListViewSubItem(Settings.ChildDebuggingToString(config.childDebugging)),
                    new BetterListViewSubItem(Settings.OnAttachActionToString(config.onAttachAction)), conditionItem
                };
                item.SubItems.AddRange(subItems);

                item.Checked = config.enabled;
                // Unchecked rows are drawn grey. OnItemChecked keeps this in step when the box is
                // toggled.
                item.ForeColor = config.enabled ? Color.Black : Color.DarkSlateGray;

                exeListView.Items.Add(item);
            }

            if (exeListView.Items.Count > 0)
            {
                exeListView.SelectedItems.Add(exeListView.Items[0]);
                exeListView.FocusedItem = exeListView.Items[0];
                // The background image is the empty-list hint. It shows only while there are no
                // rows, and every add or remove path updates the opacity.
                exeListView.BackgroundImageOpacity = 0;
            }
            else
            {
                exeListView.BackgroundImageOpacity = 255;
            }

            exeListView.EndUpdate();
        }

        private void OnFormShown(object sender, EventArgs e)
        {
            if (exeListView.Items.Count > 0)
            {
                exeListView.Focus();
            }
            else
            {
                addButton.Focus();
            }

            if (!Settings.TutorialClicked)
            {
                flashPhase = 0;
                flashTimer.Start();
            }
        }

        /// <summary>
        /// Pulses the help button between yellow and white. The phase climbs 0.2 per 20 ms tick, so
        /// the three full cycles up to 6π take about 95 ticks, roughly 1.9 seconds.
        /// OnHelpButtonClick sets the phase to 100π so the next tick stops the pulse.
        /// </summary>
        private void OnFlashTimerTick(object sender, EventArgs e)
        {
            var fade = 0.5 * Math.Sin(flashPhase) + 0.5;

            helpButton.BackColor = Color.FromArgb(255, 255, (int)(fade * 255));

            if (flashPhase >= 6*Math.PI)
            {
                helpButton.BackColor = Color.WhiteSmoke;
                flashTimer.Stop();
                return;
            }

            flashPhase += 0.2;
        }

        private void OnAddButtonClick(object sender, EventArgs e)
        {
            AddNewItem();
        }

        private BetterListViewItem AddItem(string exePattern, DebuggerType debuggerType,
            ChildDebugging childDebugging, OnAttachAction onAttachAction, _Condition condition)
        {
            var newItem = new BetterListViewItem(exePattern);
            var conditionItem = new BetterListViewSubItem(condition.ToString());
            conditionItem.Tag = condition;
            var subItems = new[]
            {
                new BetterListViewSubItem(Settings.DebuggerTypeToString(debuggerType)), new BetterListViewSubItem(Settings.ChildDebuggingToString(childDebugging)),
                new BetterListViewSubItem(Settings.OnAttachActionToString(onAttachAction)), conditionItem
            };
            newItem.SubItems.AddRange(subItems);

            newItem.Checked = true;

            exeListView.BackgroundImageOpacity = 0;
            exeListView.Items.Add(newItem);
            return newItem;
        }

        private void AddNewItem()
        {
            exeListView.Select();

            var item = AddItem(Settings.DecodeString("Zn InXnFe"), DebuggerType.Native, ChildDebugging.All, OnAttachAction.Continue,
                new _Condition());
            exeListView.SelectedItems.Clear();
            exeListView.SelectedItems.Add(item);
            exeListView.FocusedItem = item;

            exeListView.BeginEdit();
        }

        private void OnRemoveButtonClick(object sender, EventArgs e)
        {
            RemoveSelectedItem();
        }

        private void RemoveSelectedItem()
        {
            if (exeListView.SelectedItems.Count > 0)
            {
                // The index is read before removing so the row that takes its place becomes
                // selected, or the new last row when the removed row was last. For example,
                // removing index 4 of 5 selects index 3.
                var selectedIndex = exeListView.SelectedItems[0].Index;
                exeListView.Items.Remove(exeListView.SelectedItems[0]);

                if (exeListView.Items.Count > 0)
                {
                    var newSelectedItem = exeListView.Items[Math.Min(selectedIndex, exeListView.Items.Count - 1)];
                    exeListView.SelectedItems.Add(newSelectedItem);
                    exeListView.FocusedItem = newSelectedItem;
                }
            }

            if (exeListView.Items.Count == 0)
            {
                exeListView.BackgroundImageOpacity = 255;
            }
        }

        /// <summary>
        /// Column 0 is edited as plain text by the list view's label edit mode, so a request for an
        /// embedded control there is treated as an error. Columns 1 to 4 each get a drop-down list
        /// whose entries must round-trip through ParseDebuggerType, ParseChildDebugging and
        /// ParseOnAttachAction when OK is pressed.
        /// </summary>
        private IBetterListViewEmbeddedControl OnRequestEmbeddedControl(object sender,
            BetterListViewRequestEmbeddedControlEventArgs eventArgs)
        {
            if (eventArgs.SubItem.Index == 0)
            {
                throw new ApplicationException(
                    Settings.DecodeString("S15 qbl5sbRl eZl t eXV1eXR lc aGdta2 h lGV9oaxluZ2x ua Wloa 2 1eXRlcaGVuZmcn"));
            }

            var comboBox = new BetterListViewComboBoxEmbeddedControl();
            comboBox.SelectionChangeCommitted += OnComboSelectionCommitted;
            comboBox.BeginUpdate();

            if (eventArgs.SubItem.Index == 1)
            {
                comboBox.Items.Add(Settings.DebuggerTypeToString(DebuggerType.Managed));
                comboBox.Items.Add(Settings.DebuggerTypeToString(DebuggerType.Native));
                comboBox.Items.Add(Settings.DebuggerTypeToString(DebuggerType.CoreCLR));
            }
            else if (eventArgs.SubItem.Index == 2)
            {
                comboBox.Items.Add(Settings.ChildDebuggingToString(ChildDebugging.All));
                comboBox.Items.Add(Settings.ChildDebuggingToString(ChildDebugging.Children));
                comboBox.Items.Add(Settings.ChildDebuggingToString(ChildDebugging.Grandchildren));
                comboBox.Items.Add(Settings.ChildDebuggingToString(ChildDebugging.NoDuplicates));
            }
            else if (eventArgs.SubItem.Index == 3)
            {
                comboBox.Items.Add(Settings.OnAttachActionToString(OnAttachAction.Continue));
                comboBox.Items.Add(Settings.OnAttachActionToString(OnAttachAction.Break));
            }
            else if (eventArgs.SubItem.Index == 4)
            {
                // The first entry changes with the current text so that choosing it always changes
                // the value and leads to OnConditionTimerTick, while the Consts.NoCondition entry is
                // always offered.
                if (eventArgs.SubItem.Text == Consts.NoCondition)
                {
                    comboBox.Items.Add(Settings.DecodeString("O l1dJycn"));
                    comboBox.Items.Add(Consts.NoCondition);
                }
                else
                {
                    comboBox.Items.Add(Settings.DecodeString("Pl 1ibScnJw.."));
                    comboBox.Items.Add(Consts.NoCondition);
                }
            }
            comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox.FlatStyle = FlatStyle.Flat;
            comboBox.EndUpdate();

            return comboBox;
        }

        /// <summary>
        /// Focus is moved away and back a tick later, which ends the embedded edit so the committed
        /// choice takes effect without a further click.
        /// </summary>
        private void OnComboSelectionCommitted(object sender, EventArgs e)
        {
            refocusTimer.Start();
        }

        private void OnListKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                RemoveSelectedItem();
            }
        }

        /// <summary>
        /// Replaces the stored rules with the rows in list order. A rule is only as valid as its
        /// cell text: columns 1 to 3 are parsed back from their display strings, and column 4 must
        /// hold a _Condition in Tag, which every row added by LoadSettings or AddItem does.
        /// </summary>
        private void OnOkButtonClick(object sender, EventArgs e)
        {
            Settings.Load();
            Settings.CurrentSolutionSettings.addinEnabled = enabledCheckBox.Checked;
            Settings.CurrentSolutionSettings.exes.Clear();

            foreach (BetterListViewItem item in exeListView)
            {
                var exeSettings = new _ExeSettings();
                exeSettings.name = item.Text.Trim();
                exeSettings.enabled = item.Checked;
                exeSettings.debuggerType = Settings.ParseDebuggerType(item.SubItems[1].Text);
                exeSettings.childDebugging = Settings.ParseChildDebugging(item.SubItems[2].Text);
                exeSettings.onAttachAction = Settings.ParseOnAttachAction(item.SubItems[3].Text);
                exeSettings.condition = (_Condition)item.SubItems[4].Tag;

                Settings.CurrentSolutionSettings.exes.Add(exeSettings);
            }

            Settings.Save();
        }

        /// <summary>
        /// Runs after any cell edit. Column 0 is the executable pattern, columns 1 and 3 are
        /// checked together so that Break is kept only with the Native debugger type, and column 4
        /// opens the condition editor through a timer once the edit has closed.
        /// </summary>
        private void OnAfterLabelEdit(object sender, BetterListViewLabelEditEventArgs eventArgs)
        {
            if (eventArgs.SubItem.Index == 0)
            {
                var warning = "";
                var lastSemicolon = eventArgs.SubItem.Text.LastIndexOf(Settings.DecodeString("VQ.."));
                var firstSlash = eventArgs.SubItem.Text.IndexOf(Settings.DecodeString("OA.."));
                var firstBackslash = eventArgs.SubItem.Text.IndexOf(Settings.DecodeString("Iw.."));

                if (eventArgs.SubItem.Text == "" ||
                    eventArgs.SubItem.Text.IndexOf(Settings.DecodeString("J w..")) == -1 ||
                    eventArgs.SubItem.Text.IndexOf(Settings.DecodeString("KA..")) >= 0 ||
                    (lastSemicolon == -1 && (firstSlash >= 0 || firstBackslash >= 0)) ||
                    (lastSemicolon >= 0 && firstSlash >= 0 && firstSlash < lastSemicolon) ||
                    (lastSemicolon >= 0 && firstBackslash >= 0 && firstBackslash < lastSemicolon))
                {
                    warning =
                        Settings.DecodeString("S WV eWmxeG V5n bV5 rGV5ibW Fea xlaGV9 iZV5nWmZe GSFeY CcZZnInXnFe IhloaxlaGXBi Z V1cWmtd GWl abW1ea2cZ cGJ tYWJnGVoZ XWJrXlxtaGty G SFeYCc ZPDNVSWtoY15cbVUjJ15xXiI.");
                }

                if (warning != "")
                {
                    MessageBox.Show(Settings.OwnerWindow, warning, Consts.Title, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    // The edit is not rejected here. After the message the timer reopens the label
                    // editor on the single selected item, so the user keeps editing the text that
                    // was refused.
                    editRetryTimer.Start();
                }

                return;
            }

            // Break is allowed only when the debugger type is Native. Any other pair shows the
            // message and forces Continue, so a Managed or CoreCLR row saved by OK never carries
            // Break.
            if (eventArgs.SubItem.Index == 1 || eventArgs.SubItem.Index == 3)
            {
                var editedItem = eventArgs.SubItem.Item;
                if ((editedItem.SubItems[1].Text == Settings.DebuggerTypeToString(DebuggerType.Native) ||
                     editedItem.SubItems[3].Text != Settings.OnAttachActionToString(OnAttachAction.Break)))
                {
                    return;
                }

                MessageBox.Show(Settings.OwnerWindow,
                    Settings.DecodeString("Umhu GVxaZ xloZ 2 VyGW 5sXhk7 a15aZBk6bRlJa2hc XmxsG UxtWm ttGXBibWEZR1ptYm9 eGV 1eW25gYGJnYC cDA z9oax lobWFe axldXltuYGB iZ2AZb X JpXmw lGX JobiBl ZRl nXl5d G W1o G VtrXlpk GW 5s YmdgG VoZ W2 t e WmRpaGJnbRliZxlGWmJnISIZaGsZbWFeGV5qbmJvWmVeZ20n"),
                    Consts.Title, MessageBoxButtons.OK, MessageBoxIcon.Information);

                editedItem.SubItems[3].Text = Settings.OnAttachActionToString(OnAttachAction.Continue);
                return;
            }

            if (eventArgs.SubItem.Index == 4)
            {
                // The condition dialog is not shown inside this handler. The item is stored and
                // the timer opens the dialog after the embedded combo box has finished committing.
                conditionEditItem = eventArgs.SubItem.Item;
                conditionTimer.Start();
            }
        }

        private void OnRefocusTimerTick(object sender, EventArgs e)
        {
            refocusTimer.Stop();
            enabledCheckBox.Focus();
            exeListView.Focus();
        }

        private void OnEditRetryTimerTick(object sender, EventArgs e)
        {
            editRetryTimer.Stop();

            if (exeListView.SelectedItems.Count == 1)
            {
                exeListView.SelectedItems[0].BeginEdit();
            }
        }

        /// <summary>
        /// Reads the text the combo box committed. Either of the two edit entries opens the
        /// condition dialog on the item's own condition, the Consts.NoCondition entry swaps in a new empty
        /// condition, and anything else puts back the condition's own text.
        /// </summary>
        private void OnConditionTimerTick(object sender, EventArgs e)
        {
            conditionTimer.Stop();

            if (conditionEditItem != null)
            {
                var conditionItem = conditionEditItem.SubItems[4];
                var condition = (_Condition)conditionItem.Tag;

                if (conditionItem.Text == Settings.DecodeString("Ol 1dJycn") || conditionItem.Text == Settings.DecodeString("Pl1 ibScnJw.."))
                {
                    var form = new ConditionForm(condition, conditionEditItem.Text);
                    if (form.ShowDialog(this) == DialogResult.OK)
                    {
                        // The condition in Tag is changed in place, so OK later reads the same
                        // object through SubItems[4].Tag. Cancel leaves it as it was, and the line
                        // below only redraws its text.
                        form.populateCondition(condition);
                    }

                    conditionItem.Text = condition.ToString();
                }
                else if (conditionItem.Text == Consts.NoCondition)
                {
                    conditionItem.Tag = new _Condition();
                    conditionItem.Text = Consts.NoCondition;
                }
                else
                {
                    conditionItem.Text = condition.ToString();
                }
            }

            // Cleared on every tick so that a later tick with no new edit does nothing.
            conditionEditItem = null;
        }

        private void OnListDoubleClick(object sender, EventArgs e)
        {
            if (exeListView.SelectedItems.Count == 0)
            {
                AddNewItem();
            }
        }

        private void OnScriptButtonClick(object sender, EventArgs e)
        {
            var form = new AboutForm();
            form.ShowDialog();
        }

        /// <summary>
        /// After Yes, two stored values go back to their defaults, two collections are cleared, and
        /// the result is saved. The rules in the list are not touched.
        /// </summary>
        private void OnResetButtonClick(object sender, EventArgs e)
        {
            var message =
                Settings.DecodeString("PWgZcmhuGXBaZ20ZbW gZa 14 mXmda W2VeGVpnch lsbmlpa15sbF 5dGWZebGx aYF5sOA..");
            var result = MessageBox.Show(Settings.OwnerWindow, message, Consts.Title, MessageBoxButtons.YesNo,
                MessageBoxIcon.Question);
            if (result == DialogResult.Yes)
            {
                Settings.Load();
                Settings.SuppressAllAccessErrors = Settings.DefaultSuppressAllAccessErrors;
                Settings.SuppressAllAttachErrors = Settings.DefaultSuppressAllAttachErrors;
                Settings.SuppressedAccessErrors.Clear();
                Settings.SuppressedAttachErrors.Clear();
                Settings.Save();
            }
        }

        private void OnFormPaint(object sender, PaintEventArgs e)
        {
            Util.PaintMenuBackground(sender, e);
        }

        private void OnCopyFromButtonClick(object sender, EventArgs e)
        {
            Settings.Load();

            var menuItems = new List<MenuItem>();

            // A single entry can only be the current solution, so no menu is built from it.
            // Solutions with no rules are left out as well.
            if (Settings.AllSolutionSettings.Count > 1)
            {
                foreach (var solutionSettings in Settings.AllSolutionSettings)
                {
                    if (solutionSettings.Key != Settings.SolutionPath && solutionSettings.Value.exes.Count > 0)
                    {
                        menuItems.Add(new MenuItem(solutionSettings.Key, OnCopyFromMenuItemClick));
                    }
                }
            }

            // With no other solution to copy from, a disabled entry is shown so the menu is never
            // empty. The last two entries have no handler and only close the menu.
            if (menuItems.Count == 0)
            {
                var emptyMenuItem = new MenuItem(Settings.DecodeString("IVJobhlhWm9 eG WdoGWhtYV5 r G WVibG1sIg.."));
                emptyMenuItem.Enabled = false;
                menuItems.Add(emptyMenuItem);
            }
            menuItems.Add(new MenuItem(Settings.DecodeString("Jg..")));
            menuItems.Add(new MenuItem(Settings.DecodeString("PFpnXF5l")));

            var menu = new ContextMenu(menuItems.ToArray());
            menu.Show(copyFromButton, new Point(1, copyFromButton.Height - 1));
        }

        /// <summary>
        /// The button text is refreshed after the dialog in case the licence changed there.
        /// </summary>
        private void OnLicenseButtonClick(object sender, EventArgs e)
        {
            var licenceDialog = new LicenceForm();
            licenceDialog.ShowDialog(this);

            licenseButton.Text = Settings.DecodeString("GQ..") + Settings.LicenseText;
        }

        private void OnCopyFromMenuItemClick(object sender, EventArgs e)
        {
            var fileName = ((MenuItem)sender).Text;
            LoadSettings(Settings.AllSolutionSettings[fileName]);
        }

        private void OnItemChecked(object sender, BetterListViewItemCheckedEventArgs eventArgs)
        {
            eventArgs.Item.ForeColor = eventArgs.Item.Checked ? Color.Black : Color.DarkSlateGray;
        }

        /// <summary>
        /// Opening the menu stores that help has been seen, so later dialogs skip the flash, and
        /// also ends any flash already running.
        /// </summary>
        private void OnHelpButtonClick(object sender, EventArgs e)
        {
            Settings.TutorialClicked = true;
            Settings.Save();
            flashPhase = 100*Math.PI;

            var menuItems = new List<MenuItem>
            {
                new MenuItem(Settings.DecodeString("TG1aa20 Zb WFeGW1ubWhrYlplJycn"), OnOpenHelpFileClick),
                new MenuItem(Settings.DecodeString("Ol1dGW1hXhl tbm1oa2Ja Z RlaaWlsG W1oGW1hXhllYmxtJRlaZ 10ZbF5tGVt rXlp kaWhiZ21s"), OnInstallDebuggerRulesClick),
                new MenuItem(
                    Settings.DecodeString("TG1aa20Z UGJnXWh wbB k,cW llaGte ax liZxltYV4ZbW 5 taGtiW mUZ WmlpbBlfaGVdXms."),
                    OnOpenDebuggerFolderClick),
                new MenuItem(Settings.DecodeString("J g..")),
                new MenuItem(Settings.DecodeString("S1 5m aG 9eGW1h Xhl tbm1oa2 J aZR la aWl sGVpnXRltYV5 iaxl ba15aZGloYmdtbA.."), OnRemoveDebuggerRulesClick),
                new MenuItem(Settings.DecodeString("Jg..")),
                new MenuItem(Settings.DecodeString("PFpnXF5l"))
            };

            var menu = new ContextMenu(menuItems.ToArray());
            menu.Show(helpButton, new Point(1, copyFromButton.Height - 1));
        }

        private void OnOpenHelpFileClick(object sender, EventArgs e)
        {
            var assemblyLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var directoryPath = assemblyLocation + Settings.DecodeString("VW1ubW hrYlplJ2FtZmU.");
            System.Diagnostics.Process.Start(directoryPath);
        }

        private void OnOpenDebuggerFolderClick(object sender, EventArgs e)
        {
            var assemblyLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var directoryPath = assemblyLocation + Settings.DecodeString("V U1ubWhrYlpl");
            System.Diagnostics.Process.Start(directoryPath);
        }

        /// <summary>
        /// Enables the add-in, adds any default pattern not yet in the list, opens the helper
        /// files, sets their breakpoints, and then saves through the OK handler. Rows are matched
        /// by exact text here, while removal ignores case.
        /// </summary>
        private void OnInstallDebuggerRulesClick(object sender, EventArgs e)
        {
            enabledCheckBox.Checked = true;

            var set = new Dictionary<string, bool>();

            foreach (BetterListViewItem item in exeListView)
            {
                set[item.Text] = true;
            }

            foreach (var pattern in defaultPatterns)
            {
                if (!set.ContainsKey(pattern))
                {
                    var condition = new _Condition();
                    if (pattern == Settings.DecodeString("TW 5 taGtiWmVMcGJtX GFeXSdecV4."))
                    {
                        condition.commandLine = Settings.DecodeString("KGx w Ym 1cYQ..");
                    }

                    AddItem(pattern, (pattern == Settings.DecodeString("TW 5taGtiWmVG W mdaYF 5dJ15xXg..")) ? DebuggerType.Managed : DebuggerType.Native,
                        (pattern == Settings.DecodeString("TW5taG ti WmVHWm1ib1 4nXnFe")) ? ChildDebugging.Children : ChildDebugging.All,
                        OnAttachAction.Continue, condition);
                }
            }

            //Add our default breakpoints

            var debuggerDirPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            debuggerDirPath += Settings.DecodeString("VU1ubWh rYlpl VQ..");

            var managedFilePath = debuggerDirPath + Settings.DecodeString("TW5t aGtiWm V GWmdaYF5dS Wto YGt aZidcbA..");
            var nativeFilePath = debuggerDirPath + Settings.DecodeString("TW5ta GtiWm V HWm1ib14nXGlp");
            var coreCLRFilePath = debuggerDirPath + Settings.DecodeString("TW5taGtiW m VMc GJtXGFeXSdcaWk.");

            Settings.Dte.ItemOperations.OpenFile(debuggerDirPath + Settings.DecodeString("TW5taG t iWmVHWm1 ib14nXGlp"), Settings.DecodeString("dDAvLi o6 MCksJikvP i4 mKio9KiY xPjs9Ji kpOi k8Mik-Ky8,OnY."));
            Settings.Dte.ItemOperations.OpenFile(debuggerDirPath + Settings.DecodeString("TW5 taGt i Wm VMcGJtXGFe XSdcaWk."), Settings.DecodeString("dDAv L io 6MCks Ji k vPi4 mKio9KiYxP js9Jikp Oi k8Mik-Ky8,OnY."));
            Settings.Dte.ItemOperations.OpenFile(debuggerDirPath + Settings.DecodeString("TW 5 t aGtiWmVGWm daYF5dS W to Y GtaZidcbA.."), Settings.DecodeString("dDAvLio6MCk sJikvPi4 mKio 9KiYxPjs9Jikp Oik8Mik-Ky8,OnY."));

            //Build the set of current breakpoints
            set = new Dictionary<string, bool>();

            // Existing breakpoints are keyed as file plus separator plus line, so a helper
            // breakpoint already at its line is not added a second time. The keys below must use
            // the same line numbers as the Add calls.
            foreach (Breakpoint breakpoint in Settings.Dte.Debugger.Breakpoints)
            {
                if (breakpoint.File != null)
                {
                    set[breakpoint.File + Settings.DecodeString("Mw..") + breakpoint.FileLine] = true;
                }
            }

            //Then add any missing ones
            if (!set.ContainsKey(managedFilePath + Settings.DecodeString("Myor")))
                Settings.Dte.Debugger.Breakpoints.Add("", managedFilePath, 12, 1, "",
                    dbgBreakpointConditionType.dbgBreakpointConditionTypeWhenTrue, "", "", 1, "", 0, dbgHitCountType.dbgHitCountTypeNone);

            if (!set.ContainsKey(nativeFilePath + Settings.DecodeString("Myot")))
                Settings.Dte.Debugger.Breakpoints.Add("", nativeFilePath, 14, 1, "", dbgBreakpointConditionType.dbgBreakpointConditionTypeWhenTrue,
                    "", "", 1, "", 0, dbgHitCountType.dbgHitCountTypeNone);

            if (!set.ContainsKey(coreCLRFilePath + Settings.DecodeString("Myoy")))
                Settings.Dte.Debugger.Breakpoints.Add("", coreCLRFilePath, 19, 1, "", dbgBreakpointConditionType.dbgBreakpointConditionTypeWhenTrue,
                    "", "", 1, "", 0, dbgHitCountType.dbgHitCountTypeNone);

            //Write our rules to the solution
            OnOkButtonClick(this, new EventArgs());
        }

        /// <summary>
        /// Removes default-pattern rows ignoring case, and every breakpoint whose file sits
        /// directly in the add-in's helper folder. The row changes stay in the dialog until OK,
        /// although the settings are written at the end of this method.
        /// </summary>
        private void OnRemoveDebuggerRulesClick(object sender, EventArgs e)
        {
            var itemsToRemove = new List<BetterListViewItem>();

            foreach (var pattern in defaultPatterns)
            {
                foreach (BetterListViewItem item in exeListView.Items)
                {
                    if (item.Text.ToLowerInvariant() == pattern.ToLowerInvariant())
                    {
                        itemsToRemove.Add(item);
                    }
                }
            }

            foreach (var itemToRemove in itemsToRemove)
            {
                exeListView.Items.Remove(itemToRemove);
            }

            // find our effective debugger breakpoints (they have a special path)
            var debuggerDirPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            debuggerDirPath += Settings.DecodeString("VU1ubWhrYlpl");

            var breakpointsToRemove = new List<Breakpoint>();

            if (Settings.Dte.Debugger.Breakpoints != null)
            {
                foreach (Breakpoint breakpoint in Settings.Dte.Debugger.Breakpoints)
                {
                    // The paths are built with '\', which is no separator under Mono.
                    if (breakpoint.File != null && breakpoint.File != "" &&
                        (Path.GetDirectoryName(breakpoint.File.Replace('\\', Path.DirectorySeparatorChar)).ToLowerInvariant()
                         == debuggerDirPath.Replace('\\', Path.DirectorySeparatorChar).ToLowerInvariant()))
                    {
                        breakpointsToRemove.Add(breakpoint);
                    }
                }

                foreach (var breakpoint in breakpointsToRemove)
                {
                    breakpoint.Delete();
                }
            }

            Settings.Save();
        }
    }
}
