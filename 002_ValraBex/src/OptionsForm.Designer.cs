using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ValraBex
{
    internal partial class OptionsForm
    {
        private System.ComponentModel.IContainer components;

        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            var nameColumn = new ComponentOwl.BetterListView.BetterListViewColumnHeader();
            var debuggerTypeColumn = new ComponentOwl.BetterListView.BetterListViewColumnHeader();

            var resources = new ComponentResourceManager(typeof(OptionsForm));
            this.exeListView = new ComponentOwl.BetterListView.BetterListView();
            this.childDebuggingColumn = new ComponentOwl.BetterListView.BetterListViewColumnHeader();
            this.onAttachActionColumn = new ComponentOwl.BetterListView.BetterListViewColumnHeader();
            this.conditionColumn = new ComponentOwl.BetterListView.BetterListViewColumnHeader();
            this.cancelButton = new System.Windows.Forms.Button();
            this.enabledCheckBox = new System.Windows.Forms.CheckBox();
            this.addButton = new System.Windows.Forms.Button();
            this.removeButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.scriptButton = new System.Windows.Forms.Button();
            this.resetButton = new System.Windows.Forms.Button();
            this.logoPictureBox = new System.Windows.Forms.PictureBox();
            this.copyFromButton = new System.Windows.Forms.Button();
            this.helpButton = new System.Windows.Forms.Button();
            this.licenseButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.exeListView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).BeginInit();
            this.SuspendLayout();
            nameColumn.MaximumWidth = 500;
            nameColumn.MinimumWidth = 40;
            nameColumn.Name = global::ValraBex.Settings.DecodeString("X2JlX mdaZl48a GVuZmdBXlp dXms.");
            nameColumn.Style = ComponentOwl.BetterListView.BetterListViewColumnHeaderStyle.Sortable;
            nameColumn.Text = global::ValraBex.Settings.DecodeString("P2 JlXmdaZ l4ZIWZyJ 1 5xXiIZa G s ZcG Jl XVxaa 1 0 ZITwz V V 9oZV1ea1UjJ15xXiI.");
            nameColumn.Width = 240;
            debuggerTypeColumn.MaximumWidth = 300;
            debuggerTypeColumn.MinimumWidth = 85;
            debuggerTypeColumn.Name = global::ValraBex.Settings.DecodeString("XV5bbmBgXms8aGVuZmdBXlpd Xms.");
            debuggerTypeColumn.Text = global::ValraBex.Settings.DecodeString("PV5bbmBgXms.");
            debuggerTypeColumn.Width = 85;
            this.exeListView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.exeListView.BackgroundImage = global::ValraBex.Properties.Resources.EmptyListBackground;
            this.exeListView.BackgroundImageAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.exeListView.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.exeListView.CheckBoxes = ComponentOwl.BetterListView.BetterListViewCheckBoxes.TwoState;
            this.exeListView.Columns.AddRange(new object[] { nameColumn, debuggerTypeColumn, this.childDebuggingColumn, this.onAttachActionColumn, this.conditionColumn });
            this.exeListView.HeaderStyle = ComponentOwl.BetterListView.BetterListViewHeaderStyle.Nonclickable;
            this.exeListView.HideSelectionMode = ComponentOwl.BetterListView.BetterListViewHideSelectionMode.KeepSelection;
            this.exeListView.LabelEditActivation = ComponentOwl.BetterListView.BetterListViewLabelEditActivation.SingleClick | ComponentOwl.BetterListView.BetterListViewLabelEditActivation.Keyboard;
            this.exeListView.LabelEditModeItems = ComponentOwl.BetterListView.BetterListViewLabelEditMode.Text;
            this.exeListView.LabelEditModeSubItems = ComponentOwl.BetterListView.BetterListViewLabelEditMode.CustomControl;
            this.exeListView.Location = new System.Drawing.Point(105, 49);
            this.exeListView.MultiSelect = false;
            this.exeListView.Name = global::ValraBex.Settings.DecodeString("XnF eRWJsbQ..");
            this.exeListView.SearchTimeoutDelay = 1500;
            this.exeListView.ShowToolTips = true;
            this.exeListView.ShowToolTipsColumns = true;
            this.exeListView.ShowToolTipsSubItems = true;
            this.exeListView.Size = new System.Drawing.Size(782, 223);
            this.exeListView.TabIndex = 4;
            this.exeListView.ItemChecked += new ComponentOwl.BetterListView.BetterListViewItemCheckedEventHandler(this.OnItemChecked);
            this.exeListView.RequestEmbeddedControl += new ComponentOwl.BetterListView.BetterListViewRequestEmbeddedControlEventHandler(this.OnRequestEmbeddedControl);
            this.exeListView.AfterLabelEdit += new ComponentOwl.BetterListView.BetterListViewLabelEditEventHandler(this.OnAfterLabelEdit);
            this.exeListView.DoubleClick += new System.EventHandler(this.OnListDoubleClick);
            this.exeListView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnListKeyDown);
            //
            // childDebuggingColumn
            //
            this.childDebuggingColumn.Name = global::ValraBex.Settings.DecodeString("XGFi ZV09X ltuYGBi Z2A8aG V uZmdBXlpdXms.");
            this.childDebuggingColumn.Text = global::ValraBex.Settings.DecodeString("O m1t WlxhGVp tG WlraFxebG wZ bG 1 aa20Zc GFeZycnJw..");
            this.childDebuggingColumn.Width = 200;
            //
            // onAttachActionColumn
            //
            this.onAttachActionColumn.Name = global::ValraBex.Settings.DecodeString("aGc6 bW1aXG E8aGVuZmdBXlp dXms.");
            this.onAttachActionColumn.Text = global::ValraBex.Settings.DecodeString("Om0ZaWtoXF 5sb BlsbVprbQ..");
            this.onAttachActionColumn.Width = 100;
            //
            // conditionColumn
            //
            this.conditionColumn.MinimumWidth = 100;
            this.conditionColumn.Name = global::ValraBex.Settings.DecodeString("X Gh nXW JtY m h nbDxoZ W5mZ0FeWl1eaw..");
            this.conditionColumn.Text = global::ValraBex.Settings.DecodeString("PGhnXWJt YmhnbA..");
            this.conditionColumn.Width = 130;
            //
            // cancelButton
            //
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(809, 286);
            this.cancelButton.Name = global::ValraBex.Settings.DecodeString("XFp nXF 5lO2 5tbWhn");
            this.cancelButton.Size = new System.Drawing.Size(79, 24);
            this.cancelButton.TabIndex = 10;
            this.cancelButton.Text = global::ValraBex.Settings.DecodeString("PFpnX F5l");
            this.cancelButton.UseVisualStyleBackColor = true;
            //
            // enabledCheckBox
            //
            this.enabledCheckBox.AutoSize = true;
            this.enabledCheckBox.Checked = true;
            this.enabledCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.enabledCheckBox.Location = new System.Drawing.Point(105, 20);
            this.enabledCheckBox.Name = global::ValraBex.Settings.DecodeString("X mdaW2V ePGFe XGRbaHE.");
            this.enabledCheckBox.Size = new System.Drawing.Size(400, 17);
            this.enabledCheckBox.TabIndex = 0;
            this.enabledCheckBox.Text = global::ValraBex.Settings.DecodeString("Hz5 nWltlXhk,Z2 1rYlpn GT ptbVp cYScZ Om 5taGZabWJcWm V lchlabW 1aXGEZbWgZb WFebF4Za WtoXF5sb F5 sGXB hXmcZbWFechlsbVprbTM.");
            this.enabledCheckBox.UseVisualStyleBackColor = true;
            //
            // addButton
            //
            this.addButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.addButton.FlatAppearance.BorderSize = 0;
            this.addButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.addButton.Image = ((System.Drawing.Image)(resources.GetObject(global::ValraBex.Settings.DecodeString("Wl 1dO2 5 tbW h nJ0JmWmBe"))));
            this.addButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.addButton.Location = new System.Drawing.Point(592, 12);
            this.addButton.Name = global::ValraBex.Settings.DecodeString("Wl1 dO25tbWhn");
            this.addButton.Size = new System.Drawing.Size(51, 30);
            this.addButton.TabIndex = 1;
            this.addButton.Text = global::ValraBex.Settings.DecodeString("H zpdXQ..");
            this.addButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.addButton.UseVisualStyleBackColor = true;
            this.addButton.Click += new System.EventHandler(this.OnAddButtonClick);
            //
            // removeButton
            //
            this.removeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.removeButton.FlatAppearance.BorderSize = 0;
            this.removeButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.removeButton.Image = ((System.Drawing.Image)(resources.GetObject(global::ValraBex.Settings.DecodeString("a1 5maG9eO25tb W hnJ0 JmWmBe"))));
            this.removeButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.removeButton.Location = new System.Drawing.Point(646, 12);
            this.removeButton.Name = global::ValraBex.Settings.DecodeString("a 15m a G9eO25tbWhn");
            this.removeButton.Size = new System.Drawing.Size(72, 30);
            this.removeButton.TabIndex = 2;
            this.removeButton.Text = global::ValraBex.Settings.DecodeString("H0teZ mhvXg..");
            this.removeButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.removeButton.UseVisualStyleBackColor = true;
            this.removeButton.Click += new System.EventHandler(this.OnRemoveButtonClick);
            //
            // okButton
            //
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(727, 286);
            this.okButton.Name = global::ValraBex.Settings.DecodeString("aGQ7bm1t aGc.");
            this.okButton.Size = new System.Drawing.Size(75, 24);
            this.okButton.TabIndex = 9;
            this.okButton.Text = global::ValraBex.Settings.DecodeString("SEQ.");
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.OnOkButtonClick);
            //
            // scriptButton
            //
            this.scriptButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.scriptButton.FlatAppearance.BorderSize = 0;
            this.scriptButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.scriptButton.Image = global::ValraBex.Properties.Resources.script;
            this.scriptButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.scriptButton.Location = new System.Drawing.Point(105, 283);
            this.scriptButton.Name = global::ValraBex.Settings.DecodeString("Wltobm07 bm1taGc.");
            this.scriptButton.Size = new System.Drawing.Size(71, 30);
            this.scriptButton.TabIndex = 5;
            this.scriptButton.Text = global::ValraBex.Settings.DecodeString("Oh 9baG5t Jycn");
            this.scriptButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.scriptButton.UseVisualStyleBackColor = true;
            this.scriptButton.Click += new System.EventHandler(this.OnScriptButtonClick);
            //
            // resetButton
            //
            this.resetButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.resetButton.FlatAppearance.BorderSize = 0;
            this.resetButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.resetButton.Image = global::ValraBex.Properties.Resources.comment;
            this.resetButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.resetButton.Location = new System.Drawing.Point(179, 283);
            this.resetButton.Name = global::ValraBex.Settings.DecodeString("a15sXm1 Mbm lpa1 5sbF5d Rl5sbF pg Xmw7bm1taGc.");
            this.resetButton.Size = new System.Drawing.Size(141, 30);
            this.resetButton.TabIndex = 6;
            this.resetButton.Text = global::ValraBex.Settings.DecodeString("S14mXmdaW2VeG R9m XmxsWmBebCcnJw..");
            this.resetButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.resetButton.UseVisualStyleBackColor = true;
            this.resetButton.Click += new System.EventHandler(this.OnResetButtonClick);
            //
            // logoPictureBox
            //
            this.logoPictureBox.BackColor = System.Drawing.Color.Transparent;
            this.logoPictureBox.Image = global::ValraBex.Properties.Resources.Solmeria_48;
            this.logoPictureBox.Location = new System.Drawing.Point(0, 14);
            this.logoPictureBox.Name = global::ValraBex.Settings.DecodeString("aWJ cbW5rXjtocSo.");
            this.logoPictureBox.Size = new System.Drawing.Size(79, 50);
            this.logoPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.logoPictureBox.TabIndex = 16;
            this.logoPictureBox.TabStop = false;
            //
            // copyFromButton
            //
            this.copyFromButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.copyFromButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.copyFromButton.FlatAppearance.BorderSize = 0;
            this.copyFromButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.copyFromButton.Image = global::ValraBex.Properties.Resources.page_copy;
            this.copyFromButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.copyFromButton.Location = new System.Drawing.Point(721, 12);
            this.copyFromButton.Name = global::ValraBex.Settings.DecodeString("XGh p cjtu bW 1oZw..");
            this.copyFromButton.Size = new System.Drawing.Size(167, 30);
            this.copyFromButton.TabIndex = 3;
            this.copyFromButton.Text = global::ValraBex.Settings.DecodeString("HzxoaXIZWmdobWF eaxlsaGV ubWJoZyBsGWV ibG0nJyc.");
            this.copyFromButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.copyFromButton.UseVisualStyleBackColor = true;
            this.copyFromButton.Click += new System.EventHandler(this.OnCopyFromButtonClick);
            //
            // helpButton
            //
            this.helpButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.helpButton.FlatAppearance.BorderSize = 0;
            this.helpButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.helpButton.Image = global::ValraBex.Properties.Resources.help;
            this.helpButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.helpButton.Location = new System.Drawing.Point(323, 283);
            this.helpButton.Name = global::ValraBex.Settings.DecodeString("bW5taGtiWmU7bm1 taGc.");
            this.helpButton.Size = new System.Drawing.Size(77, 30);
            this.helpButton.TabIndex = 7;
            this.helpButton.Text = global::ValraBex.Settings.DecodeString("H 01 ubWhrY lplJycn");
            this.helpButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.OnHelpButtonClick);
            //
            // licenseButton
            //
            this.licenseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.licenseButton.AutoSize = true;
            this.licenseButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.licenseButton.FlatAppearance.BorderSize = 0;
            this.licenseButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.licenseButton.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.licenseButton.Image = global::ValraBex.Properties.Resources.key;
            this.licenseButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.licenseButton.Location = new System.Drawing.Point(410, 283);
            this.licenseButton.Name = global::ValraBex.Settings.DecodeString("ZWJ cXmd sXjtubW1oZw..");
            this.licenseButton.Padding = new System.Windows.Forms.Padding(0, 3, 0, 4);
            this.licenseButton.Size = new System.Drawing.Size(218, 30);
            this.licenseButton.TabIndex = 8;
            this.licenseButton.Text = global::ValraBex.Settings.DecodeString("GU1rYlplGWViXF5nbF4ZI VxlYlxkGW1oGV 5nbV5rGWViXF5n bF4Z ZF5yIg..");
            this.licenseButton.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.licenseButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.licenseButton.UseMnemonic = false;
            this.licenseButton.UseVisualStyleBackColor = true;
            this.licenseButton.Click += new System.EventHandler(this.OnLicenseButtonClick);
            //
            // OptionsForm
            //
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(911, 324);
            this.Controls.Add(this.licenseButton);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.copyFromButton);
            this.Controls.Add(this.logoPictureBox);
            this.Controls.Add(this.resetButton);
            this.Controls.Add(this.scriptButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.removeButton);
            this.Controls.Add(this.addButton);
            this.Controls.Add(this.enabledCheckBox);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.exeListView);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(900, 230);
            this.Name = global::ValraBex.Settings.DecodeString("TF5tb WJnY Gw-aGtm");
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = global::ValraBex.Settings.DecodeString("Pm dt a 2JaZxk6bW1aXGE.");
            this.Shown += new System.EventHandler(this.OnFormShown);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.OnFormPaint);
            ((System.ComponentModel.ISupportInitialize)(this.exeListView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Button cancelButton;
        private CheckBox enabledCheckBox;
        private Button addButton;
        private Button removeButton;
        private Button okButton;
        private ComponentOwl.BetterListView.BetterListView exeListView;
        private ComponentOwl.BetterListView.BetterListViewColumnHeader childDebuggingColumn;
        private ComponentOwl.BetterListView.BetterListViewColumnHeader onAttachActionColumn;
        private ComponentOwl.BetterListView.BetterListViewColumnHeader conditionColumn;
        private Button scriptButton;
        private Button resetButton;
        private PictureBox logoPictureBox;
        private Button copyFromButton;
        private Button helpButton;
        private Button licenseButton;
    }
}
