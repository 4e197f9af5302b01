// Example client: does an ASCOM client program's part, loading the driver by its ID and calling it
// through ICamera on its UI thread.
// Usage: ClientExample.exe setup | [binning 1, 2 or 4] [exposure in seconds]
using System;
using System.Threading;
using System.Windows.Forms;
using ASCOM.Interface;

static class Program
{
    static void Main(string[] args)
    {
        // The driver assembly must be loadable by this name; if it cannot be found, GetType gives
        // null and the next line throws.
        Type driver = Type.GetType("ASCOM.QHY8L.Camera, ASCOM.QHY8L");
        // As the driver's installer does.
        driver.GetMethod("RegisterASCOM").Invoke(null, new object[] { driver });
        ICamera cam = (ICamera)Activator.CreateInstance(driver);
        if (args.Length > 0 && args[0] == "setup")
        {
            cam.SetupDialog();
            return;
        }
        // The "setup" check has already returned, so any other first argument is taken as the
        // binning; short.Parse throws on text that is not a number.
        short bin = args.Length > 0 ? short.Parse(args[0]) : (short)1;
        double exposure = args.Length > 1 ? double.Parse(args[1]) : 1.0;

        cam.Connected = true;
        Console.WriteLine(cam.Description + ", " + cam.CameraXSize + " x " + cam.CameraYSize);
        cam.BinX = cam.BinY = bin;
        // Integer division drops the remainder, e.g. 2030 / 4 = 507 rows at bin 4.
        cam.NumX = cam.CameraXSize / bin;
        cam.NumY = cam.CameraYSize / bin;

        cam.CoolerOn = true;
        cam.SetCCDTemperature = -10;
        for (int i = 0; i < 6; i++)
        {
            Console.WriteLine("CCD temperature " + cam.CCDTemperature.ToString("F1") + " C, cooler power " + cam.CoolerPower.ToString("F1") + " %");
            Thread.Sleep(200);
        }

        cam.StartExposure(exposure, true);
        // There is no time limit: the loop ends only when ImageReady turns true, and DoEvents lets
        // windows on this thread, the driver's among them, handle their messages meanwhile.
        while (!cam.ImageReady)
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
        int[,] image = (int[,])cam.ImageArray;
        int min = int.MaxValue, max = int.MinValue;
        // A double, because summing a full frame of 16-bit values overflows an int.
        double sum = 0;
        foreach (int v in image)
        {
            min = Math.Min(min, v);
            max = Math.Max(max, v);
            sum += v;
        }
        Console.WriteLine("image " + image.GetLength(0) + " x " + image.GetLength(1) + ": min " + min + ", max " + max + ", mean " + (sum / image.Length).ToString("F1"));

        cam.PulseGuide(GuideDirections.guideNorth, 200);
        cam.Connected = false;
    }
}
