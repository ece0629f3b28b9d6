/*
 * A dialog edits a _Condition. The second constructor copies the condition's fields into text
 * boxes, and populateCondition copies the box contents back, so a caller can build the form from a
 * condition, show it, and then write the edits into the same or another _Condition. Two groups of
 * boxes are filled only when the file name in exePattern matches a name from
 * Settings.DecodeString; otherwise they are disabled. _Condition holds six string fields, which
 * isEmpty tests and ToString joins.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.CommandBars;
using System.Resources;
using System.Windows.Forms;
using System.IO;

namespace ValraBex {
	internal class CommandHelper {
		public static void AddCommand(	object addInInstance, EnvDTE80.DTE2 dte,
			string name, string text, int icon, string tip, string defaultBindings, CommandBar commandBar) {
		}
	}
	public class ConditionForm : System.Windows.Forms.Form {
		private System.ComponentModel.IContainer components = null;

		public ConditionForm() { InitializeComponent(); }

		/// <summary>
		/// Chains to the parameterless constructor so the controls exist before any box is filled;
		/// the pattern is appended to the title set in InitializeComponent.
		/// </summary>
		public ConditionForm(_Condition condition, string exePattern) : this() {
			this.Text += Settings.DecodeString("GV 9oaxk.") + exePattern;
			this.commandLineTextBox.Text = condition.commandLine;
			this.usernameTextBox.Text = condition.username;
			this.captionTextBox.Text = condition.caption;
			// GetFileName drops the directory and ToLowerInvariant makes the match
			// case-insensitive, so "C:\dir\App.EXE" is compared as "app.exe".
			if (Path.GetFileName(exePattern).ToLowerInvariant() == Settings.DecodeString("c C x waS decV4.")) w3wpAppPoolTextBox.Text = condition.w3wpAppPool;
			else w3wpAppPoolTextBox.Enabled = false;
			if (Path.GetFileName(exePattern).ToLowerInvariant() == Settings.DecodeString("YmJs XnFpa15 sbCdecV4.")) {
				iisexpressAppPoolTextBox.Text = condition.iisexpressAppPool;
				iisexpressWebSiteTextBox.Text = condition.iisexpressWebSite; }
			else {
				iisexpressAppPoolTextBox.Enabled = false;
				iisexpressWebSiteTextBox.Enabled = false; }
		}

		/// <summary>
		/// All six fields are copied with no check on Enabled; a disabled box was never filled and
		/// keeps the empty text it started with, so its field is written as "".
		/// </summary>
		public void populateCondition(_Condition condition) {
			condition.commandLine = commandLineTextBox.Text;
			condition.username = usernameTextBox.Text;
			condition.caption = captionTextBox.Text;
			condition.w3wpAppPool = w3wpAppPoolTextBox.Text;
			condition.iisexpressAppPool = iisexpressAppPoolTextBox.Text;
			condition.iisexpressWebSite = iisexpressWebSiteTextBox.Text; }

		private void ConditionForm_Paint(object sender, System.Windows.Forms.PaintEventArgs e) { Util.PaintMenuBackground(sender, e); }

		protected override void Dispose(bool disposing) {
			// Only the disposing path releases the components container, and only if one was
			// created.
			if (disposing && (components != null)) components.Dispose();
			base.Dispose( disposing );
		}

		/// <summary>
		/// Builds the layout. Setting DialogResult on the OK and Cancel buttons and assigning them
		/// to AcceptButton and CancelButton lets Enter and Escape close the dialog with that
		/// result.
		/// </summary>
		private void InitializeComponent() {
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.descriptionLabel = new System.Windows.Forms.Label();
			this.commandLineLabel = new System.Windows.Forms.Label();
			this.usernameLabel = new System.Windows.Forms.Label();
			this.generalGroupBox = new System.Windows.Forms.GroupBox();
			this.captionHintLabel = new System.Windows.Forms.Label();
			this.captionTextBox = new System.Windows.Forms.TextBox();
			this.captionLabel = new System.Windows.Forms.Label();
			this.usernameTextBox = new System.Windows.Forms.TextBox();
			this.commandLineTextBox = new System.Windows.Forms.TextBox();
			this.w3wpGroupBox = new System.Windows.Forms.GroupBox();
			this.w3wpAppPoolTextBox = new System.Windows.Forms.TextBox();
			this.w3wpAppPoolLabel = new System.Windows.Forms.Label();
			this.iisexpressGroupBox = new System.Windows.Forms.GroupBox();
			this.iisexpressWebSiteTextBox = new System.Windows.Forms.TextBox();
			this.iisexpressAppPoolTextBox = new System.Windows.Forms.TextBox();
			this.iisexpressWebSiteLabel = new System.Windows.Forms.Label();
			this.iisexpressAppPoolLabel = new System.Windows.Forms.Label();
			this.logoPictureBox = new System.Windows.Forms.PictureBox();
			this.generalGroupBox.SuspendLayout();
			this.w3wpGroupBox.SuspendLayout();
			this.iisexpressGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(507, 398);
			this.cancelButton.Name = Settings.DecodeString("X F pnXF5lO25tbWhn");
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 5;
			this.cancelButton.Text = Settings.DecodeString("PFpnXF5l");
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// okButton
			// 
			this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(426, 398);
			this.okButton.Name = Settings.DecodeString("aGQ7 bm 1 taGc.");
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 4;
			this.okButton.Text = Settings.DecodeString("SEQ.");
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// descriptionLabel
			// 
			this.descriptionLabel.AutoSize = true;
			this.descriptionLabel.Location = new System.Drawing.Point(104, 18);
			this.descriptionLabel.Name = Settings.DecodeString("ZV pb XmUq");
			this.descriptionLabel.Size = new System.Drawing.Size(270, 13);
			this.descriptionLabel.TabIndex = 0;
			this.descriptionLabel.Text = Settings.DecodeString("SGd l chlabW 1 aXGEZcGF eZ xla ZWUZaF8Z bWFe GWxpXlxi X2J eXRl ca Gdd Y m 1iaGdsGVprXhlmXm0z");
			// 
			// commandLineLabel
			// 
			this.commandLineLabel.AutoSize = true;
			this.commandLineLabel.Location = new System.Drawing.Point(17, 27);
			this.commandLineLabel.Name = Settings.DecodeString("Z VpbXmUr");
			this.commandLineLabel.Size = new System.Drawing.Size(140, 13);
			this.commandLineLabel.TabIndex = 0;
			this.commandLineLabel.Text = Settings.DecodeString("TWFeGVxoZmZaZ10 ZZWJnXhlcaGdtWmJnbDM.");
			// 
			// usernameLabel
			// 
			this.usernameLabel.AutoSize = true;
			this.usernameLabel.Location = new System.Drawing.Point(17, 55);
			this.usernameLabel.Name = Settings.DecodeString("ZV pbXmUs");
			this.usernameLabel.Size = new System.Drawing.Size(121, 13);
			this.usernameLabel.TabIndex = 2;
			this.usernameLabel.Text = Settings.DecodeString("TWF e GW5 sXmtnWmZe GV x oZ21aYmdsMw..");
			// 
			// generalGroupBox
			// 
			this.generalGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.generalGroupBox.Controls.Add(this.captionHintLabel);
			this.generalGroupBox.Controls.Add(this.captionTextBox);
			this.generalGroupBox.Controls.Add(this.captionLabel);
			this.generalGroupBox.Controls.Add(this.usernameTextBox);
			this.generalGroupBox.Controls.Add(this.commandLineTextBox);
			this.generalGroupBox.Controls.Add(this.commandLineLabel);
			this.generalGroupBox.Controls.Add(this.usernameLabel);
			this.generalGroupBox.Location = new System.Drawing.Point(107, 47);
			this.generalGroupBox.Name = Settings.DecodeString("YGtobm k7aHEq");
			this.generalGroupBox.Size = new System.Drawing.Size(475, 135);
			this.generalGroupBox.TabIndex = 1;
			this.generalGroupBox.TabStop = false;
			this.generalGroupBox.Text = Settings.DecodeString("OmV lGWlr aFxebG xebA..");
			// 
			// captionHintLabel
			// 
			this.captionHintLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.captionHintLabel.AutoSize = true;
			this.captionHintLabel.Location = new System.Drawing.Point(164, 105);
			this.captionHintLabel.Name = Settings.DecodeString("ZVpbXmUx");
			this.captionHintLabel.Size = new System.Drawing.Size(295, 13);
			this.captionHintLabel.TabIndex = 6;
			this.captionHintLabel.Text = Settings.DecodeString("I U 1ibW VeGWJsGWhnZXIZ XGhma Vp rXl0ZcGFeZxl abW1a XGFiZ 2AZ bWgZXnFibG1 iZ2AZ a WtoXF5sbF5sJyI.");
			// 
			// captionTextBox
			// 
			this.captionTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.captionTextBox.Location = new System.Drawing.Point(163, 80);
			this.captionTextBox.Name = Settings.DecodeString("XF ppbWJoZ01ecW 07aHE.");
			this.captionTextBox.Size = new System.Drawing.Size(295, 20);
			this.captionTextBox.TabIndex = 5;
			// 
			// captionLabel
			// 
			this.captionLabel.AutoSize = true;
			this.captionLabel.Location = new System.Drawing.Point(17, 83);
			this.captionLabel.Name = Settings.DecodeString("Z Vp bXmUw");
			this.captionLabel.Size = new System.Drawing.Size(130, 13);
			this.captionLabel.TabIndex = 4;
			this.captionLabel.Text = Settings.DecodeString("TWFeGXBiZ 1 1ocBltYm 1lXhl caGdtWmJnbDM.");
			// 
			// usernameTextBox
			// 
			this.usernameTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.usernameTextBox.Location = new System.Drawing.Point(163, 52);
			this.usernameTextBox.Name = Settings.DecodeString("bmxea2daZl5NX nF tO2hx");
			this.usernameTextBox.Size = new System.Drawing.Size(295, 20);
			this.usernameTextBox.TabIndex = 3;
			// 
			// commandLineTextBox
			// 
			this.commandLineTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.commandLineTextBox.Location = new System.Drawing.Point(163, 24);
			this.commandLineTextBox.Name = Settings.DecodeString("X Gh mZlpn XU ViZ15NXnFtO2hx");
			this.commandLineTextBox.Size = new System.Drawing.Size(295, 20);
			this.commandLineTextBox.TabIndex = 1;
			// 
			// w3wpGroupBox
			// 
			this.w3wpGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.w3wpGroupBox.Controls.Add(this.w3wpAppPoolTextBox);
			this.w3wpGroupBox.Controls.Add(this.w3wpAppPoolLabel);
			this.w3wpGroupBox.Location = new System.Drawing.Point(107, 203);
			this.w3wpGroupBox.Name = Settings.DecodeString("YGto bm k7aHEr");
			this.w3wpGroupBox.Size = new System.Drawing.Size(475, 62);
			this.w3wpGroupBox.TabIndex = 2;
			this.w3wpGroupBox.TabStop = false;
			this.w3wpGroupBox.Text = Settings.DecodeString("cCxwaS decV4.");
			// 
			// w3wpAppPoolTextBox
			// 
			this.w3wpAppPoolTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.w3wpAppPoolTextBox.Location = new System.Drawing.Point(163, 24);
			this.w3wpAppPoolTextBox.Name = Settings.DecodeString("cCxwaTppaUloaGV NXnFtO2hx");
			this.w3wpAppPoolTextBox.Size = new System.Drawing.Size(295, 20);
			this.w3wpAppPoolTextBox.TabIndex = 1;
			// 
			// w3wpAppPoolLabel
			// 
			this.w3wpAppPoolLabel.AutoSize = true;
			this.w3wpAppPoolLabel.Location = new System.Drawing.Point(17, 27);
			this.w3wpAppPoolLabel.Name = Settings.DecodeString("ZVpbXmUt");
			this.w3wpAppPoolLabel.Size = new System.Drawing.Size(83, 13);
			this.w3wpAppPoolLabel.TabIndex = 0;
			this.w3wpAppPoolLabel.Text = Settings.DecodeString("T WFeGVppaRlp aGhlGWJ sMw..");
			// 
			// iisexpressGroupBox
			// 
			this.iisexpressGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.iisexpressGroupBox.Controls.Add(this.iisexpressWebSiteTextBox);
			this.iisexpressGroupBox.Controls.Add(this.iisexpressAppPoolTextBox);
			this.iisexpressGroupBox.Controls.Add(this.iisexpressWebSiteLabel);
			this.iisexpressGroupBox.Controls.Add(this.iisexpressAppPoolLabel);
			this.iisexpressGroupBox.Location = new System.Drawing.Point(107, 286);
			this.iisexpressGroupBox.Name = Settings.DecodeString("YGt obmk 7aHEs");
			this.iisexpressGroupBox.Size = new System.Drawing.Size(475, 88);
			this.iisexpressGroupBox.TabIndex = 3;
			this.iisexpressGroupBox.TabStop = false;
			this.iisexpressGroupBox.Text = Settings.DecodeString("YmJsXnFpa15s bCdecV4.");
			// 
			// iisexpressWebSiteTextBox
			// 
			this.iisexpressWebSiteTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.iisexpressWebSiteTextBox.Location = new System.Drawing.Point(163, 50);
			this.iisexpressWebSiteTextBox.Name = Settings.DecodeString("Y mJsXnF pa15 sbFB e W0xibV5N XnFtO2hx");
			this.iisexpressWebSiteTextBox.Size = new System.Drawing.Size(295, 20);
			this.iisexpressWebSiteTextBox.TabIndex = 3;
			// 
			// iisexpressAppPoolTextBox
			// 
			this.iisexpressAppPoolTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.iisexpressAppPoolTextBox.Location = new System.Drawing.Point(163, 23);
			this.iisexpressAppPoolTextBox.Name = Settings.DecodeString("YmJsXn Fpa15sbDp paU lo aGV NXnFtO2hx");
			this.iisexpressAppPoolTextBox.Size = new System.Drawing.Size(295, 20);
			this.iisexpressAppPoolTextBox.TabIndex = 1;
			// 
			// iisexpressWebSiteLabel
			// 
			this.iisexpressWebSiteLabel.AutoSize = true;
			this.iisexpressWebSiteLabel.Location = new System.Drawing.Point(17, 53);
			this.iisexpressWebSiteLabel.Name = Settings.DecodeString("Z VpbXmUv");
			this.iisexpressWebSiteLabel.Size = new System.Drawing.Size(110, 13);
			this.iisexpressWebSiteLabel.TabIndex = 2;
			this.iisexpressWebSiteLabel.Text = Settings.DecodeString("TW FeG XBeWxlsYm1eGW daZl4ZYmwz");
			// 
			// iisexpressAppPoolLabel
			// 
			this.iisexpressAppPoolLabel.AutoSize = true;
			this.iisexpressAppPoolLabel.Location = new System.Drawing.Point(17, 26);
			this.iisexpressAppPoolLabel.Name = Settings.DecodeString("ZVpbXmUu");
			this.iisexpressAppPoolLabel.Size = new System.Drawing.Size(83, 13);
			this.iisexpressAppPoolLabel.TabIndex = 0;
			this.iisexpressAppPoolLabel.Text = Settings.DecodeString("TWFeGVppaR lpa GhlGWJsMw..");
			// 
			// logoPictureBox
			// 
			this.logoPictureBox.BackColor = System.Drawing.Color.Transparent;
			this.logoPictureBox.Image = global::ValraBex.Properties.Resources.Solmeria_48;
			this.logoPictureBox.InitialImage = global::ValraBex.Properties.Resources.Solmeria_48;
			this.logoPictureBox.Location = new System.Drawing.Point(0, 17);
			this.logoPictureBox.Name = Settings.DecodeString("aWJ cb W 5rXjtocSo.");
			this.logoPictureBox.Size = new System.Drawing.Size(79, 50);
			this.logoPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.logoPictureBox.TabIndex = 17;
			this.logoPictureBox.TabStop = false;
			// 
			// ConditionForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(606, 436);
			this.Controls.Add(this.logoPictureBox);
			this.Controls.Add(this.iisexpressGroupBox);
			this.Controls.Add(this.w3wpGroupBox);
			this.Controls.Add(this.generalGroupBox);
			this.Controls.Add(this.descriptionLabel);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(622, 475);
			this.Name = Settings.DecodeString("PGhnXWJtYm hnP2hrZg..");
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = Settings.DecodeString("PGhnXWJtYmhnW m UZ Om 1tWlxh");
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.ConditionForm_Paint);
			this.generalGroupBox.ResumeLayout(false);
			this.generalGroupBox.PerformLayout();
			this.w3wpGroupBox.ResumeLayout(false);
			this.w3wpGroupBox.PerformLayout();
			this.iisexpressGroupBox.ResumeLayout(false);
			this.iisexpressGroupBox.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Label descriptionLabel;
		private System.Windows.Forms.Label commandLineLabel;
		private System.Windows.Forms.Label usernameLabel;
		private System.Windows.Forms.GroupBox generalGroupBox;
		private System.Windows.Forms.GroupBox w3wpGroupBox;
		private System.Windows.Forms.Label w3wpAppPoolLabel;
		private System.Windows.Forms.GroupBox iisexpressGroupBox;
		private System.Windows.Forms.Label iisexpressWebSiteLabel;
		private System.Windows.Forms.Label iisexpressAppPoolLabel;
		/// <summary>
		/// Public so code outside the form can read or set these boxes directly, besides using
		/// populateCondition.
		/// </summary>
		public System.Windows.Forms.TextBox usernameTextBox;
		public System.Windows.Forms.TextBox commandLineTextBox;
		public System.Windows.Forms.TextBox w3wpAppPoolTextBox;
		public System.Windows.Forms.TextBox iisexpressWebSiteTextBox;
		public System.Windows.Forms.TextBox iisexpressAppPoolTextBox;
		private System.Windows.Forms.PictureBox logoPictureBox;
		public System.Windows.Forms.TextBox captionTextBox;
		private System.Windows.Forms.Label captionLabel;
		private System.Windows.Forms.Label captionHintLabel;
	}
	public class _Condition {
		/// <summary>
		/// Fields are compared with "" by value, so a field set to null makes this false.
		/// </summary>
		public bool isEmpty() { return (username == "" && commandLine == "" && caption == "" && w3wpAppPool == "" && iisexpressAppPool == "" && iisexpressWebSite == ""); }

		/// <summary>
		/// Joins the non-empty fields in a fixed order (command line, user, caption, app pool, IIS
		/// Express pool, site); with all fields empty it returns Consts.NoCondition instead of an empty
		/// string.
		/// </summary>
		public override string ToString() {
			List<string> parts = new List<string>();
			if (commandLine != "") parts.Add(commandLine);
			if (username != "") parts.Add(username);
			if (caption != "") parts.Add(caption);
			if (w3wpAppPool != "") parts.Add(w3wpAppPool);
			if (iisexpressAppPool != "") parts.Add(iisexpressAppPool);
			if (iisexpressWebSite != "") parts.Add(iisexpressWebSite);
			string s = String.Join(Settings.DecodeString("J Rk."), parts.ToArray());
			// When every field is "", parts is empty and Join gives "", which is replaced here;
			// with commandLine "a" and caption "b" set, the result is "a", the separator, then
			// "b".
			if (s == "") s = Consts.NoCondition;
			return s; }

		/// <summary>
		/// Every field starts as "", so a new instance is empty by isEmpty.
		/// </summary>
		public string username = "";
		public string commandLine = "";
		public string caption = "";
		public string w3wpAppPool = "";
		public string iisexpressAppPool = "";
		public string iisexpressWebSite = "";
	}
} // namespace ValraBex
