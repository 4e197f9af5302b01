/*
 * Drives Camera only through ICamera, and each test first stores its profile settings and connects
 * through Driver.Connect, so Common and the profile start from known values. Pixel predicts every
 * value the camera returns, which lets the frame test check each pixel for every binning, subframe
 * and border case. Exposure tests wait with Driver.WaitIdle, which polls CameraState, before
 * reading the image; the fast-setting test reaches the private FS window by reflection and drives
 * it with button clicks.
 */
using System;
using System.Diagnostics;
using System.Threading;
using ASCOM.Interface;
using ASCOM.QHY8L;
using Xunit;

public class CameraTests
{
    /// <summary>The stand-in camera's pixel at a column and a sensor row, with the stored gain 20 and offset 120.</summary>
    static int Pixel(int exptime, int column, int row)
    {
        // exptime is the requested exposure in milliseconds, e.g. Pixel(50, 10, 20) = 1920 + 160 +
        // 50 + 30 + 100 = 2260; the mask keeps 16 bits.
        return (120 * 16 + 20 * 8 + exptime + 3 * column + 5 * row) & 0xFFFF;
    }

    [Fact]
    public void Connected_reads_the_stored_settings_and_fails_without_a_camera()
    {
        ICamera cam = Driver.Connect("Gain", "33", "EffectiveAreaOnly", "true", "LimitBIN", "true");
        Assert.True(cam.Connected);
        Assert.Equal(33, Common.C_Gain);
        Assert.Equal(3040, cam.CameraXSize);
        Assert.Equal(2016, cam.CameraYSize);
        Assert.Equal(2, cam.MaxBinX);
        cam.Connected = false;
        Assert.False(cam.Connected);
        Assert.Throws<Exception>(() => cam.NumX);

        // With this variable set, no camera is found: connecting throws and Connected stays false.
        // The finally block clears the variable so that later tests find a camera.
        Environment.SetEnvironmentVariable("QHYCAM_NO_CAMERA", "1");
        try
        {
            ICamera none = new Camera();
            Assert.Throws<Exception>(() => none.Connected = true);
            Assert.False(none.Connected);
        }
        finally
        {
            Environment.SetEnvironmentVariable("QHYCAM_NO_CAMERA", null);
        }
    }

    /// <summary>
    /// The rows are a full frame, a subframe, a binned subframe with the border skipped, bin 4
    /// (3328 / 4 = 832 and 2030 / 4 = 507 after truncation) and false BIN11 over the effective
    /// area.
    /// </summary>
    [Theory]
    [InlineData(1, "false", 0, 0, 3328, 2030)]
    [InlineData(1, "false", 100, 50, 200, 100)]
    [InlineData(2, "true", 100, 50, 200, 100)]
    [InlineData(4, "false", 0, 0, 832, 507)]
    [InlineData(1, "true", 0, 0, 3040, 2016, true)]
    public void An_exposure_gives_the_frame_of_its_binning_and_subframe(short bin, string effectiveAreaOnly, int startX, int startY, int numX, int numY, bool falseBIN11 = false)
    {
        ICamera cam = Driver.Connect("EffectiveAreaOnly", effectiveAreaOnly);
        // Set after Connect, because Driver.Store resets FalseBIN11 to false.
        Common.FalseBIN11 = falseBIN11;
        cam.BinX = cam.BinY = bin;
        cam.StartX = startX;
        cam.StartY = startY;
        cam.NumX = numX;
        cam.NumY = numY;
        cam.StartExposure(0.05, true);
        Driver.WaitIdle(cam);
        Assert.True(cam.ImageReady);
        Assert.Equal(0.05, cam.LastExposureDuration);

        int[,] image = (int[,])cam.ImageArray;
        Assert.Equal(numX, image.GetLength(0));
        Assert.Equal(numY, image.GetLength(1));
        // A second read, through ImageArrayVariant, gives the same frame.
        int[,] variant = (int[,])cam.ImageArrayVariant;
        // With EffectiveAreaOnly the masked border is skipped: 60 x 12 at bin 1, 36 x 6 at bin 2, 17 x 2 at bin 4.
        bool border = effectiveAreaOnly == "true";
        // e.g. at bin 2 with start 100, 50 and the border skipped, pixel 0, 0 is sensor column
        // 136, row 56.
        int x0 = startX + (border ? (bin == 1 ? 60 : bin == 2 ? 36 : 17) : 0);
        int y0 = startY + (border ? (bin == 1 ? 12 : bin == 2 ? 6 : 2) : 0);
        bool sub = startX != 0 || startY != 0;
        for (int j = 0; j < numY; j++)
        {
            for (int i = 0; i < numX; i++)
            {
                // At bin 4 a pixel is the truncated mean of the two columns at twice its column,
                // with rows taken as they are: full-frame pixel 0, 0 is (2130 + 2133) / 2 = 2131.
                int expected = bin == 4 ? (Pixel(50, 2 * (x0 + i), y0 + j) + Pixel(50, 2 * (x0 + i) + 1, y0 + j)) / 2 : Pixel(50, x0 + i, y0 + j);
                // e.g. with the 60 x 12 border, pixel 5, 3 is Pixel(50, 65 / 2, 12 / 2 + 3 / 2) =
                // Pixel(50, 32, 7).
                if (falseBIN11)
                {
                    // A 2 x 2 binned frame from binned row y0 / 2 on, each pixel enlarged to two by two.
                    expected = Pixel(50, (x0 + i) / 2, y0 / 2 + j / 2);
                }
                // A subframe's two top rows, two bottom rows and first and last columns read 0:
                // for 200 x 100 these are rows 0, 1, 98 and 99 and columns 0 and 199.
                if (sub && (j < 2 || j >= numY - 2 || i == 0 || i == numX - 1))
                {
                    expected = 0;
                }
                if (image[i, j] != expected || variant[i, j] != expected)
                {
                    Assert.Fail("pixel " + i + "," + j + " is " + image[i, j] + " and " + variant[i, j] + ", not " + expected);
                }
            }
        }
    }

