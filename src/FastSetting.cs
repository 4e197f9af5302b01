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
        public Button button1;
        public Button button2;
        public ProgressBar progressBarExpTime;
        public ProgressBar progressBarDownload;

        public FastSetting()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.progressBarExpTime = new System.Windows.Forms.ProgressBar();
            this.progressBarDownload = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.BackColor = System.Drawing.Color.FromArgb(128, 255, 128);
            this.button1.Location = new System.Drawing.Point(3, 3);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(160, 30);
            this.button1.TabIndex = 0;
            this.button1.Text = "Normal Speed";
            this.button1.UseVisualStyleBackColor = false;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.BackColor = System.Drawing.Color.FromArgb(128, 255, 128);
            this.button2.Location = new System.Drawing.Point(3, 35);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(160, 30);
            this.button2.TabIndex = 1;
            this.button2.Text = "Normal BIN11 Mode";
            this.button2.UseVisualStyleBackColor = false;
            this.button2.Click += new System.EventHandler(this.button2_Click);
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
            this.Controls.Add(this.button1);
            this.Controls.Add(this.button2);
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
        private void button1_Click(object sender, EventArgs e)
        {
            if (Common.C_ReadoutSpeed == 0)
            {
                Common.C_ReadoutSpeed = 1;
                button1.BackColor = Color.FromArgb(255, 128, 128);
                button1.Text = "High Speed";
            }
            else
            {
                Common.C_ReadoutSpeed = 0;
                button1.BackColor = Color.FromArgb(128, 255, 128);
                button1.Text = "Normal Speed";
            }
            Common.FastSettingChanged = true;
        }

        // Toggles the false BIN11 mode that Exposure and ImageArray read.
        private void button2_Click(object sender, EventArgs e)
        {
            Common.FalseBIN11 = !Common.FalseBIN11;
            if (Common.FalseBIN11)
            {
                button2.BackColor = Color.FromArgb(255, 128, 128);
                button2.Text = "False BIN11 Mode";
            }
            else
            {
                button2.BackColor = Color.FromArgb(128, 255, 128);
                button2.Text = "Normal BIN11 Mode";
            }
        }
    }
}
