using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ValraBex
{
    /// <summary>
    /// The dialog the options dialog's script button opens: the product's title, the add-in's
    /// version and the summary of the last licence check.
    /// </summary>
    class AboutForm : Form
    {
        private IContainer components = null;
        private PictureBox logoPictureBox;
        private Label titleLabel;
        private Label versionLabel;
        private Label licenseLabel;
        private Button okButton;

        public AboutForm()
        {
            InitializeComponent();
        }

        private void FormPaint(object sender, PaintEventArgs e)
        {
            Util.PaintMenuBackground(sender, e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            logoPictureBox = new PictureBox();
            titleLabel = new Label();
            versionLabel = new Label();
            licenseLabel = new Label();
            okButton = new Button();
            ((ISupportInitialize)logoPictureBox).BeginInit();
            this.SuspendLayout();
            //
            // logoPictureBox
            //
            logoPictureBox.Image = ValraBex.Properties.Resources.Solmeria_48;
            logoPictureBox.Location = new Point(16, 12);
            logoPictureBox.Size = new Size(48, 48);
            logoPictureBox.SizeMode = PictureBoxSizeMode.AutoSize;
            logoPictureBox.TabIndex = 0;
            logoPictureBox.TabStop = false;
            //
            // titleLabel
            //
            titleLabel.AutoSize = true;
            titleLabel.BackColor = Color.Transparent;
            titleLabel.Font = new Font(this.Font, FontStyle.Bold);
            titleLabel.Location = new Point(93, 12);
            titleLabel.TabIndex = 1;
            titleLabel.Text = Consts.Title;
            //
            // versionLabel
            //
            versionLabel.AutoSize = true;
            versionLabel.BackColor = Color.Transparent;
            versionLabel.Location = new Point(93, 32);
            versionLabel.TabIndex = 2;
            versionLabel.Text = typeof(AboutForm).Assembly.GetName().Version.ToString();
            //
            // licenseLabel
            //
            licenseLabel.AutoSize = true;
            licenseLabel.BackColor = Color.Transparent;
            licenseLabel.Location = new Point(93, 52);
            licenseLabel.TabIndex = 3;
            licenseLabel.Text = Settings.LicenseSummary;
            //
            // okButton
            //
            okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            okButton.DialogResult = DialogResult.OK;
            okButton.Location = new Point(248, 95);
            okButton.Size = new Size(75, 23);
            okButton.TabIndex = 4;
            okButton.Text = Settings.DecodeString("SEQ.");
            okButton.UseVisualStyleBackColor = true;
            //
            // AboutForm
            //
            this.AcceptButton = okButton;
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.CancelButton = okButton;
            this.ClientSize = new Size(335, 130);
            this.Controls.Add(okButton);
            this.Controls.Add(licenseLabel);
            this.Controls.Add(versionLabel);
            this.Controls.Add(titleLabel);
            this.Controls.Add(logoPictureBox);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = Consts.Title;
            this.Paint += new PaintEventHandler(FormPaint);
            ((ISupportInitialize)logoPictureBox).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
