using System;
using System.Threading;
using ASCOM.Helper;
using ASCOM.Interface;
using ASCOM.QHY8L;
using Xunit;

// The driver keeps its settings in the static Common and in the profile: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Driver
{
    public const string ID = "ASCOM.QHY8L.Camera";

    public static Profile Profile()
    {
        return new Profile { DeviceTypeV = "Camera" };
    }

    /// <summary>Stores the settings a test relies on, defaults first, then the given name/value pairs.</summary>
    public static void Store(params string[] settings)
    {
        string[] all = { "Gain", "20", "Offset", "120", "ReadoutSpeed", "0", "TECProtect", "false", "CLAMP", "false",
            "FocusMode", "false", "EffectiveAreaOnly", "false", "ShowProgressBar", "false", "LimitBIN", "false" };
        for (int i = 0; i < all.Length; i += 2)
        {
            Profile().WriteValue(ID, all[i], all[i + 1], "");
        }
        for (int i = 0; i < settings.Length; i += 2)
        {
            Profile().WriteValue(ID, settings[i], settings[i + 1], "");
        }
        Common.FalseBIN11 = false;
    }

    public static ICamera Connect(params string[] settings)
    {
        Store(settings);
        ICamera cam = new Camera();
        cam.Connected = true;
        return cam;
    }

    /// <summary>Waits for the exposure to end, as a client polls CameraState.</summary>
    public static void WaitIdle(ICamera cam)
    {
        for (int i = 0; i < 500 && cam.CameraState != CameraStates.cameraIdle; i++)
        {
            Thread.Sleep(20);
        }
        Assert.Equal(CameraStates.cameraIdle, cam.CameraState);
    }
}
