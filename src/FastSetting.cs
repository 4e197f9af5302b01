/*
 * Lets the user flip two shared settings in Common from a small always-on-top tool window while
 * the driver runs, and holds two progress bars that code outside this class sets through the
 * public fields. Each button handler flips its setting and then recolors and relabels its button:
 * green with the normal label, red with the changed one.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ASCOM.QHY8L
{
    /// <summary>
    /// Small window beside the driver: readout speed and false BIN11 buttons, and the exposure and
    /// download progress bars, shown when the window is 117 high.
    /// </summary>
    public class FastSetting : Form
    {
        public Button buttonReadoutSpeed;
        public Button buttonFalseBIN11;
        public ProgressBar progressBarExpTime;
        public ProgressBar progressBarDownload;

        public FastSetting()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.buttonReadoutSpeed = new System.Windows.Forms.Button();
            this.buttonFalseBIN11 = new System.Windows.Forms.Button();
            this.progressBarExpTime = new System.Windows.Forms.ProgressBar();
            this.progressBarDownload = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // buttonReadoutSpeed
            // 
            this.buttonReadoutSpeed.BackColor = System.Drawing.Color.FromArgb(128, 255, 128);
            this.buttonReadoutSpeed.Location = new System.Drawing.Point(3, 3);
            this.buttonReadoutSpeed.Name = "buttonReadoutSpeed";
            this.buttonReadoutSpeed.Size = new System.Drawing.Size(160, 30);
            this.buttonReadoutSpeed.TabIndex = 0;
            this.buttonReadoutSpeed.Text = "Normal Speed";
            this.buttonReadoutSpeed.UseVisualStyleBackColor = false;
            this.buttonReadoutSpeed.Click += new System.EventHandler(this.buttonReadoutSpeed_Click);
            // 
            // buttonFalseBIN11
            // 
            this.buttonFalseBIN11.BackColor = System.Drawing.Color.FromArgb(128, 255, 128);
            this.buttonFalseBIN11.Location = new System.Drawing.Point(3, 35);
            this.buttonFalseBIN11.Name = "buttonFalseBIN11";
            this.buttonFalseBIN11.Size = new System.Drawing.Size(160, 30);
            this.buttonFalseBIN11.TabIndex = 1;
            this.buttonFalseBIN11.Text = "Normal BIN11 Mode";
            this.buttonFalseBIN11.UseVisualStyleBackColor = false;
            this.buttonFalseBIN11.Click += new System.EventHandler(this.buttonFalseBIN11_Click);
            // 
            // progressBarExpTime
            // 
            this.progressBarExpTime.Location = new System.Drawing.Point(3, 68);
            this.progressBarExpTime.Name = "progressBarExpTime";
            this.progressBarExpTime.Size = new System.Drawing.Size(160, 9);
            this.progressBarExpTime.TabIndex = 2;
            // 
            // progressBarDownload
            // 
            this.progressBarDownload.Location = new System.Drawing.Point(3, 79);
            this.progressBarDownload.Name = "progressBarDownload";
            this.progressBarDownload.Size = new System.Drawing.Size(160, 9);
            this.progressBarDownload.TabIndex = 3;
            // 
            // FastSetting
            // 
            this.ClientSize = new System.Drawing.Size(166, 91);
            this.Controls.Add(this.buttonReadoutSpeed);
            this.Controls.Add(this.buttonFalseBIN11);
            this.Controls.Add(this.progressBarExpTime);
            this.Controls.Add(this.progressBarDownload);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "FastSetting";
            this.ShowInTaskbar = false;
            this.Text = "QHY8L";
            this.TopMost = true;
            this.ResumeLayout(false);
        }

        // Toggles the readout speed; the next CCDTemperature read saves it to the profile.
        private void buttonReadoutSpeed_Click(object sender, EventArgs e)
        {
            // Only 0 counts as normal; any other stored speed is switched to 0 rather than to some
            // further value.
            if (Common.C_ReadoutSpeed == 0)
            {
                Common.C_ReadoutSpeed = 1;
                buttonReadoutSpeed.BackColor = Color.FromArgb(255, 128, 128);
                buttonReadoutSpeed.Text = "High Speed";
            }
            else
            {
                Common.C_ReadoutSpeed = 0;
                buttonReadoutSpeed.BackColor = Color.FromArgb(128, 255, 128);
                buttonReadoutSpeed.Text = "Normal Speed";
            }
            // Set on either toggle; nothing here clears it.
            Common.FastSettingChanged = true;
        }

        // Toggles the false BIN11 mode that Exposure and ImageArray read.
        private void buttonFalseBIN11_Click(object sender, EventArgs e)
        {
            // The setting is flipped first, so the label and colour below show the new mode.
            Common.FalseBIN11 = !Common.FalseBIN11;
            if (Common.FalseBIN11)
            {
                buttonFalseBIN11.BackColor = Color.FromArgb(255, 128, 128);
                buttonFalseBIN11.Text = "False BIN11 Mode";
            }
            else
            {
                buttonFalseBIN11.BackColor = Color.FromArgb(128, 255, 128);
                buttonFalseBIN11.Text = "Normal BIN11 Mode";
            }
        }
    }
}