    [Fact]
    public void The_cooler_moves_the_temperature_to_the_target_and_it_drifts_back_when_off()
    {
        ICamera cam = Driver.Connect();
        cam.SetCCDTemperature = -10;
        Assert.Throws<Exception>(() => cam.SetCCDTemperature = 60);
        Assert.Throws<Exception>(() => cam.SetCCDTemperature = -250);
        Assert.Equal(-10, cam.SetCCDTemperature);
        cam.CoolerOn = true;
        double first = cam.CCDTemperature;
        double last = first;
        // The loop has no pause, so the temperature must come within half a degree of -10 over 200
        // back-to-back reads.
        for (int i = 0; i < 200; i++)
        {
            last = cam.CCDTemperature;
        }
        Assert.True(first > -9, "started at " + first);
        Assert.InRange(last, -10.5, -9.5);
        Assert.True(cam.CoolerPower > 0);

        cam.CoolerOn = false;
        // With the cooler off, no read may be lower than the one before, and after 20 reads the
        // temperature must lie between -5 and 20.
        for (int i = 0; i < 20; i++)
        {
            first = last;
            last = cam.CCDTemperature;
            Assert.True(last >= first, "fell from " + first + " to " + last);
        }
        Assert.InRange(last, -5, 20);
        Assert.Equal(0, cam.CoolerPower);
    }

    [Fact]
    public void StopExposure_reads_the_frame_early_and_AbortExposure_gives_none()
    {
        ICamera cam = Driver.Connect();
        Stopwatch watch = Stopwatch.StartNew();
        cam.StartExposure(5, true);
        Thread.Sleep(300);
        cam.StopExposure();
        Driver.WaitIdle(cam);
        Assert.True(watch.ElapsedMilliseconds < 2500, "took " + watch.ElapsedMilliseconds + " ms");
        Assert.True(cam.ImageReady);
        // The pixel follows the requested 5000 ms, not the roughly 300 ms actually exposed; the
        // array is indexed [column, row].
        Assert.Equal(Pixel(5000, 10, 20), ((int[,])cam.ImageArray)[10, 20]);

        cam.StartExposure(5, true);
        Thread.Sleep(300);
        // AbortExposure must leave the camera idle at once, and no image may appear even 200 ms
        // later.
        cam.AbortExposure();
        Assert.Equal(CameraStates.cameraIdle, cam.CameraState);
        Thread.Sleep(200);
        Assert.False(cam.ImageReady);
    }

    [Fact]
    public void PulseGuide_lasts_the_pulse_and_IsPulseGuiding_is_true_only_during_it()
    {
        ICamera cam = Driver.Connect();
        Stopwatch watch = Stopwatch.StartNew();
        // PulseGuide returns only after the pulse ends, so it runs on its own thread while this
        // one checks IsPulseGuiding 150 ms in.
        Thread guide = new Thread(() => cam.PulseGuide(GuideDirections.guideNorth, 400));
        guide.Start();
        Thread.Sleep(150);
        Assert.True(cam.IsPulseGuiding);
        guide.Join();
        Assert.True(watch.ElapsedMilliseconds >= 400);
        Assert.False(cam.IsPulseGuiding);
    }

    [Fact]
    public void The_fast_setting_window_changes_the_readout_speed_and_the_bin1_mode_and_shows_progress()
    {
        ICamera cam = Driver.Connect("ShowProgressBar", "true");
        // As under a debugger on Windows: only the window's own thread may touch its controls.
        System.Windows.Forms.Control.CheckForIllegalCrossThreadCalls = true;
        // The window that the driver shows beside the client.
        FastSetting FS = (FastSetting)typeof(Camera).GetField("FS", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(cam);
        // The click changes C_ReadoutSpeed from 0 to 1 and sets FastSettingChanged; the
        // CCDTemperature read that follows writes "1" to the profile.
        FS.buttonReadoutSpeed.PerformClick();
        Assert.Equal("High Speed", FS.buttonReadoutSpeed.Text);
        double temperature = cam.CCDTemperature;
        Assert.Equal("1", Driver.Profile().GetValue(Driver.ID, "ReadoutSpeed", ""));

        FS.buttonFalseBIN11.PerformClick();
        Assert.Equal("False BIN11 Mode", FS.buttonFalseBIN11.Text);
        cam.NumX = 3328;
        cam.NumY = 2030;
        cam.StartExposure(0.05, true);
        Driver.WaitIdle(cam);
        // The progress reaches the window through its own messages.
        System.Windows.Forms.Application.DoEvents();
        System.Windows.Forms.Control.CheckForIllegalCrossThreadCalls = false;
        int[,] image = (int[,])cam.ImageArray;
        Assert.Equal(3328, image.GetLength(0));
        Assert.Equal(2030, image.GetLength(1));
        // The camera sends a 2 x 2 binned frame that ImageArray enlarges: each pixel stands twice in both directions.
        Assert.Equal(Pixel(50, 500, 300), image[1001, 600]);
        Assert.Equal(Pixel(50, 1663, 1014), image[3327, 2029]);
        // 1664 x 1015 pixels of 2 bytes come in 127 packets of 26624 bytes.
        Assert.Equal(127, FS.progressBarDownload.Maximum);
        Assert.Equal(127, FS.progressBarDownload.Value);
        Assert.Equal(FS.progressBarExpTime.Maximum, FS.progressBarExpTime.Value);
    }
}
