using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

namespace ValraBex
{
    /// <summary>
    /// Shows how many trial days are left, with a link to buy and a notice when none are left.
    /// </summary>
    public class TrialReminder : Form
    {
        private IContainer components = null;
        private PictureBox logoPictureBox;
        private Label headerLabel;
        private Label daysLabel;
        private Label daysLeftLabel;
        private Button buyNowButton;
        private Button okButton;
        private Label expiredLabel;

        #region Construction

        /// <summary>
        /// A days value of 0 shows the expired notice, and 1 changes the label text from plural to
        /// singular.
        /// </summary>
        public TrialReminder(int days)
        {
            InitializeComponent();

            daysLabel.Text = days.ToString();
            if (days == 1) daysLeftLabel.Text = daysLeftLabel.Text.Replace(Settings.DecodeString("XVpybA.."), Settings.DecodeString("XVpy"));
            if (days == 0) expiredLabel.Visible = true;
        }

        #endregion // Construction

        private void BuyNowClicked(object sender, EventArgs e)
        {
            // Opens the purchase page in the default browser.
            Process.Start(Settings.DecodeString("YW1 taTMoKF 5n bWtiWmcnXGhmKFptbVpcYShbbnJnaHAnYW1mZQ.."));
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
            headerLabel = new Label();
            daysLabel = new Label();
            daysLeftLabel = new Label();
            buyNowButton = new Button();
            okButton = new Button();
            expiredLabel = new Label();
            ((ISupportInitialize)logoPictureBox).BeginInit();
            this.SuspendLayout();
            //
            // logoPictureBox
            //
            logoPictureBox.Image = ValraBex.Properties.Resources.Solmeria_48;
            logoPictureBox.Location = new Point(17, 13);
            logoPictureBox.Name = Settings.DecodeString("aWJcbW5rXjtocSo.");
            logoPictureBox.Size = new Size(48, 48);
            logoPictureBox.SizeMode = PictureBoxSizeMode.AutoSize;
            logoPictureBox.TabIndex = 13;
            logoPictureBox.TabStop = false;
            //
            // headerLabel
            //
            headerLabel.BackColor = Color.Transparent;
            headerLabel.Font = new Font(Settings.DecodeString("RmJc a2hsaF 9tG UxaZ2wZTF 5rYl8."), 10f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            headerLabel.Location = new Point(104, 27);
            headerLabel.Name = Settings.DecodeString("ZVpbXmUq");
            headerLabel.Size = new Size(197, 23);
            headerLabel.TabIndex = 0;
            headerLabel.Text = Settings.DecodeString("Um huGWFa b14.");
            headerLabel.TextAlign = ContentAlignment.TopCenter;
            //
            // daysLabel
            //
            daysLabel.BackColor = Color.Transparent;
            daysLabel.Font = new Font(Settings.DecodeString("Rm Jca2hsaF9tG UxaZ2wZ TF5rYl8."), 30f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            daysLabel.Location = new Point(104, 53);
            daysLabel.Name = Settings.DecodeString("X GhuZ21FWlteZQ..");
            daysLabel.Size = new Size(197, 44);
            daysLabel.TabIndex = 1;
            daysLabel.Text = Settings.DecodeString("K ik.");
            daysLabel.TextAlign = ContentAlignment.TopCenter;
            //
            // daysLeftLabel
            //
            daysLeftLabel.BackColor = Color.Transparent;
            daysLeftLabel.Font = new Font(Settings.DecodeString("R mJca2h s aF9t GU xaZ 2wZTF5rYl8."), 10f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            daysLeftLabel.Location = new Point(104, 103);
            daysLeftLabel.Name = Settings.DecodeString("XV pybEVaW15l");
            daysLeftLabel.Size = new Size(197, 19);
            daysLeftLabel.TabIndex = 2;
            daysLeftLabel.Text = Settings.DecodeString("X 2teXhlta2J aZRldWn JsGWVeX20n");
            daysLeftLabel.TextAlign = ContentAlignment.TopCenter;
            //
            // buyNowButton
            //
            buyNowButton.Font = new Font(Settings.DecodeString("Rm J c a2 hsaF9tGUxaZ2wZTF5rYl8."), 8.25f, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
            buyNowButton.Location = new Point(208, 153);
            buyNowButton.Name = Settings.DecodeString("W25yR2hw O25 tbWhn");
            buyNowButton.Size = new Size(75, 23);
            buyNowButton.TabIndex = 5;
            buyNowButton.Text = Settings.DecodeString("O25yGWdocA..");
            buyNowButton.UseVisualStyleBackColor = true;
            buyNowButton.Click += new EventHandler(BuyNowClicked);
            //
            // okButton
            //
            okButton.DialogResult = DialogResult.Cancel;
            okButton.Location = new Point(122, 153);
            okButton.Name = Settings.DecodeString("aGQ 7bm1t aGc.");
            okButton.Size = new Size(75, 23);
            okButton.TabIndex = 4;
            okButton.Text = Settings.DecodeString("SEQ.");
            okButton.UseVisualStyleBackColor = true;
            //
            // expiredLabel
            //
            expiredLabel.BackColor = Color.Transparent;
            expiredLabel.Location = new Point(91, 128);
            expiredLabel.Name = Settings.DecodeString("Zm5sbT t uckVaW15l");
            expiredLabel.Size = new Size(234, 19);
            expiredLabel.TabIndex = 3;
            expiredLabel.Text = Settings.DecodeString("Um huGWZubG0ZW25yG VoZZWJcXmdsXhltaBlubF4ZPmdta2JaZxk6bW1aXGEn");
            expiredLabel.TextAlign = ContentAlignment.TopCenter;
            expiredLabel.Visible = false;
            //
            // TrialReminder
            //
            this.AcceptButton = buyNowButton;
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.CancelButton = okButton;
            this.ClientSize = new Size(335, 206);
            this.Controls.Add(expiredLabel);
            this.Controls.Add(okButton);
            this.Controls.Add(buyNowButton);
            this.Controls.Add(daysLeftLabel);
            this.Controls.Add(daysLabel);
            this.Controls.Add(headerLabel);
            this.Controls.Add(logoPictureBox);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = Settings.DecodeString("T WtiWmVLXmZiZ11eaw..");
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = Settings.DecodeString("Pmdta2J aZ xk6b W 1aXGE.");
            this.Paint += new PaintEventHandler(FormPaint);
            ((ISupportInitialize)logoPictureBox).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
