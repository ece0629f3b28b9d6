using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ValraBex
{
    /// <summary>
    /// Shows the stored licence key, checks it again on every edit, and fills in the name and
    /// number labels when it is valid.
    /// </summary>
    class LicenceForm : Form
    {
        private IContainer components;
        private PictureBox logoPictureBox;
        private Label promptLabel;
        private TextBox licenceTextBox;
        private Label nameCaptionLabel;
        private Label numberCaptionLabel;
        private Button closeButton;
        private Label nameLabel;
        private Label numberLabel;
        private Timer errorTimer;
        private string pendingError = "";

        public LicenceForm()
        {
            InitializeComponent();
            // Settings are loaded before the key is read, so the text box starts with the saved
            // key.
            Settings.Load();
            licenceTextBox.Text = Settings.LicenseKey;
            // With a valid licence the close button gets focus, so the caret doesn't land in the
            // key box.
            if (Settings.IsLicensed)
            {
                closeButton.Select();
                closeButton.Focus();
            }
        }

        /// <summary>
        /// Saves on every keystroke, so a partly typed key is stored as well, and only a key that
        /// verifies fills the labels.
        /// </summary>
        private void LicenceTextChanged(object sender, EventArgs e)
        {
            Settings.LicenseKey = licenceTextBox.Text;
            Settings.Save();
            string name, number, error;
            if (Licence.Verify(licenceTextBox.Text, out name, out number, out error))
            {
                nameLabel.Text = name;
                numberLabel.Text = number;
                return;
            }
            nameLabel.Text = Settings.DecodeString("IU 5nZGdocGci");
            numberLabel.Text = Settings.DecodeString("IU 5 n Z GdocGci");
            // An empty box means the key was cleared, so no error is queued for it.
            if (licenceTextBox.Text != "")
            {
                // The message is shown later by the timer, not from inside TextChanged, so the box
                // can finish taking the change first.
                pendingError = error;
                errorTimer.Enabled = true;
            }
        }

        /// <summary>
        /// The timer stops itself on the first tick, so each queued error is shown at most once.
        /// </summary>
        private void ErrorTimerTick(object sender, EventArgs e)
        {
            string message = pendingError;
            pendingError = "";
            errorTimer.Enabled = false;
            if (message != "") MessageBox.Show(message, Consts.Title, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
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
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(LicenceForm));
            logoPictureBox = new PictureBox();
            promptLabel = new Label();
            licenceTextBox = new TextBox();
            nameCaptionLabel = new Label();
            numberCaptionLabel = new Label();
            closeButton = new Button();
            nameLabel = new Label();
            numberLabel = new Label();
            errorTimer = new Timer(components);
            ((ISupportInitialize)logoPictureBox).BeginInit();
            this.SuspendLayout();
            //
            // logoPictureBox
            //
            logoPictureBox.Image = ValraBex.Properties.Resources.Solmeria_48;
            logoPictureBox.Location = new Point(16, 12);
            logoPictureBox.Name = Settings.DecodeString("a WJc bW 5 rXjtocSo.");
            logoPictureBox.Size = new Size(48, 48);
            logoPictureBox.SizeMode = PictureBoxSizeMode.AutoSize;
            logoPictureBox.TabIndex = 7;
            logoPictureBox.TabStop = false;
            //
            // promptLabel
            //
            promptLabel.AutoSize = true;
            promptLabel.BackColor = Color.Transparent;
            promptLabel.Location = new Point(93, 12);
            promptLabel.Name = Settings.DecodeString("Z VpbXmUq");
            promptLabel.Size = new Size(174, 13);
            promptLabel.TabIndex = 8;
            promptLabel.Text = Settings.DecodeString("SWVeWm x e GWla bG 1eG X Jo bmsZZWJ cXmds XhlkXnIZYV5rXjM.");
            //
            // licenceTextBox
            //
            licenceTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            licenceTextBox.Location = new Point(96, 31);
            licenceTextBox.Multiline = true;
            licenceTextBox.Name = Settings.DecodeString("ZWJcXmdsXk1ec W07aHE.");
            licenceTextBox.ScrollBars = ScrollBars.Vertical;
            licenceTextBox.Size = new Size(462, 328);
            licenceTextBox.TabIndex = 9;
            licenceTextBox.WordWrap = false;
            licenceTextBox.TextChanged += new EventHandler(LicenceTextChanged);
            //
            // nameCaptionLabel
            //
            nameCaptionLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            nameCaptionLabel.AutoSize = true;
            nameCaptionLabel.BackColor = Color.Transparent;
            nameCaptionLabel.Location = new Point(93, 368);
            nameCaptionLabel.Name = Settings.DecodeString("ZVpbXmUs");
            nameCaptionLabel.Size = new Size(76, 13);
            nameCaptionLabel.TabIndex = 12;
            nameCaptionLabel.Text = Settings.DecodeString("RWJcXmdsXh l n WmZeMw..");
            //
            // numberCaptionLabel
            //
            numberCaptionLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            numberCaptionLabel.AutoSize = true;
            numberCaptionLabel.BackColor = Color.Transparent;
            numberCaptionLabel.Location = new Point(93, 385);
            numberCaptionLabel.Name = Settings.DecodeString("ZVpb XmUt");
            numberCaptionLabel.Size = new Size(74, 13);
            numberCaptionLabel.TabIndex = 13;
            numberCaptionLabel.Text = Settings.DecodeString("TF5rYlpl GWdu ZlteazM.");
            //
            // closeButton
            //
            closeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            closeButton.DialogResult = DialogResult.Cancel;
            closeButton.Location = new Point(483, 375);
            closeButton.Name = Settings.DecodeString("XGVobF 47bm1taGc.");
            closeButton.Size = new Size(75, 23);
            closeButton.TabIndex = 14;
            closeButton.Text = Settings.DecodeString("PG Vo bF4.");
            closeButton.UseVisualStyleBackColor = true;
            //
            // nameLabel
            //
            nameLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            nameLabel.BackColor = Color.Transparent;
            nameLabel.Font = new Font(Settings.DecodeString("RmJca2hsaF9tGUx aZ2wZTF5 rYl8."), 8.25f, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
            nameLabel.Location = new Point(175, 368);
            nameLabel.Name = Settings.DecodeString("ZWJcXmdsX kdaZl5 FWl teZQ..");
            nameLabel.Size = new Size(300, 17);
            nameLabel.TabIndex = 15;
            nameLabel.Text = Settings.DecodeString("I U5n ZG docGci");
            //
            // numberLabel
            //
            numberLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            numberLabel.AutoSize = true;
            numberLabel.BackColor = Color.Transparent;
            numberLabel.Font = new Font(Settings.DecodeString("R mJca 2 hsa F9tGU xaZ2w ZTF5rYl8."), 8.25f, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
            numberLabel.Location = new Point(175, 385);
            numberLabel.Name = Settings.DecodeString("bF5rYlplRVp bXmU.");
            numberLabel.Size = new Size(68, 13);
            numberLabel.TabIndex = 16;
            numberLabel.Text = Settings.DecodeString("IU 5nZGd ocGci");
            //
            // errorTimer
            //
            errorTimer.Interval = 50;
            errorTimer.Tick += new EventHandler(ErrorTimerTick);
            //
            // LicenceForm
            //
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(570, 410);
            this.Controls.Add(numberLabel);
            this.Controls.Add(nameLabel);
            this.Controls.Add(closeButton);
            this.Controls.Add(numberCaptionLabel);
            this.Controls.Add(nameCaptionLabel);
            this.Controls.Add(licenceTextBox);
            this.Controls.Add(promptLabel);
            this.Controls.Add(logoPictureBox);
            this.Icon = (Icon)resources.GetObject(Settings.DecodeString("H W1hYmwnQlxoZw.."));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new Size(500, 300);
            this.Name = Settings.DecodeString("R WJ cXmdsX j9oa2Y.");
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = Settings.DecodeString("RWJ c X mds XhlkXnI.");
            this.Paint += new PaintEventHandler(FormPaint);
            ((ISupportInitialize)logoPictureBox).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
