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
            if (days == 1) daysLeftLabel.Text = daysLeftLabel.Text.Replace(Globals.Unscramble("XVpybA.."), Globals.Unscramble("XVpy"));
            if (days == 0) expiredLabel.Visible = true;
        }

        #endregion // Construction

        private void BuyNowClicked(object sender, EventArgs e)
        {
            // Opens the purchase page in the default browser.
            Process.Start(Globals.Unscramble("YW1 taTMoKF 5n bWtiWmcnXGhmKFptbVpcYShbbnJnaHAnYW1mZQ.."));
        }

        private void FormPaint(object sender, PaintEventArgs e)
        {
            PictureTransparencyBorder.PaintBorder(sender, e);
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
            logoPictureBox.Name = Globals.Unscramble("aWJcbW5rXjtocSo.");
            logoPictureBox.Size = new Size(48, 48);
            logoPictureBox.SizeMode = PictureBoxSizeMode.AutoSize;
            logoPictureBox.TabIndex = 13;
            logoPictureBox.TabStop = false;
            //
            // headerLabel
            //
            headerLabel.BackColor = Color.Transparent;
            headerLabel.Font = new Font(Globals.Unscramble("RmJc a2hsaF 9tG UxaZ2wZTF 5rYl8."), 10f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            headerLabel.Location = new Point(104, 27);
            headerLabel.Name = Globals.Unscramble("ZVpbXmUq");
            headerLabel.Size = new Size(197, 23);
            headerLabel.TabIndex = 0;
            headerLabel.Text = Globals.Unscramble("Um huGWFa b14.");
            headerLabel.TextAlign = ContentAlignment.TopCenter;
            //
            // daysLabel
            //
            daysLabel.BackColor = Color.Transparent;
            daysLabel.Font = new Font(Globals.Unscramble("Rm Jca2hsaF9tG UxaZ2wZ TF5rYl8."), 30f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            daysLabel.Location = new Point(104, 53);
            daysLabel.Name = Globals.Unscramble("X GhuZ21FWlteZQ..");
            daysLabel.Size = new Size(197, 44);
            daysLabel.TabIndex = 1;
            daysLabel.Text = Globals.Unscramble("K ik.");
            daysLabel.TextAlign = ContentAlignment.TopCenter;
            //
            // daysLeftLabel
            //
            daysLeftLabel.BackColor = Color.Transparent;
            daysLeftLabel.Font = new Font(Globals.Unscramble("R mJca2h s aF9t GU xaZ 2wZTF5rYl8."), 10f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            daysLeftLabel.Location = new Point(104, 103);
            daysLeftLabel.Name = Globals.Unscramble("XV pybEVaW15l");
            daysLeftLabel.Size = new Size(197, 19);
            daysLeftLabel.TabIndex = 2;
            daysLeftLabel.Text = Globals.Unscramble("X 2teXhlta2J aZRldWn JsGWVeX20n");
            daysLeftLabel.TextAlign = ContentAlignment.TopCenter;
            //
            // buyNowButton
            //
            buyNowButton.Font = new Font(Globals.Unscramble("Rm J c a2 hsaF9tGUxaZ2wZTF5rYl8."), 8.25f, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
            buyNowButton.Location = new Point(208, 153);
            buyNowButton.Name = Globals.Unscramble("W25yR2hw O25 tbWhn");
            buyNowButton.Size = new Size(75, 23);
            buyNowButton.TabIndex = 5;
            buyNowButton.Text = Globals.Unscramble("O25yGWdocA..");
            buyNowButton.UseVisualStyleBackColor = true;
            buyNowButton.Click += new EventHandler(BuyNowClicked);
            //
            // okButton
            //
            okButton.DialogResult = DialogResult.Cancel;
            okButton.Location = new Point(122, 153);
            okButton.Name = Globals.Unscramble("aGQ 7bm1t aGc.");
            okButton.Size = new Size(75, 23);
            okButton.TabIndex = 4;
            okButton.Text = Globals.Unscramble("SEQ.");
            okButton.UseVisualStyleBackColor = true;
            //
            // expiredLabel
            //
            expiredLabel.BackColor = Color.Transparent;
            expiredLabel.Location = new Point(91, 128);
            expiredLabel.Name = Globals.Unscramble("Zm5sbT t uckVaW15l");
            expiredLabel.Size = new Size(234, 19);
            expiredLabel.TabIndex = 3;
            expiredLabel.Text = Globals.Unscramble("Um huGWZubG0ZW25yG VoZZWJcXmdsXhltaBlubF4ZPmdta2JaZxk6bW1aXGEn");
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
            this.Name = Globals.Unscramble("T WtiWmVLXmZiZ11eaw..");
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = Globals.Unscramble("Pmdta2J aZ xk6b W 1aXGE.");
            this.Paint += new PaintEventHandler(FormPaint);
            ((ISupportInitialize)logoPictureBox).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
