/*
 * Tests the camera driver's setup dialog and its registration in the ASCOM profile. The first test
 * stores settings, then a WinForms timer reads the open dialog's controls, changes some and clicks
 * accept, before the test checks the profile and the Common values. The second registers and
 * unregisters the driver and reads the profile entry back.
 */
using System.Linq;
using System.Windows.Forms;
using ASCOM.QHY8L;
using Xunit;

public class SetupTests
{
    [Fact]
    public void SetupDialog_shows_the_stored_settings_and_stores_the_changes()
    {
        Driver.Store("Gain", "30", "Offset", "100", "ReadoutSpeed", "2", "TECProtect", "true", "ShowProgressBar", "true");
        Camera cam = new Camera();
        string shown = null;
        Timer timer = new Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            SetupDialogForm F = Application.OpenForms.OfType<SetupDialogForm>().FirstOrDefault();
            if (F == null)
            {
                // Ticks every 50 ms are skipped until SetupDialog has opened the form.
                return;
            }
            // Stopped first so the handler acts only once.
            timer.Stop();
            shown = string.Join(",", F.trackBarGain.Value, F.labelGainNum.Text, F.trackBarOffset.Value, F.radioButtonSlowSpeed.Checked,
                F.checkBoxTEC.Checked, F.checkBoxClamp.Checked, F.checkShowBar.Checked, F.checkBoxOnly.Enabled);
            F.trackBarGain.Value = 40;
            // Shows the gain label follows the track bar, giving 40.
            shown += "," + F.labelGainNum.Text;
            F.checkBoxClamp.Checked = true;
            F.radioButtonHighSpeed.Checked = true;
            F.AcceptButton.PerformClick();
        };
        timer.Start();
        cam.SetupDialog();

        // A stored ReadoutSpeed of 2 shows as slow speed, and an unset CLAMP shows unchecked.
        Assert.Equal("30,30,100,True,True,False,True,True,40", shown);
        Assert.Equal("40", Driver.Profile().GetValue(Driver.ID, "Gain", ""));
        Assert.Equal("true", Driver.Profile().GetValue(Driver.ID, "CLAMP", ""));
        // Choosing high speed stores 1.
        Assert.Equal("1", Driver.Profile().GetValue(Driver.ID, "ReadoutSpeed", ""));
        Assert.Equal("true", Driver.Profile().GetValue(Driver.ID, "ShowProgressBar", ""));
        Assert.Equal(40, Common.C_Gain);
        Assert.Equal(1, Common.C_ReadoutSpeed);
    }

    [Fact]
    public void RegisterASCOM_puts_the_driver_in_the_profile_and_UnregisterASCOM_removes_it()
    {
        Camera.RegisterASCOM(typeof(Camera));
        // An empty value name reads the driver entry's default value.
        Assert.Equal("QHY8L-ValtaNor", Driver.Profile().GetValue(Driver.ID, "", ""));
        Camera.UnregisterASCOM(typeof(Camera));
        Assert.Equal("", Driver.Profile().GetValue(Driver.ID, "", ""));
    }
}
