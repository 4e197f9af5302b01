/*
 * Holds the setup controls as public fields so that the driver can fill and read them directly;
 * its only logic keeps the number labels beside the gain and offset track bars equal to the bars'
 * values.
 */
using System;
using System.Windows.Forms;

namespace ASCOM.QHY8L
{
    /// <summary>
    /// Setup dialog; Camera.SetupDialog loads the stored settings into these controls and stores
    /// them again when the dialog closes.
    /// </summary>
    public class SetupDialogForm : Form
    {
        /// <summary>
        /// Both bars run from 0 to 255, the range of the byte gain and offset in Common.
        /// </summary>
        public TrackBar trackBarGain;
        public TrackBar trackBarOffset;
        public Label labelGainNum;
        public Label labelOffsetNum;
        public CheckBox checkBoxTEC;
        public CheckBox checkBoxClamp;
        public CheckBox checkFocus;
        public CheckBox checkBoxOnly;
        public CheckBox checkShowBar;
        public CheckBox checkLimitBIN;
        public RadioButton radioButtonNormalSpeed;
        public RadioButton radioButtonHighSpeed;
        public RadioButton radioButtonSlowSpeed;
        public Label labelVersion;
        private Label labelGain;
        private Label labelOffset;
        private GroupBox groupBoxSpeed;
        private Button buttonOK;

        public SetupDialogForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.labelGain = new System.Windows.Forms.Label();
            this.trackBarGain = new System.Windows.Forms.TrackBar();
            this.labelGainNum = new System.Windows.Forms.Label();
            this.labelOffset = new System.Windows.Forms.Label();
            this.trackBarOffset = new System.Windows.Forms.TrackBar();
            this.labelOffsetNum = new System.Windows.Forms.Label();
            this.checkBoxTEC = new System.Windows.Forms.CheckBox();
            this.checkBoxClamp = new System.Windows.Forms.CheckBox();
            this.checkFocus = new System.Windows.Forms.CheckBox();
            this.checkBoxOnly = new System.Windows.Forms.CheckBox();
            this.checkShowBar = new System.Windows.Forms.CheckBox();
            this.checkLimitBIN = new System.Windows.Forms.CheckBox();
            this.groupBoxSpeed = new System.Windows.Forms.GroupBox();
            this.radioButtonNormalSpeed = new System.Windows.Forms.RadioButton();
            this.radioButtonHighSpeed = new System.Windows.Forms.RadioButton();
            this.radioButtonSlowSpeed = new System.Windows.Forms.RadioButton();
            this.labelVersion = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarGain)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarOffset)).BeginInit();
            this.groupBoxSpeed.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelGain
            // 
            this.labelGain.Location = new System.Drawing.Point(12, 15);
            this.labelGain.Name = "labelGain";
            this.labelGain.Size = new System.Drawing.Size(50, 20);
            this.labelGain.Text = "Gain";
            // 
            // trackBarGain
            // 
            this.trackBarGain.Location = new System.Drawing.Point(62, 10);
            this.trackBarGain.Maximum = 255;
            this.trackBarGain.Name = "trackBarGain";
            this.trackBarGain.Size = new System.Drawing.Size(260, 45);
            this.trackBarGain.TabIndex = 0;
            this.trackBarGain.TickFrequency = 16;
            this.trackBarGain.ValueChanged += new System.EventHandler(this.trackBarGain_ValueChanged);
            // 
            // labelGainNum
            // 
            this.labelGainNum.Location = new System.Drawing.Point(328, 15);
            this.labelGainNum.Name = "labelGainNum";
            this.labelGainNum.Size = new System.Drawing.Size(40, 20);
            this.labelGainNum.Text = "0";
            // 
            // labelOffset
            // 
            this.labelOffset.Location = new System.Drawing.Point(12, 65);
            this.labelOffset.Name = "labelOffset";
            this.labelOffset.Size = new System.Drawing.Size(50, 20);
            this.labelOffset.Text = "Offset";
            // 
            // trackBarOffset
            // 
            this.trackBarOffset.Location = new System.Drawing.Point(62, 60);
            this.trackBarOffset.Maximum = 255;
            this.trackBarOffset.Name = "trackBarOffset";
            this.trackBarOffset.Size = new System.Drawing.Size(260, 45);
            this.trackBarOffset.TabIndex = 1;
            this.trackBarOffset.TickFrequency = 16;
            this.trackBarOffset.ValueChanged += new System.EventHandler(this.trackBarOffset_ValueChanged);
            // 
            // labelOffsetNum
            // 
            this.labelOffsetNum.Location = new System.Drawing.Point(328, 65);
            this.labelOffsetNum.Name = "labelOffsetNum";
            this.labelOffsetNum.Size = new System.Drawing.Size(40, 20);
            this.labelOffsetNum.Text = "0";
            // 
            // checkBoxTEC
            // 
            this.checkBoxTEC.Location = new System.Drawing.Point(12, 110);
            this.checkBoxTEC.Name = "checkBoxTEC";
            this.checkBoxTEC.Size = new System.Drawing.Size(170, 22);
            this.checkBoxTEC.TabIndex = 2;
            this.checkBoxTEC.Text = "TEC Protect";
            // 
            // checkBoxClamp
            // 
            this.checkBoxClamp.Location = new System.Drawing.Point(12, 135);
            this.checkBoxClamp.Name = "checkBoxClamp";
            this.checkBoxClamp.Size = new System.Drawing.Size(170, 22);
            this.checkBoxClamp.TabIndex = 3;
            this.checkBoxClamp.Text = "CLAMP";
            // 
            // checkFocus
            // 
            this.checkFocus.Location = new System.Drawing.Point(12, 160);
            this.checkFocus.Name = "checkFocus";
            this.checkFocus.Size = new System.Drawing.Size(170, 22);
            this.checkFocus.TabIndex = 4;
            this.checkFocus.Text = "Focus Mode";
            // 
            // checkBoxOnly
            // 
            this.checkBoxOnly.Location = new System.Drawing.Point(12, 185);
            this.checkBoxOnly.Name = "checkBoxOnly";
            this.checkBoxOnly.Size = new System.Drawing.Size(170, 22);
            this.checkBoxOnly.TabIndex = 5;
            this.checkBoxOnly.Text = "Effective Area Only";
            // 
            // checkShowBar
            // 
            this.checkShowBar.Location = new System.Drawing.Point(12, 210);
            this.checkShowBar.Name = "checkShowBar";
            this.checkShowBar.Size = new System.Drawing.Size(170, 22);
            this.checkShowBar.TabIndex = 6;
            this.checkShowBar.Text = "Show Progress Bar";
            // 
            // checkLimitBIN
            // 
            this.checkLimitBIN.Location = new System.Drawing.Point(12, 235);
            this.checkLimitBIN.Name = "checkLimitBIN";
            this.checkLimitBIN.Size = new System.Drawing.Size(170, 22);
            this.checkLimitBIN.TabIndex = 7;
            this.checkLimitBIN.Text = "Limit BIN to 2";
            // 
            // groupBoxSpeed
            // 
            this.groupBoxSpeed.Controls.Add(this.radioButtonNormalSpeed);
            this.groupBoxSpeed.Controls.Add(this.radioButtonHighSpeed);
            this.groupBoxSpeed.Controls.Add(this.radioButtonSlowSpeed);
            this.groupBoxSpeed.Location = new System.Drawing.Point(200, 110);
            this.groupBoxSpeed.Name = "groupBoxSpeed";
            this.groupBoxSpeed.Size = new System.Drawing.Size(168, 100);
            this.groupBoxSpeed.TabIndex = 8;
            this.groupBoxSpeed.TabStop = false;
            this.groupBoxSpeed.Text = "Readout Speed";
            // 
            // radioButtonNormalSpeed
            // 
            this.radioButtonNormalSpeed.Location = new System.Drawing.Point(10, 20);
            this.radioButtonNormalSpeed.Name = "radioButtonNormalSpeed";
            this.radioButtonNormalSpeed.Size = new System.Drawing.Size(150, 22);
            this.radioButtonNormalSpeed.TabIndex = 0;
            this.radioButtonNormalSpeed.Text = "Normal Speed";
            // 
            // radioButtonHighSpeed
            // 
            this.radioButtonHighSpeed.Location = new System.Drawing.Point(10, 45);
            this.radioButtonHighSpeed.Name = "radioButtonHighSpeed";
            this.radioButtonHighSpeed.Size = new System.Drawing.Size(150, 22);
            this.radioButtonHighSpeed.TabIndex = 1;
            this.radioButtonHighSpeed.Text = "High Speed";
            // 
            // radioButtonSlowSpeed
            // 
            this.radioButtonSlowSpeed.Location = new System.Drawing.Point(10, 70);
            this.radioButtonSlowSpeed.Name = "radioButtonSlowSpeed";
            this.radioButtonSlowSpeed.Size = new System.Drawing.Size(150, 22);
            this.radioButtonSlowSpeed.TabIndex = 2;
            this.radioButtonSlowSpeed.Text = "Slow Speed";
            // 
            // labelVersion
            // 
            this.labelVersion.Location = new System.Drawing.Point(12, 270);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.Size = new System.Drawing.Size(260, 20);
            this.labelVersion.Text = "";
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(293, 265);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 26);
            this.buttonOK.TabIndex = 9;
            this.buttonOK.Text = "OK";
            // 
            // SetupDialogForm
            // 
            this.AcceptButton = this.buttonOK;
            this.ClientSize = new System.Drawing.Size(380, 303);
            this.Controls.Add(this.labelGain);
            this.Controls.Add(this.trackBarGain);
            this.Controls.Add(this.labelGainNum);
            this.Controls.Add(this.labelOffset);
            this.Controls.Add(this.trackBarOffset);
            this.Controls.Add(this.labelOffsetNum);
            this.Controls.Add(this.checkBoxTEC);
            this.Controls.Add(this.checkBoxClamp);
            this.Controls.Add(this.checkFocus);
            this.Controls.Add(this.checkBoxOnly);
            this.Controls.Add(this.checkShowBar);
            this.Controls.Add(this.checkLimitBIN);
            this.Controls.Add(this.groupBoxSpeed);
            this.Controls.Add(this.labelVersion);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SetupDialogForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "QHY8L Setup";
            ((System.ComponentModel.ISupportInitialize)(this.trackBarGain)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarOffset)).EndInit();
            this.groupBoxSpeed.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// ValueChanged fires only when the value changes, so a stored 0 raises no event and leaves
        /// the label at its initial "0", which still matches.
        /// </summary>
        private void trackBarGain_ValueChanged(object sender, EventArgs e)
        {
            labelGainNum.Text = trackBarGain.Value.ToString();
        }

        private void trackBarOffset_ValueChanged(object sender, EventArgs e)
        {
            labelOffsetNum.Text = trackBarOffset.Value.ToString();
        }
    }
}
