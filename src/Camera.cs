/*
 * Implements an ASCOM camera driver as a COM class that runs the camera through native DLL calls
 * and adds itself to the ASCOM profile when registered with COM. Connecting opens the device,
 * writes defaults for any missing profile entries and loads gain, offset, readout speed, cooler
 * limit, clamp, binning limit and frame size from the profile. StartExposure waits for idle,
 * clears ImageReady and runs Exposure on a new thread. Exposure sends a CCDREG register set chosen
 * by binning and window, starts the capture, waits out most of the exposure and reads the frame
 * into the shared ImgData buffer on a second thread. ImageArray and ImageArrayVariant wait for
 * that frame, convert a copy with the native binning routines and cut the requested window into an
 * int array. C_CameraState and C_ImageReady are shared between the caller's thread and the
 * exposure thread, and CCDTemperature runs cooler control on alternate polls.
 */
using System;
using System.Runtime.InteropServices;
using ASCOM.Helper;
using System.Windows.Forms;
using System.Threading;
using System.Drawing;

namespace ASCOM.QHY8L
{
    //
    // Your driver's ID is ASCOM.QHY8L.Camera
    //
    // The Guid attribute sets the CLSID for ASCOM.QHY8L.Camera
    // The ClassInterface/None attribute prevents an empty interface called
    // _Camera from being created and used as the [default] interface
    //

    /// <summary>
    /// ASCOM Camera Driver for QHY8L.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), Guid("5212A37C-FF7F-4945-A1AE-AB33575D89E7")]
    public class Camera : Interface.ICamera
    {
        // Driver ID and descriptive string that shows in the Chooser
        private static string s_csDriverID = "ASCOM.QHY8L.Camera";
        private static string s_csDriverDescription = "QHY8L-ValtaNor";
        /// <summary>
        /// Stays "unknown" until a successful connect reads the camera code; SetupDialog shows it
        /// beside ASCOMDriverVersion.
        /// </summary>
        private string FirmwareVersion = "unknown";
        private string ASCOMDriverVersion = "Ver3.3";
        #region DLLExport
        /// <summary>
        /// Native entry points plus wrappers prefixed C_ that pin managed arrays with fixed for the
        /// length of one call, so the native code gets stable pointers. The pin ends when the
        /// wrapper returns, so native code must not keep a pointer past its call.
        /// </summary>
        public class Dll
        {
            /// <summary>
            /// Used only by PulseGuide, with a direction code and the pulse length in milliseconds
            /// cut to 16 bits.
            /// </summary>
            [DllImport("bioCCDDLL.dll")]
            public static extern void setBioCCDGuider_INT(string devname, byte guideCommand, ushort guidePulse);

            [DllImport("QHYCAM.dll")]
            public static extern byte checkCamera(string devname);

            /// <summary>
            /// Connected calls this with an empty name both before opening the device and on
            /// disconnect.
            /// </summary>
            [DllImport("QHYCAM.dll")]
            public static extern byte closeCamera(string devname);

            /// <summary>
            /// Connected treats a return of 1 as the camera found; any other value fails the
            /// connect.
            /// </summary>
            [DllImport("QHYCAM.dll")]
            public static extern byte openCamera(string devname);

            /// <summary>
            /// Fills ImgData on the download thread and writes its progress into the first element
            /// of Posi, which Exposure polls for the download progress bar.
            /// </summary>
            [DllImport("QHYCAM.dll")]
            public static extern unsafe byte readUSB2B(string devname, UInt32 P_size, UInt32 Total_P, byte* ImgData, UInt32* Posi);

            [DllImport("QHYCAM.dll")]
            public static extern unsafe byte readUSB2(string devname, UInt32 P_size, UInt32 Total_P, UInt16* ImgData);

            /// <summary>
            /// Writes the camera code into the buffer; Connected passes 10 bytes and reads bytes 0
            /// and 2.
            /// </summary>
            [DllImport("QHYCAM.dll")]
            public static extern unsafe void getCameraCode(string devname, byte* buffer);

            /// <summary>
            /// Takes the register set by value and writes the packet count for the given packet
            /// size into Total_P and a value into PatchNumber; Exposure calls it before beginVideo
            /// and before Download, which reads the count.
            /// </summary>
            [DllImport("QHYCAM.dll")]
            public static extern unsafe void sendRegisterQHYCCDOld(CCDREG reg, UInt32 P_Size, UInt32* Total_P, UInt32* PatchNumber);

            /// <summary>
            /// Exposure calls this right after the registers are sent, and its own exposure timing
            /// starts after it.
            /// </summary>
            [DllImport("QHYCAM.dll")]
            public static extern void beginVideo(string devname);

            /// <summary>
            /// Sent by StopExposure together with the onForceStop flag that ends the wait in
            /// Exposure.
            /// </summary>
            [DllImport("QHYCAM.dll")]
            public static extern void sendForceStop(string devname);

            /// <summary>
            /// AbortExposure sends this before aborting the exposure thread.
            /// </summary>
            [DllImport("QHYCAM.dll")]
            public static extern void sendAbortCapture(string devname);

            /// <summary>
            /// Converts the raw download in place; x and y give the frame size in pixels and
            /// PixShift receives reg.TopSkipPix, so the register set of the last exposure must
            /// still match the buffer when the image getters run.
            /// </summary>
            [DllImport("QHY8LDLL.dll")]
            public static extern unsafe void ConvertQHY8LDataBIN11(byte* ImgData, int x, int y, UInt32 PixShift);

            /// <summary>
            /// Used at bin 2 and for false BIN11, with lines of 1664 pixels and reg.VerticalSize
            /// rows.
            /// </summary>
            [DllImport("QHY8LDLL.dll")]
            public static extern unsafe void ConvertQHY8LDataBIN22(byte* ImgData, int x, int y, UInt32 PixShift);

            /// <summary>
            /// Used at bin 4, with lines of 832 pixels and reg.VerticalSize rows.
            /// </summary>
            [DllImport("QHY8LDLL.dll")]
            public static extern unsafe void ConvertQHY8LDataBIN44(byte* ImgData, int x, int y, UInt32 PixShift);

            /// <summary>
            /// The image getters call this in false BIN11 mode after the 2 x 2 conversion, on a
            /// frame 1664 wide and NumY / 2 high, and then read the buffer as lines of 3328 pixels.
            /// </summary>
            [DllImport("QHY8LDLL.dll")]
            public static extern unsafe void ZoomOut2X(byte* ImgData, int x, int y);

            [DllImport("QHY8LDLL.dll")]
            public static extern unsafe void ZoomIn2X(byte* ImgData, int x, int y);

            /// <summary>
            /// CCDTemperature calls this with PWM 0 and FAN 255 when the cooler is off.
            /// </summary>
            [DllImport("QHYCAM.dll")]
            public static extern void setDC201FromInterrupt(string devname, byte PWM, byte FAN);

            /// <summary>
            /// Read on odd CCDTemperature calls while the cooler is off; the raw value is scaled by
            /// 1.024 before mVToDegree.
            /// </summary>
            [DllImport("QHYCAM.dll")]
            public static extern Int16 getDC201FromInterrupt(string devname);

            /// <summary>
            /// Turns the scaled reading from getDC201FromInterrupt into the temperature
            /// CCDTemperature returns.
            /// </summary>
            [DllImport("QHYCAM.dll")]
            public static extern double mVToDegree(double V);

            //回传CurrentTemp为cmos片内传感器温度(摄氏),CurrentPWM为制冷级驱动器PWM占空比(0-255)
            [DllImport("QHYCAM.dll")]
            public static extern unsafe void TempControl(string devname, double targetTemp, byte maxPWM, double* currentTemp, byte* currentPWM);

            //获取摄像机状态激活温控后维持制冷目标温度恒定，返回制冷级PWM占空比对应，0关闭制冷片，255驱动制冷全功率工作
            public static unsafe void C_TempControl(string devname, double targetTemp, byte maxPWM, double[] currentTemp, byte[] currentPWM)
            {
                // currentTemp and currentPWM need at least one element each; the native call
                // writes its results into element 0 of each.
                fixed (double* p_currentTemp = currentTemp)
                {
                    fixed (byte* p_currentPWM = currentPWM)
                    {
                        TempControl(devname, targetTemp, maxPWM, p_currentTemp, p_currentPWM);
                    }
                }
            }



            /// <summary>
            /// The buffer size is not passed, so the array must be large enough for everything
            /// getCameraCode writes.
            /// </summary>
            public static unsafe void C_getCameraCode(string devname, byte[] buffer)
            {
                fixed (byte* p_Buffer = buffer)
                {
                    getCameraCode(devname, p_Buffer);
                }
            }

            /// <summary>
            /// Callers pass the class's one-element arrays, so the count and patch number written
            /// here stay in the fields for Download and the progress bar.
            /// </summary>
            public static unsafe void C_sendRegisterQHYCCDOld(CCDREG reg, UInt32 P_Size, UInt32[] Total_P, UInt32[] PatchNumber)
            {
                fixed (UInt32* p_Total_P = Total_P)
                {
                    fixed (UInt32* p_PatchNumber = PatchNumber)
                    {
                        sendRegisterQHYCCDOld(reg, P_Size, p_Total_P, p_PatchNumber);
                    }
                }
            }

            /// <summary>
            /// Only packet size and count are passed, so ImgData must already be large enough for
            /// the whole frame.
            /// </summary>
            public static unsafe void C_readUSB2B(string devname, UInt32 P_size, UInt32 Total_P, byte[] ImgData, UInt32[] Posi)
            {
                fixed (byte* p_ImgData = ImgData)
                {
                    fixed (UInt32* p_Posi = Posi)
                    {
                        readUSB2B(devname, P_size, Total_P, p_ImgData, p_Posi);
                    }
                }
            }

            public static unsafe void C_ConvertQHY8LDataBIN11(byte[] ImgData, int x, int y, UInt32 PixShift)
            {
                fixed (byte* p_ImgData = ImgData)
                {
                    ConvertQHY8LDataBIN11(p_ImgData, x, y, PixShift);
                }
            }

            public static unsafe void C_ConvertQHY8LDataBIN22(byte[] ImgData, int x, int y, UInt32 PixShift)
            {
                fixed (byte* p_ImgData = ImgData)
                {
                    ConvertQHY8LDataBIN22(p_ImgData, x, y, PixShift);
                }
            }

            public static unsafe void C_ConvertQHY8LDataBIN44(byte[] ImgData, int x, int y, UInt32 PixShift)
            {
                fixed (byte* p_ImgData = ImgData)
                {
                    ConvertQHY8LDataBIN44(p_ImgData, x, y, PixShift);
                }
            }

            public static unsafe void C_ZoomOut2X(byte[] ImgData, int x, int y)
            {
                fixed (byte* p_ImgData = ImgData)
                {
                    ZoomOut2X(p_ImgData, x, y);
                }
            }

            public static unsafe void C_ZoomIn2X(byte[] ImgData, int x, int y)
            {
                fixed (byte* p_ImgData = ImgData)
                {
                    ZoomIn2X(p_ImgData, x, y);
                }
            }

        }



        #endregion

        #region 变量定义

        //Driver ID is ASCOM.QHY8L.Camera
        // Camera property constants
        private const bool C_CanAsymmetricBin = false;
        private const bool C_CanPulseGuide = true;
        private const bool C_CanSetCCDTemperature = true;
        private const bool C_CanGetCoolerPower = true;
        private const bool C_CanStopExposure = true;
        private const bool C_CanAbortExposure = true;
        private const double C_ElectronsPerADU = 0.5;
        private const double C_FullWellCapacity = 25000;
        private const bool C_HasShutter = false;
        /// <summary>
        /// Largest value of the 16-bit samples the image getters build from two bytes each.
        /// </summary>
        private const int C_MaxADU = 65535;
        private const double C_PixelSizeX = 7.8;
        private const double C_PixelSizeY = 7.8;

        /// <summary>
        /// Device name for every native call except closeCamera, and copied into reg.devname for
        /// the register set and Download.
        /// </summary>
        private const string DevName = "QHY8L-0";

        // Camera properties
        private bool C_Connected = false;
        /// <summary>
        /// Written by both the caller's thread and the exposure thread; StartExposure waits for
        /// cameraIdle, StopExposure and AbortExposure act only in cameraExposing, and
        /// CCDTemperature skips cooler control while it reads reading, waiting or download.
        /// </summary>
        private ASCOM.Interface.CameraStates C_CameraState = ASCOM.Interface.CameraStates.cameraIdle;
        /// <summary>
        /// Cleared by StartExposure and set by Exposure just before it goes idle; the image getters
        /// wait on it.
        /// </summary>
        private bool C_ImageReady = false;
        private bool C_isPulseGuiding = false;
        /// <summary>
        /// The defaults equal the effective-area size while CameraXSize and CameraYSize start at
        /// the full 3328 x 2030, so a bin 1 exposure before NumX and NumY are set counts as a
        /// subframe unless EffectiveAreaOnly is on.
        /// </summary>
        private int C_NumX = 3040;
        private int C_NumY = 2016;
        private int C_CameraXSize = 3328;
        private int C_CameraYSize = 2030;
        /// <summary>
        /// Window origin as set by the caller, in pixels of the current binning; ChangeStartValue
        /// adds the border offset to it to give C_StandardStartX and C_StandardStartY.
        /// </summary>
        private int C_StartX = 0;
        private int C_StartY = 0;
        /// <summary>
        /// Offsets the image getters use to find the window in the converted frame, and the source
        /// of SKIP_TOP; ChangeStartValue recomputes them at the start of each Exposure.
        /// </summary>
        private int C_StandardStartX = 0;
        private int C_StandardStartY = 0;
        /// <summary>
        /// Target passed to TempControl; the SetCCDTemperature setter keeps it strictly between
        /// -200 and 50.
        /// </summary>
        private double C_TargetTemp = -10;
        private double C_HeatSinkTemperature = +40;
        /// <summary>
        /// Returned by CCDTemperature until a control step or a direct reading replaces it.
        /// </summary>
        private double C_CCDTEMP = 25;
        private short C_BinX = 1;
        private short C_BinY = 1;
        /// <summary>
        /// Set from EffectiveAreaOnly at connect; when true, the camera size becomes 3040 x 2016
        /// and ChangeStartValue adds the border offsets.
        /// </summary>
        private bool C_ShowEffArea = false;
        private string C_LastError = "";
        private bool C_CoolerOn = false;
        private double C_CoolerPower = 0;
        private double C_LastExposureDuration = 0;
        private string C_LastExposureStartTime = "";
        private string C_Description = "QHYCCD QHY8L";
        /// <summary>
        /// Counts CCDTemperature reads; even counts run cooler control and odd counts take the
        /// direct voltage reading.
        /// </summary>
        private int seconds = 0;
        private byte C_MaxPWM = 255;//全功率制冷
        private bool C_Clamp = false;//CLAMP功能默认关闭
        private bool isWrongFocus = false;//是否是聚焦图片的标志
        /// <summary>
        /// Set at connect to 4, or to 2 when LimitBIN is on.
        /// </summary>
        private short C_MaxBinX = 4;
        private short C_MaxBinY = 4;

        private UInt32[] Total_P = new UInt32[1];            //假定每包数据量P_Size，Total_P为完整图片所需传输包总数
        private UInt32[] PatchNumber = new UInt32[1];           //曝光时需要设置为0 提高曝光成功率
        /// <summary>
        /// The single frame buffer, written by Download on its own thread and cloned by the image
        /// getters; a full bin 1 frame of 3328 x 2030 two-byte pixels takes 13,511,680 of its
        /// 15,000,000 bytes.
        /// </summary>
        private byte[] ImgData = new byte[15000000];
        /// <summary>
        /// Download position written by readUSB2B and read by Exposure for the progress bar.
        /// </summary>
        private UInt32[] Posi = new UInt32[1];
        /// <summary>
        /// One-element result buffers for TempControl, read back by CCDTemperature.
        /// </summary>
        private double[] currentTemp = new double[1];
        private byte[] currentPWM = new byte[1];
        
        /// <summary>
        /// Packet size chosen by Exposure for the binning and passed to both sendRegisterQHYCCDOld
        /// and readUSB2B, so both calls see the same value.
        /// </summary>
        private uint P_Size;
        /// <summary>
        /// Set by Exposure when the window differs from the full frame for the binning; the image
        /// getters use it to pick the start row and to zero the window's edge.
        /// </summary>
        private bool isSubFrame=false;
        /// <summary>
        /// Register set of the last exposure; the image getters read TopSkipPix and VerticalSize
        /// from it, so conversion follows the last exposure's settings, not the current properties.
        /// </summary>
        private CCDREG reg;

        /// <summary>
        /// Fast-setting window, shown on connect and hidden on disconnect; its buttons reflect
        /// Common and its progress bars the running exposure.
        /// </summary>
        private FastSetting FS = new FastSetting();
        /// <summary>
        /// Holds only the latest exposure thread, which AbortExposure aborts.
        /// </summary>
        private Thread thread;
        private Thread threadDownload;
        /// <summary>
        /// Set by StopExposure to end the exposure wait early; Exposure clears it once the wait
        /// ends, whether or not it was set.
        /// </summary>
        private bool onForceStop = false;
        /// <summary>
        /// Read from the profile at connect; picks which wait loop Exposure runs.
        /// </summary>
        private bool isShowProgressBar = false;
        #endregion

        #region 初始化和终止

        /// <summary>
        /// Initializes a new instance of this class.
        /// Must be public for COM registration.
        /// </summary>
        public Camera()
        {
        }

        #endregion

        #region ASCOM Registration
        // Register or unregister driver for ASCOM. This is harmless if already
        // registered or unregistered.
        //
        private static void RegUnregASCOM(bool bRegister)
        {
            // DeviceTypeV must be set to Camera before Register or Unregister so the entry is made
            // among the camera drivers.
            Profile P = new Profile();
            P.DeviceTypeV = "Camera";
            if (bRegister)
            {
                P.Register(s_csDriverID, s_csDriverDescription);
            }
            else
            {
                P.Unregister(s_csDriverID);
            }

            // ReleaseComObject throws if P is not a COM wrapper; the empty catch lets registration
            // finish either way.
            try { System.Runtime.InteropServices.Marshal.ReleaseComObject(P); }
            catch (System.Exception) { };

            P = null;
        }

        /// <summary>
        /// Called by COM registration of this assembly, so registering the class also adds the
        /// driver to the ASCOM profile; the Type argument is not used.
        /// </summary>
        [ComRegisterFunction]
        public static void RegisterASCOM(Type t)
        {
            RegUnregASCOM(true);
        }

        [ComUnregisterFunction]
        public static void UnregisterASCOM(Type t)
        {
            RegUnregASCOM(false);
        }
        #endregion

        #region ASCOM Camera interface member functions

        /// <summary>
        /// The getter throws when not connected, and the setter stores the value without that
        /// check. Exposure picks its register set from this value with branches for 1, 2, 3 and 4,
        /// and its bin 1 and bin 2 branches also require BinY to match.
        /// </summary>
        public short BinX
        {
            get
            {
                if (!C_Connected)
                {
                    throw new System.Exception("The method or operation is not implemented.");
                }
                return C_BinX;
            }
            set
            {
                C_BinX = value;
            }
        }

        /// <summary>
        /// The image getters choose the conversion routine and line length from BinY, not BinX,
        /// with cases for 1, 2 and 4.
        /// </summary>
        public short BinY
        {
            get
            {
                if (!C_Connected)
                {
                    throw new System.Exception("The method or operation is not implemented.");
                }
                return C_BinY;
            }
            set
            {
                C_BinY = value;
            }
        }

        /// <summary>
        /// Also serves as the driver's periodic tick: besides returning the temperature it saves
        /// fast-setting changes to the profile and, on alternate calls, runs one cooler control
        /// step. The cooler is therefore regulated only while a client keeps polling this property.
        /// </summary>
        public double CCDTemperature
        {
            get
            {
                if (!C_Connected)
                {
                    throw new System.Exception("The method or operation is not implemented.");
                }
                // Saves the current gain, offset and readout speed so they apply at the next
                // connect, then clears the flag; a readout speed other than 0 or 1 leaves the
                // stored value as it was.
                if (Common.FastSettingChanged)
                {
                    Profile P = new Profile();
                    P.DeviceTypeV = "Camera";
                    P.WriteValue(s_csDriverID, "Gain", Common.C_Gain.ToString(), "");
                    P.WriteValue(s_csDriverID, "Offset", Common.C_Offset.ToString(), "");
                    if (Common.C_ReadoutSpeed == 0)
                    {
                        P.WriteValue(s_csDriverID, "ReadoutSpeed", "0", "");
                    }
                    if (Common.C_ReadoutSpeed == 1)
                    {
                        P.WriteValue(s_csDriverID, "ReadoutSpeed", "1", "");
                    }
                    Common.FastSettingChanged = false;
                }

                // Example: the first read makes seconds 1 and takes the odd branch, and the second
                // makes it 2 and runs cooler control.
                seconds++;

                if (seconds % 2 == 0)
                {
                    if (C_CoolerOn)
                    {
                        // During reading, waiting or download no control step runs, and
                        // C_CoolerPower and C_CCDTEMP keep their last values.
                        if (C_CameraState != ASCOM.Interface.CameraStates.cameraReading && C_CameraState != ASCOM.Interface.CameraStates.cameraWaiting
                             && C_CameraState != ASCOM.Interface.CameraStates.cameraDownload)
                        {
                            Dll.C_TempControl(DevName, C_TargetTemp, C_MaxPWM, currentTemp, currentPWM);
                            // PWM 0 to 255 scaled to percent and rounded to a whole percent.
                            // Example: PWM 200 gives 78.
                            C_CoolerPower = (int)((currentPWM[0] / 255.00) * 100 + 0.5);
                            C_CCDTEMP = currentTemp[0];
                        }
                    }
                    else
                    {
                        // With the cooler off, PWM 0 is sent on every even call.
                        Dll.setDC201FromInterrupt(DevName, 0, 255);
                    }
                }
                else
                {
                    // With the cooler on, odd calls change nothing and return the value from the
                    // last control step.
                    if (!C_CoolerOn)//特殊读温度的模式
                    {
                        // The raw reading is scaled by 1.024 and truncated to short; example: 1000
                        // gives 1024, and 700 gives 716 because 716.8 is cut.
                        short Voltage = (short)(Dll.getDC201FromInterrupt(DevName) * 1.024);
                        C_CCDTEMP = Dll.mVToDegree(Voltage);
                        C_CoolerPower = 0;
                    }
                }

                return C_CCDTEMP;
            }
        }

        public ASCOM.Interface.CameraStates CameraState
        {
            get
            {
                return C_CameraState;
            }
        }

        /// <summary>
        /// 3328 x 2030 by default, or 3040 x 2016 after a connect that read EffectiveAreaOnly as
        /// on; Exposure divides these by the binning and compares NumX and NumY with the result to
        /// decide on a subframe.
        /// </summary>
        public int CameraXSize
        {
            get
            {
                return C_CameraXSize;
            }
        }

        public int CameraYSize
        {
            get
            {
                return C_CameraYSize;
            }
        }

        public bool CanAbortExposure
        {
            get
            {
                return C_CanAbortExposure;
            }
        }

        public bool CanAsymmetricBin
        {
            get
            {
                return C_CanAsymmetricBin;
            }
        }



        public bool CanGetCoolerPower
        {
            get
            {
                return C_CanGetCoolerPower;
            }
        }

        public bool CanPulseGuide
        {
            get
            {
                return C_CanPulseGuide;
            }
        }

        public bool CanSetCCDTemperature
        {
            get
            {
                return C_CanSetCCDTemperature;
            }
        }

        public bool CanStopExposure
        {
            get
            {
                return C_CanStopExposure;
            }
        }

        /// <summary>
        /// Connecting opens the device, reads the firmware code, writes each missing profile entry
        /// with its default and then loads the settings that are read only here, so changes to
        /// EffectiveAreaOnly, ShowProgressBar and LimitBIN take effect at the next connect.
        /// </summary>
        public bool Connected
        {
            get
            {
                return C_Connected;
            }
            set
            {
                if (value)
                {
                    //初始化相机参数、温度
                    Dll.closeCamera("");
                    if (Dll.openCamera(DevName) == 1)//找到相机执行下面的程序
                    {
                        // The connected flag and window are set before the profile is read, so the
                        // settings below load with the driver already marked connected.
                        C_Connected = true;
                        FS.Visible = true;

                        //打开相机后进入初始化响应程序
                        Profile P = new Profile();
                        P.DeviceTypeV = "Camera";

                        byte[] sendbuffer = new byte[10];
                        Dll.C_getCameraCode(DevName, sendbuffer);
                        // The high and low halves of byte 0 and the value of byte 2 are joined
                        // with dashes; example: 0x35 with byte 2 equal to 7 gives 3-5-7.
                        FirmwareVersion = (sendbuffer[0] >> 4).ToString() + "-" + (sendbuffer[0] & 0x0F).ToString() + "-" + sendbuffer[2].ToString();

                        // Defaults are written only for missing entries, so stored values are
                        // kept; SetupDialog writes different defaults for Gain and Offset, and
                        // whichever runs first on an empty profile sets them.
                        if (P.GetValue(s_csDriverID, "Gain", "") == "")
                        {

                            P.WriteValue(s_csDriverID, "Gain", "20", "");
                        }
                        if (P.GetValue(s_csDriverID, "Offset", "") == "")
                        {

                            P.WriteValue(s_csDriverID, "Offset", "120", "");
                        }
                        if (P.GetValue(s_csDriverID, "TECProtect", "") == "")
                        {

                            P.WriteValue(s_csDriverID, "TECProtect", "false", "");
                        }
                        if (P.GetValue(s_csDriverID, "CLAMP", "") == "")
                        {

                            P.WriteValue(s_csDriverID, "CLAMP", "false", "");
                        }
                        if (P.GetValue(s_csDriverID, "ReadoutSpeed", "") == "")
                        {

                            P.WriteValue(s_csDriverID, "ReadoutSpeed", "0", "");
                        }
                        if (P.GetValue(s_csDriverID, "FocusMode", "") == "")
                        {

                            P.WriteValue(s_csDriverID, "FocusMode", "false", "");
                        }
                        if (P.GetValue(s_csDriverID, "EffectiveAreaOnly", "") == "")
                        {

                            P.WriteValue(s_csDriverID, "EffectiveAreaOnly", "false", "");
                        }
                        if (P.GetValue(s_csDriverID, "ShowProgressBar", "") == "")
                        {

                            P.WriteValue(s_csDriverID, "ShowProgressBar", "false", "");
                        }

                        if (P.GetValue(s_csDriverID, "LimitBIN", "") == "")
                        {

                            P.WriteValue(s_csDriverID, "LimitBIN", "false", "");
                        }

                        // Convert.ToByte throws for a stored value that is not a whole number from
                        // 0 to 255.
                        Common.C_Gain = Convert.ToByte(P.GetValue(s_csDriverID, "Gain", ""));
                        Common.C_Offset = Convert.ToByte(P.GetValue(s_csDriverID, "Offset", ""));
                        Common.C_ReadoutSpeed = Convert.ToByte(P.GetValue(s_csDriverID, "ReadoutSpeed", ""));

                        // The button shows Normal Speed only for speed 0; both 1 and 2 show High
                        // Speed.
                        if (Common.C_ReadoutSpeed == 0)
                        {
                            FS.buttonReadoutSpeed.BackColor = Color.FromArgb(128, 255, 128);
                            FS.buttonReadoutSpeed.Text = "Normal Speed";
                        }
                        else
                        {
                            FS.buttonReadoutSpeed.BackColor = Color.FromArgb(255, 128, 128);
                            FS.buttonReadoutSpeed.Text = "High Speed";
                        }
                        // FalseBIN11 is not read from the profile here, so the button shows
                        // whatever value Common already holds.
                        if (Common.FalseBIN11 == false)
                        {
                            FS.buttonFalseBIN11.BackColor = Color.FromArgb(128, 255, 128);
                            FS.buttonFalseBIN11.Text = "Normal BIN11 Mode";
                        }
                        else
                        {
                            FS.buttonFalseBIN11.BackColor = Color.FromArgb(255, 128, 128);
                            FS.buttonFalseBIN11.Text = "False BIN11 Mode";
                        }

                        // Any stored value other than the exact string false counts as on, here
                        // and for TECProtect, CLAMP, EffectiveAreaOnly and ShowProgressBar.
                        if (P.GetValue(s_csDriverID, "LimitBIN", "") == "false")
                        {
                            C_MaxBinX = 4;
                            C_MaxBinY = 4;
                        }
                        else
                        {
                            C_MaxBinX = 2;
                            C_MaxBinY = 2;
                        }

                        // TECProtect caps the cooler drive passed to TempControl at 200 of 255,
                        // about 78 percent.
                        if (P.GetValue(s_csDriverID, "TECProtect", "") == "false")
                        {
                            C_MaxPWM = 255;
                        }
                        else
                        {
                            C_MaxPWM = 200;
                        }

                        if (P.GetValue(s_csDriverID, "CLAMP", "") == "false")
                        {
                            C_Clamp = false;
                        }
                        else
                        {
                            C_Clamp = true;
                        }

                        if (P.GetValue(s_csDriverID, "EffectiveAreaOnly", "") == "false")
                        {
                            C_ShowEffArea = false;
                            C_CameraXSize = 3328;
                            C_CameraYSize = 2030;
                        }
                        else
                        {
                            C_ShowEffArea = true;
                            C_CameraXSize = 3040;
                            C_CameraYSize = 2016;
                        }

                        // The fast-setting window is 95 high without the progress bars and 117
                        // with them.
                        if (P.GetValue(s_csDriverID, "ShowProgressBar", "") == "false")
                        {
                            isShowProgressBar = false;
                            FS.Height = 95;

                        }
                        else
                        {
                            isShowProgressBar = true;
                            FS.Height = 117;
                        }
                    }
                    else
                    {
                        // When openCamera does not report the camera, the device is closed again,
                        // the driver stays disconnected and the setter throws.
                        Dll.closeCamera("");
                        C_Connected = false;
                        throw new System.Exception("The method or operation is not implemented.");
                    }
                }
                else
                {
                    // Disconnecting closes the device and hides the fast-setting window; exposure
                    // state and settings are left as they are.
                    Dll.closeCamera("");
                    FS.Visible = false;
                    C_Connected = false;
                }
            }
        }

        /// <summary>
        /// Only stored here; CCDTemperature acts on it at its next even call, choosing between
        /// TempControl and sending PWM 0.
        /// </summary>
        public bool CoolerOn
        {
            get
            {
                return C_CoolerOn;
            }
            set
            {
                C_CoolerOn = value;
            }
        }

        /// <summary>
        /// Set only by CCDTemperature: the percentage from the last control step with the cooler
        /// on, and 0 after an odd call with it off.
        /// </summary>
        public double CoolerPower
        {
            get
            {
                return C_CoolerPower;
            }
        }

        public string Description
        {
            get
            {
                return C_Description;
            }
        }

        public double ElectronsPerADU
        {
            get
            {
                return C_ElectronsPerADU;
            }
        }

        public double FullWellCapacity
        {
            get
            {
                return C_FullWellCapacity;
            }
        }

        public bool HasShutter
        {
            get
            {
                return C_HasShutter;
            }
        }

        public double HeatSinkTemperature
        {
            get
            {
                return C_HeatSinkTemperature;
            }
        }

        //如果图像每个像素灰度值均为1的话，说明是焦点测试图。
        public Object ImageArray
        {
            // Converts a copy of the raw frame in place with the routine for the binning. A byte
            // offset then walks the converted rows: it skips startY rows and StandardStartX
            // columns, reads NumX little-endian 16-bit pixels and jumps over the rest of each row.
            // The result is indexed [x, y].
            get
            {
                if (!C_Connected)
                {
                    throw new System.Exception("The method or operation is not implemented.");
                }
                // Waits while an exposure is running; with no image and no exposure running
                // (none started, or aborted) there is nothing to wait for.
                while (!C_ImageReady && C_CameraState != ASCOM.Interface.CameraStates.cameraIdle)
                {
                    Thread.Sleep(20);
                }
                if (!C_ImageReady)
                {
                    throw new System.Exception("No image is ready.");
                }
                // Works on a copy, so the downloaded frame stays as it came and every read
                // converts it once.
                byte[] ImgData = (byte[])this.ImgData.Clone();

                // NumX and NumY are read at call time, so changing them between the exposure and
                // this read changes the window cut from the frame.
                int[,] ADataValue = new int[C_NumX, C_NumY];
                int Row = 0;

                switch (C_BinY)
                {
                    case 1:
                        // True bin 1 converts the whole 3328 x 2030 sensor; false BIN11 converts a
                        // 2 x 2 binned frame of 1664 pixels a line and reg.VerticalSize rows,
                        // which the bin 1 branch below enlarges.
                        if (!Common.FalseBIN11)
                        {
                            Dll.C_ConvertQHY8LDataBIN11(ImgData, 3328, 2030, reg.TopSkipPix);
                            Row = 3328;
                        }
                        else
                        {
                            Dll.C_ConvertQHY8LDataBIN22(ImgData, 1664, reg.VerticalSize, reg.TopSkipPix);
                            Row = 3328;
                        }
                        break;
                    case 2:
                        Dll.C_ConvertQHY8LDataBIN22(ImgData, 1664, reg.VerticalSize, reg.TopSkipPix);
                        Row = 1664;
                        break;
                    case 4:
                        Dll.C_ConvertQHY8LDataBIN44(ImgData, 832, reg.VerticalSize, reg.TopSkipPix);
                        Row = 832;
                        break;
                }
                int Pointer = 0;
                if (C_BinY != 1)
                {
                    int startY;
                    if (isSubFrame)
                    {
                        startY = 0;
                    }
                    else
                    {
                        startY = C_StandardStartY;
                    }
                    // A bin 2 or bin 4 subframe starts at row 0 because SKIP_TOP left the rows
                    // above it out of the download; example for a full bin 2 frame with
                    // StandardStartY 6: 6 x 1664 x 2 = 19,968 bytes are skipped.
                    for (int i = 0; i < startY; i++)
                    {
                        Pointer += Row * 2;
                    }
                    for (int j = 0; j < C_NumY; j++)
                    {
                        Pointer += C_StandardStartX * 2;
                        for (int i = 0; i < C_NumX; i++)
                        {
                            // Low byte first; example: bytes 16 and 2 give 16 + 2 x 256 = 528.
                            ADataValue[i, j] = ImgData[Pointer] + ImgData[Pointer + 1] * 256;
                            Pointer += 2;
                        }
                        // Moves past the rest of the row after the wanted columns. Example at bin 2:
                        // Row 1664, StandardStartX 36, NumX 1592 leaves (1664 - 36 - 1592) * 2 = 72 bytes.
                        Pointer += (Row - C_StandardStartX - C_NumX) * 2;
                    }
                }
                else
                {
                    if (Common.FalseBIN11)
                    {
                        // NumY / 2 matches reg.VerticalSize as Exposure set it only while NumY is
                        // unchanged since the exposure.
                        Dll.C_ZoomOut2X(ImgData, 1664, C_NumY / 2);
                        Row = 3328;//将图像缩放为Binning-1
                        int startY;

                        // SKIP_TOP has skipped the lines above a subframe, and the masked border,
                        // already.
                        if (isSubFrame || C_ShowEffArea)
                        {
                            startY = 0;
                        }
                        else
                        {
                            startY = C_StandardStartY;
                        }

                        for (int i = 0; i < startY; i++)
                        {
                            Pointer += Row * 2;
                        }
                        for (int j = 0; j < C_NumY; j++)
                        {
                            Pointer += C_StandardStartX * 2;
                            for (int i = 0; i < C_NumX; i++)
                            {
                                ADataValue[i, j] = ImgData[Pointer] + ImgData[Pointer + 1] * 256;
                                Pointer += 2;
                            }
                            Pointer += (Row - C_StandardStartX - C_NumX) * 2;
                        }

                    }
                    else
                    {
                        Row = 3328;//不改动原图像大小 仍然是3328*2030BN1
                        int startY;

                        // True bin 1 downloads the full sensor with SKIP_TOP 0, so even a subframe
                        // is found by skipping StandardStartY whole rows; example: StartY 100 with
                        // the effective area on gives 112 rows of 6656 bytes, 745,472 bytes.
                        startY = C_StandardStartY;

                        for (int i = 0; i < startY; i++)
                        {
                            Pointer += Row * 2;
                        }
                        for (int j = 0; j < C_NumY; j++)
                        {
                            Pointer += C_StandardStartX * 2;
                            for (int i = 0; i < C_NumX; i++)
                            {
                                ADataValue[i, j] = ImgData[Pointer] + ImgData[Pointer + 1] * 256;
                                Pointer += 2;
                            }
                            Pointer += (Row - C_StandardStartX - C_NumX) * 2;
                        }
                    }
                }

                // Zeroes the first two and last two rows and the first and last columns of every
                // subframe; this indexes row NumY - 2, so NumY must be at least 2.
                if (isSubFrame)
                {
                    for (int i = 0; i < C_NumX; i++)
                    {
                        ADataValue[i, 0] = 0;
                        ADataValue[i, 1] = 0;
                        ADataValue[i, C_NumY - 1] = 0;
                        ADataValue[i, C_NumY - 2] = 0;
                    }
                    for (int i = 0; i < C_NumY; i++)
                    {
                        ADataValue[0, i] = 0;
                        ADataValue[C_NumX - 1, i] = 0;
                    }
                }

                //检测是否是焦点测试图
                if (isWrongFocus)
                {
                    // isWrongFocus is set only by the bin 3 branch of Exposure, which sends
                    // nothing to the camera; every pixel then becomes 1.
                    for (int y = 0; y < C_NumY; y++)
                    {
                        for (int x = 0; x < C_NumX; x++)
                        {
                            ADataValue[x, y] = 1;
                        }
                    }
                }

                return ADataValue;
            }
        }

        public Object ImageArrayVariant
        {
            // Gives the same result as ImageArray by the same steps, with the three row loops
            // merged into one, so both getters must be changed together.
            get
            {
                if (!C_Connected)
                {
                    throw new System.Exception("The method or operation is not implemented.");
                }
                while (!C_ImageReady && C_CameraState != ASCOM.Interface.CameraStates.cameraIdle)
                {
                    Thread.Sleep(20);
                }
                if (!C_ImageReady)
                {
                    throw new System.Exception("No image is ready.");
                }
                byte[] ImgData = (byte[])this.ImgData.Clone();

                int[,] ADataValue = new int[C_NumX, C_NumY];
                int Row = 0;
                switch (C_BinY)
                {
                    case 1:
                        // As in ImageArray, false BIN11 data is 2 x 2 binned and enlarged by two.
                        if (!Common.FalseBIN11)
                        {
                            Dll.C_ConvertQHY8LDataBIN11(ImgData, 3328, 2030, reg.TopSkipPix);
                        }
                        else
                        {
                            Dll.C_ConvertQHY8LDataBIN22(ImgData, 1664, reg.VerticalSize, reg.TopSkipPix);
                            Dll.C_ZoomOut2X(ImgData, 1664, C_NumY / 2);
                        }
                        Row = 3328;
                        break;
                    case 2:
                        Dll.C_ConvertQHY8LDataBIN22(ImgData, 1664, reg.VerticalSize, reg.TopSkipPix);
                        Row = 1664;
                        break;
                    case 4:
                        Dll.C_ConvertQHY8LDataBIN44(ImgData, 832, reg.VerticalSize, reg.TopSkipPix);
                        Row = 832;
                        break;
                }
                int Pointer = 0;
                int startY;
                // As in ImageArray: true bin 1 reads the full sensor, so its subframe starts at
                // StandardStartY too, and false BIN11 has skipped the lines above already.
                if (C_BinY != 1 ? isSubFrame : Common.FalseBIN11)
                {
                    startY = 0;
                }
                else
                {
                    startY = C_StandardStartY;
                }
                for (int i = 0; i < startY; i++)
                {
                    Pointer += Row * 2;
                }
                for (int j = 0; j < C_NumY; j++)
                {
                    Pointer += C_StandardStartX * 2;
                    for (int i = 0; i < C_NumX; i++)
                    {
                        ADataValue[i, j] = ImgData[Pointer] + ImgData[Pointer + 1] * 256;
                        Pointer += 2;

                    }
                    Pointer += (Row - C_StandardStartX - C_NumX) * 2;
                }

                // Same edge zeroing and marker fill as in ImageArray.
                if (isSubFrame)
                {
                    for (int i = 0; i < C_NumX; i++)
                    {
                        ADataValue[i, 0] = 0;
                        ADataValue[i, 1] = 0;
                        ADataValue[i, C_NumY - 1] = 0;
                        ADataValue[i, C_NumY - 2] = 0;
                    }
                    for (int i = 0; i < C_NumY; i++)
                    {
                        ADataValue[0, i] = 0;
                        ADataValue[C_NumX - 1, i] = 0;
                    }
                }

                //检测是否是焦点测试图
                if (isWrongFocus)
                {
                    for (int i = 0; i < C_NumY; i++)
                    {
                        for (int j = 0; j < C_NumX; j++)
                        {
                            ADataValue[j, i] = 1;
                        }
                    }
                }

                return ADataValue;
            }
        }

        public bool ImageReady
        {
            get
            {
                return C_ImageReady;
            }
        }

        /// <summary>
        /// True only while PulseGuide sleeps; PulseGuide blocks its caller, so a client polling on
        /// the same thread never sees it true.
        /// </summary>
        public bool IsPulseGuiding
        {
            get
            {
                return C_isPulseGuiding;
            }
        }

        public string LastError
        {
            get
            {
                if (!C_Connected)
                {
                    throw new System.Exception("The method or operation is not implemented.");
                }
                return C_LastError;
            }
        }

        /// <summary>
        /// The Duration in seconds of the last StartExposure, stored after the exposure thread has
        /// started.
        /// </summary>
        public double LastExposureDuration
        {
            get
            {
                if (!C_Connected)
                {
                    throw new System.Exception("The method or operation is not implemented.");
                }
                return C_LastExposureDuration;
            }
        }

        public string LastExposureStartTime
        {
            get
            {
                if (!C_Connected)
                {
                    throw new System.Exception("The method or operation is not implemented.");
                }
                return C_LastExposureStartTime;
            }
        }

        public int MaxADU
        {
            get
            {
                if (!C_Connected)
                {
                    throw new System.Exception("The method or operation is not implemented.");
                }
                return C_MaxADU;
            }
        }

        public short MaxBinX
        {
            get
            {
                if (!C_Connected)
                {
                    throw new System.Exception("The method or operation is not implemented.");
                }
                return C_MaxBinX;
            }
        }

        public short MaxBinY
        {
            get
            {
                if (!C_Connected)
                {
                    throw new System.Exception("The method or operation is not implemented.");
                }
                return C_MaxBinY;
            }
        }

        /// <summary>
        /// Window width in pixels of the current binning; the image getters size their result by
        /// it, and Exposure compares it with the camera width divided by the binning to decide on a
        /// subframe.
        /// </summary>
        public int NumX
        {
            get
            {
                if (!C_Connected)
                {
                    throw new System.Exception("The method or operation is not implemented.");
                }
                return C_NumX;
            }
            set
            {
                if (!C_Connected)
                {
                    throw new System.Exception("The method or operation is not implemented.");
                }
                C_NumX = value;
            }
        }

        /// <summary>
        /// For bin 2 and bin 4 subframes Exposure sends this as the row count, and for false BIN11
        /// half of it.
        /// </summary>
        public int NumY
        {
            get
            {
                if (!C_Connected)
                {
                    throw new System.Exception("The method or operation is not implemented.");
                }
                return C_NumY;
            }
            set
            {
                if (!C_Connected)
                {
                    throw new System.Exception("The method or operation is not implemented.");
                }
                C_NumY = value;
            }
        }

        public double PixelSizeX
        {
            get
            {
                return C_PixelSizeX;
            }
        }

        public double PixelSizeY
        {
            get
            {
                return C_PixelSizeY;
            }
        }

        /// <summary>
        /// Sends one guide pulse and blocks the calling thread for Duration milliseconds; the
        /// command gets Duration cut to 16 bits, so 70000 is sent as 4464 while the sleep still
        /// lasts 70000.
        /// </summary>
        public void PulseGuide(ASCOM.Interface.GuideDirections Direction, int Duration)
        {
            ushort guidetime;
            guidetime = (ushort)Duration;
            C_isPulseGuiding = true;
            // Each direction is sent as one of the codes 1, 2, 4 or 8.
            if (Direction == ASCOM.Interface.GuideDirections.guideNorth)
            {
                Dll.setBioCCDGuider_INT(DevName, 2, guidetime);
            }
            if (Direction == ASCOM.Interface.GuideDirections.guideSouth)
            {
                Dll.setBioCCDGuider_INT(DevName, 4, guidetime);
            }
            if (Direction == ASCOM.Interface.GuideDirections.guideEast)
            {
                Dll.setBioCCDGuider_INT(DevName, 1, guidetime);
            }
            if (Direction == ASCOM.Interface.GuideDirections.guideWest)
            {
                Dll.setBioCCDGuider_INT(DevName, 8, guidetime);
            }
            // A direction matching none of the four sends nothing but still sleeps.
            Thread.Sleep(Duration);
            C_isPulseGuiding = false;
        }

        /// <summary>
        /// Accepts targets strictly between -200 and 50, so 50 and -200 themselves throw;
        /// CCDTemperature uses the new target from its next control step.
        /// </summary>
        public double SetCCDTemperature
        {
            get
            {
                return C_TargetTemp;
            }
            set
            {
                if (value >= 50 || value <= -200)
                {
                    throw new System.Exception("The method or operation is not implemented.");
                }
                C_TargetTemp = value;
            }
        }

        /// <summary>
        /// Shows the modal settings form filled from the profile and writes every control back once
        /// it closes, however it was closed. Gain, offset, readout speed, TEC limit and clamp apply
        /// at once; the other settings apply at the next connect.
        /// </summary>
        public void SetupDialog()
        {
            Profile P = new Profile();
            P.DeviceTypeV = "Camera";

            SetupDialogForm F = new SetupDialogForm();

            // The defaults here are Gain 0 and Offset 125, unlike the 20 and 120 Connected writes.
            if (P.GetValue(s_csDriverID, "Gain", "") == "")
            {

                P.WriteValue(s_csDriverID, "Gain", "0", "");
            }
            if (P.GetValue(s_csDriverID, "Offset", "") == "")
            {

                P.WriteValue(s_csDriverID, "Offset", "125", "");
            }

            if (P.GetValue(s_csDriverID, "TECProtect", "") == "")
            {

                P.WriteValue(s_csDriverID, "TECProtect", "false", "");
            }

            if (P.GetValue(s_csDriverID, "CLAMP", "") == "")
            {

                P.WriteValue(s_csDriverID, "CLAMP", "false", "");
            }

            if (P.GetValue(s_csDriverID, "ReadoutSpeed", "") == "")
            {

                P.WriteValue(s_csDriverID, "ReadoutSpeed", "0", "");
            }
            if (P.GetValue(s_csDriverID, "FocusMode", "") == "")
            {

                P.WriteValue(s_csDriverID, "FocusMode", "false", "");
            }
            if (P.GetValue(s_csDriverID, "EffectiveAreaOnly", "") == "")
            {

                P.WriteValue(s_csDriverID, "EffectiveAreaOnly", "false", "");
            }
            if (P.GetValue(s_csDriverID, "ShowProgressBar", "") == "")
            {

                P.WriteValue(s_csDriverID, "ShowProgressBar", "false", "");
            }
            if (P.GetValue(s_csDriverID, "LimitBIN", "") == "")
            {

                P.WriteValue(s_csDriverID, "LimitBIN", "false", "");
            }

            // TrackBar.Value throws ArgumentOutOfRangeException when the stored value lies outside
            // the bar's Minimum to Maximum.
            F.trackBarGain.Value = Convert.ToByte(P.GetValue(s_csDriverID, "Gain", ""));
            F.trackBarOffset.Value = Convert.ToByte(P.GetValue(s_csDriverID, "Offset", ""));

            if (P.GetValue(s_csDriverID, "TECProtect", "") == "false")
            {
                F.checkBoxTEC.Checked = false;
            }
            else
            {
                F.checkBoxTEC.Checked = true;
            }

            if (P.GetValue(s_csDriverID, "CLAMP", "") == "false")
            {
                F.checkBoxClamp.Checked = false;
            }
            else
            {
                F.checkBoxClamp.Checked = true;
            }

            // Each stored readout speed checks one radio button; a value other than 0, 1 or 2
            // checks none.
            if (P.GetValue(s_csDriverID, "ReadoutSpeed", "") == "1")
            {
                F.radioButtonHighSpeed.Checked = true;
            }
            if (P.GetValue(s_csDriverID, "ReadoutSpeed", "") == "0")
            {
                F.radioButtonNormalSpeed.Checked = true;
            }
            if (P.GetValue(s_csDriverID, "ReadoutSpeed", "") == "2")
            {
                F.radioButtonSlowSpeed.Checked = true;
            }
            if (P.GetValue(s_csDriverID, "FocusMode", "") == "false")
            {
                F.checkFocus.Checked = false;
            }
            else
            {
                F.checkFocus.Checked = true;
            }

            if (P.GetValue(s_csDriverID, "EffectiveAreaOnly", "") == "false")
            {
                F.checkBoxOnly.Checked = false;
            }
            else
            {
                F.checkBoxOnly.Checked = true;
            }

            if (P.GetValue(s_csDriverID, "ShowProgressBar", "") == "false")
            {
                F.checkShowBar.Checked = false;
            }
            else
            {
                F.checkShowBar.Checked = true;
            }

            if (P.GetValue(s_csDriverID, "LimitBIN", "") == "false")
            {
                F.checkLimitBIN.Checked = false;
            }
            else
            {
                F.checkLimitBIN.Checked = true;
            }

            F.labelGainNum.Text = P.GetValue(s_csDriverID, "Gain", "");
            F.labelOffsetNum.Text = P.GetValue(s_csDriverID, "Offset", "");

            // The three settings read only at connect are locked while connected, since a change
            // to them would not apply until the next connect.
            if (!C_Connected)
            {
                F.checkBoxOnly.Enabled = true;
            }
            else
            {
                F.checkBoxOnly.Enabled = false;
            }

            if (!C_Connected)
            {
                F.checkShowBar.Enabled = true;
            }
            else
            {
                F.checkShowBar.Enabled = false;
            }

            if (!C_Connected)
            {
                F.checkLimitBIN.Enabled = true;
            }
            else
            {
                F.checkLimitBIN.Enabled = false;
            }

            F.labelVersion.Text = ASCOMDriverVersion + " FW:" + FirmwareVersion;

            // ShowDialog blocks until the form closes, and its result is not read.
            F.ShowDialog();

            P.WriteValue(s_csDriverID, "Gain", F.trackBarGain.Value.ToString(), "");
            P.WriteValue(s_csDriverID, "Offset", F.trackBarOffset.Value.ToString(), "");
            if (!F.checkBoxTEC.Checked)
            {
                P.WriteValue(s_csDriverID, "TECProtect", "false", "");
            }
            else
            {
                P.WriteValue(s_csDriverID, "TECProtect", "true", "");
            }

            if (!F.checkBoxClamp.Checked)
            {
                P.WriteValue(s_csDriverID, "CLAMP", "false", "");
            }
            else
            {
                P.WriteValue(s_csDriverID, "CLAMP", "true", "");
            }

            if (!F.checkFocus.Checked)
            {
                P.WriteValue(s_csDriverID, "FocusMode", "false", "");
            }
            else
            {
                P.WriteValue(s_csDriverID, "FocusMode", "true", "");
            }

            if (!F.checkBoxOnly.Checked)
            {
                P.WriteValue(s_csDriverID, "EffectiveAreaOnly", "false", "");
            }
            else
            {
                P.WriteValue(s_csDriverID, "EffectiveAreaOnly", "true", "");
            }

            if (!F.checkShowBar.Checked)
            {
                P.WriteValue(s_csDriverID, "ShowProgressBar", "false", "");
            }
            else
            {
                P.WriteValue(s_csDriverID, "ShowProgressBar", "true", "");
            }

            if (!F.checkLimitBIN.Checked)
            {
                P.WriteValue(s_csDriverID, "LimitBIN", "false", "");
            }
            else
            {
                P.WriteValue(s_csDriverID, "LimitBIN", "true", "");
            }

            // The three speed buttons are tested in turn; if none is checked the stored speed
            // stays as it was.
            if (F.radioButtonHighSpeed.Checked == true)
            {
                P.WriteValue(s_csDriverID, "ReadoutSpeed", "1", "");
            }
            if (F.radioButtonNormalSpeed.Checked == true)
            {
                P.WriteValue(s_csDriverID, "ReadoutSpeed", "0", "");
            }
            if (F.radioButtonSlowSpeed.Checked == true)
            {
                P.WriteValue(s_csDriverID, "ReadoutSpeed", "2", "");
            }

            //从Profile处读取默认的Gain、Offset设定值
            Common.C_Gain = Convert.ToByte(P.GetValue(s_csDriverID, "Gain", ""));
            Common.C_Offset = Convert.ToByte(P.GetValue(s_csDriverID, "Offset", ""));
            Common.C_ReadoutSpeed = Convert.ToByte(P.GetValue(s_csDriverID, "ReadoutSpeed", ""));

            if (P.GetValue(s_csDriverID, "TECProtect", "") == "false")
            {
                C_MaxPWM = 255;
            }
            else
            {
                C_MaxPWM = 200;
            }

            if (P.GetValue(s_csDriverID, "CLAMP", "") == "false")
            {
                C_Clamp = false;
            }
            else
            {
                C_Clamp = true;
            }
            //从Profile处读取FastSetting设定的状态
            if (Common.C_ReadoutSpeed == 0)
            {
                FS.buttonReadoutSpeed.BackColor = Color.FromArgb(128, 255, 128);
                FS.buttonReadoutSpeed.Text = "Normal Speed";
            }
            else
            {
                FS.buttonReadoutSpeed.BackColor = Color.FromArgb(255, 128, 128);
                FS.buttonReadoutSpeed.Text = "High Speed";
            }
            if (Common.FalseBIN11 == false)
            {
                FS.buttonFalseBIN11.BackColor = Color.FromArgb(128, 255, 128);
                FS.buttonFalseBIN11.Text = "Normal BIN11 Mode";
            }
            else
            {
                FS.buttonFalseBIN11.BackColor = Color.FromArgb(255, 128, 128);
                FS.buttonFalseBIN11.Text = "False BIN11 Mode";
            }
        }

        //照相一次，过一段时间再读取数据到缓冲区
        public void StartExposure(double Duration, bool Light)
        {
            int ChangeDuration;
            // When not connected the call returns without an error and starts nothing.
            if (C_Connected)
            {
                while (C_CameraState != ASCOM.Interface.CameraStates.cameraIdle)   //等待完全结束才开始
                {
                    Thread.Sleep(10);
                }

                // Seconds become whole milliseconds, truncated: 0.5 s gives 500 and 0.0015 s gives
                // 1.
                ChangeDuration = (int)(Duration * 1000);
                // ImageReady is cleared and the state set to exposing on the caller's thread, so
                // both hold when StartExposure returns and a later image read waits for the new
                // frame.
                C_ImageReady = false;
                C_CameraState = ASCOM.Interface.CameraStates.cameraExposing;
                // A new exposure thread each time; the lambda captures ChangeDuration as it stands
                // now.
                thread = new Thread(() => Exposure(ChangeDuration));
                thread.Start();
                C_LastExposureDuration = Duration;
            }
        }

        /// <summary>
        /// Adds the masked border to the caller's start when EffectiveAreaOnly is on, in pixels of
        /// the given binning; example at bin 2 with StartX 100 and StartY 50: 136 and 56. Otherwise
        /// the start is used as given. A binning other than 1, 2 or 4 leaves the previous values.
        /// </summary>
        public void ChangeStartValue(int Binning)
        {
            if (C_ShowEffArea)
            {
                switch (Binning)
                {
                    case 1:
                        C_StandardStartX = C_StartX + 60;
                        C_StandardStartY = C_StartY + 12;
                        break;
                    case 2:
                        C_StandardStartX = C_StartX + 36;
                        C_StandardStartY = C_StartY + 6;
                        break;
                    case 4:
                        C_StandardStartX = C_StartX + 17;
                        C_StandardStartY = C_StartY + 2;
                        break;
                }
            }
            else
            {
                C_StandardStartX = C_StartX;
                C_StandardStartY = C_StartY;
            }
        }

        /// <summary>
        /// Runs on threadDownload and ends when readUSB2B returns, using reg.devname, P_Size and
        /// Total_P[0] from the register step of the same Exposure.
        /// </summary>
        public void Download()
        {
            Dll.C_readUSB2B(reg.devname, P_Size, Total_P[0], ImgData, Posi);
        }

        /// <summary>
        /// Hands a change of the fast-setting window's progress bars to the window's own thread
        /// without waiting for it, so the exposure thread never touches the controls; once the
        /// window is closed there is nothing to show.
        /// </summary>
        private void ShowProgress(MethodInvoker change)
        {
            if (FS.IsHandleCreated)
            {
                FS.BeginInvoke(change);
            }
        }

        /// <summary>
        /// Runs on the exposure thread: picks the register set from binning and window, sends it,
        /// starts the capture, and waits out all but the last 3000 ms (3900 with progress bars)
        /// unless StopExposure ends the wait. It then reads the frame on a download thread and
        /// polls until that ends. The bin 3 branch skips the camera and only steps the state to a
        /// ready marker image.
        /// </summary>
        public void Exposure(int Duration)
        {
            #region 寄存器写入区

            // ChangeStartValue takes C_BinX, so the border offsets follow the horizontal binning.
            ChangeStartValue(C_BinX);

            reg.devname = DevName;
            reg.Gain = Common.C_Gain;
            reg.Offset = Common.C_Offset;
            reg.Exptime = (uint)Duration;

            // True bin 1 downloads the full 3328 x 2030 sensor with no rows skipped; the window is
            // cut out later by the image getters.
            if (C_BinX == 1 && C_BinY == 1 && !Common.FalseBIN11)
            {
                // Example: with EffectiveAreaOnly off, NumX 3040 and NumY 2016 differ from 3328 x
                // 2030, so even a start of 0, 0 is a subframe.
                if (C_StartX != 0 || C_StartY != 0 || C_NumX != C_CameraXSize || C_NumY != C_CameraYSize)
                {
                    isSubFrame = true;
                }
                else
                {
                    isSubFrame = false;
                }

                reg.LineSize = 3328;
                reg.VerticalSize = 2030;
                reg.SKIP_TOP = 0;
                reg.SKIP_BOTTOM = 0;
                isWrongFocus = false;

                reg.HBIN = 1;
                reg.VBIN = 1;

                P_Size = 26624;

                reg.TopSkipPix = 1200;
            }
            else if (C_BinX == 1 && C_BinY == 1 && Common.FalseBIN11)
            {
                // False BIN11 bins 2 x 2 in the camera and asks only for the window's rows; the
                // image getters enlarge the result back to bin 1 size.
                if (C_StartX != 0 || C_StartY != 0 || C_NumX != C_CameraXSize || C_NumY != C_CameraYSize)
                {
                    isSubFrame = true;
                }
                else
                {
                    isSubFrame = false;
                }

                reg.LineSize = 1664;//这个参数与binning意义一样
                reg.VerticalSize = (ushort)(C_NumY / 2);
                // Bin 1 rows become half as many in the 2 x 2 readout; example with StartY 0 and
                // the effective area on: StandardStartY 12 and NumY 2016 give VerticalSize 1008,
                // SKIP_TOP 6 and SKIP_BOTTOM 1015 - 1008 - 6 = 1.
                reg.SKIP_TOP = (ushort)(C_StandardStartY / 2);
                // If the window reaches past row 1015 of the 2 x 2 frame, the difference is
                // negative and the ushort cast wraps it to a large value.
                reg.SKIP_BOTTOM = (ushort)(1015 - reg.VerticalSize - reg.SKIP_TOP);
                isWrongFocus = false;

                reg.HBIN = 2;
                reg.VBIN = 2;

                P_Size = 26624;

                reg.TopSkipPix = 1120;
            }
            else if (C_BinX == 2 && C_BinY == 2)
            {
                // A full bin 2 frame is 1664 x 1015, or 1520 x 1008 with the effective area on,
                // from halving CameraXSize and CameraYSize.
                if (C_StartX != 0 || C_StartY != 0 || C_NumX != C_CameraXSize / 2 || C_NumY != C_CameraYSize / 2)
                {
                    isSubFrame = true;
                }
                else
                {
                    isSubFrame = false;
                }
                if (!isSubFrame)
                {
                    reg.LineSize = 1664;
                    reg.VerticalSize = 1015;
                    reg.SKIP_TOP = 0;
                    reg.SKIP_BOTTOM = 0;
                    isWrongFocus = false;
                }
                else
                {
                    // Columns are never narrowed, so LineSize stays 1664; example with StartY 100,
                    // NumY 400 and the effective area on: SKIP_TOP 106 and SKIP_BOTTOM 1015 - 400
                    // - 106 = 509.
                    reg.LineSize = 1664;
                    reg.VerticalSize = (ushort)C_NumY;
                    reg.SKIP_TOP = (ushort)C_StandardStartY;
                    reg.SKIP_BOTTOM = (ushort)(1015 - reg.VerticalSize - reg.SKIP_TOP);
                    isWrongFocus = false;
                }


                reg.HBIN = 2;
                reg.VBIN = 2;

                P_Size = 26624;

                reg.TopSkipPix = 1120;
            }
            else if (C_BinX == 3)//3*3不支持subframe
            {

                // The message box blocks the exposure thread until it is closed. The state then
                // steps through exposing, reading and download 100 ms apart and an image is marked
                // ready, with nothing sent to the camera; isWrongFocus makes the image getters
                // fill that image with 1.
                MessageBox.Show("Not support subframe in 3*3binning");
                isWrongFocus = true;
                C_CameraState = ASCOM.Interface.CameraStates.cameraExposing;
                Thread.Sleep(100);
                C_CameraState = ASCOM.Interface.CameraStates.cameraReading;
                Thread.Sleep(100);
                C_CameraState = ASCOM.Interface.CameraStates.cameraDownload;
                Thread.Sleep(100);
                C_ImageReady = true;
                C_CameraState = ASCOM.Interface.CameraStates.cameraIdle;
                return;
            }
            else if (C_BinX == 4)
            {
                // Full bin 4 is 832 x 507 from 3328 x 2030, or 760 x 504 from 3040 x 2016, by
                // integer division; the camera bins 2 x 4 with lines of 1664, and the image
                // getters convert with lines of 832.
                if (C_StartX != 0 || C_StartY != 0 || C_NumX != C_CameraXSize / 4 || C_NumY != C_CameraYSize / 4)
                {
                    isSubFrame = true;
                }
                else
                {
                    isSubFrame = false;
                }
                if (!isSubFrame)
                {
                    reg.LineSize = 1664;
                    reg.VerticalSize = 508;
                    reg.SKIP_TOP = 0;
                    reg.SKIP_BOTTOM = 0;
                    // A full bin 4 frame fits one packet of 1664 x 508 x 2 = 1,690,624 bytes; a
                    // bin 4 subframe uses packets of 1024 bytes.
                    P_Size = 1664 * 508 * 2;
                    isWrongFocus = false;
                }
                else
                {
                    reg.LineSize = 1664;
                    reg.VerticalSize = (ushort)C_NumY;
                    reg.SKIP_TOP = (ushort)C_StandardStartY;
                    reg.SKIP_BOTTOM = (ushort)(508 - reg.SKIP_TOP - reg.VerticalSize);
                    P_Size = 1024;
                    isWrongFocus = false;
                }
                reg.HBIN = 2;
                reg.VBIN = 4;

                reg.TopSkipPix = 0;
            }

            reg.AMPVOLTAGE = 1;
            if (Common.FalseBIN11)
            {
                reg.DownloadSpeed = 1; // we can only use high speed to get image, so if we choose bin11, it will auto switch to high speed.
            }
            else
            {
                reg.DownloadSpeed = Common.C_ReadoutSpeed;
            }
            reg.LiveVideo_BeginLine = 0;
            reg.AnitInterlace = 1;

            reg.MultiFieldBIN = 0;

            reg.TgateMode = 0;
            reg.ShortExposure = 0;
            reg.VSUB = 0;
            reg.TransferBIT = 0;
            reg.TopSkipNull = 100;

            reg.MechanicalShutterMode = 0;
            reg.DownloadCloseTEC = 0;
            reg.SDRAM_MAXSIZE = 100;
            reg.ClockADJ = 0;
            reg.ShortExposure = 0;

            reg.ADCSEL = 0;//编程采用传感器16bit模式
            reg.Trig = 0;
            if (C_Clamp)
            {
                reg.CLAMP = 1;
            }
            else
            {
                reg.CLAMP = 0;
            }
            reg.MotorHeating = 1;
            reg.WindowHeater = 1;

            // Sends the register set by value and leaves the packet count for P_Size in
            // Total_P[0], which Download and the download progress bar read next.
            Dll.C_sendRegisterQHYCCDOld(reg, P_Size, Total_P, PatchNumber);

            Dll.beginVideo(reg.devname);   /////////////开始运行并传输数据!!!
            #endregion

            // Both branches wait, download and finish the same way; the second also drives the
            // fast-setting window's progress bars through ShowProgress.
            if (!isShowProgressBar)
            {
                C_CameraState = ASCOM.Interface.CameraStates.cameraExposing;

                //在这里完全没有线程问题，为了解决不可以同时照两张相片，所以利用当前时间跟过去时间判定是否达到曝光时间，如果达到就跳出。
                DateTime BeginTime = System.DateTime.Now;
                int elapsedTime = 0;
                // Exposures of 3000 ms or less skip the wait; longer ones wait until 3000 ms
                // before the end, checking every 10 ms. Example: 10 s gives Exptime 10000 and the
                // loop ends after about 7000 ms.
                if (reg.Exptime > 3000)
                {
                    while (elapsedTime < reg.Exptime - 3000 && !onForceStop)
                    {
                        Thread.Sleep(10);
                        // Ticks count 100 ns, so dividing by 10000 gives milliseconds.
                        elapsedTime = (int)((System.DateTime.Now.Ticks - BeginTime.Ticks) / 10000);
                    }
                }

                // Cleared after every wait, whether it ended by time or by StopExposure.
                onForceStop = false;

                // The state passes through reading to download at once; StopExposure and
                // AbortExposure act only while it is exposing.
                C_CameraState = ASCOM.Interface.CameraStates.cameraReading;
                C_CameraState = ASCOM.Interface.CameraStates.cameraDownload;

                //读取数据保存到内存中
                threadDownload = new Thread(() => Download());
                threadDownload.Start();//开始下载
                Posi[0] = 0;
                // Polls every 20 ms until the download thread leaves the Running state, so the
                // exposure thread goes on only after Download has returned.
                while (threadDownload.ThreadState == System.Threading.ThreadState.Running)
                {
                    Thread.Sleep(20);
                }
            }
            else
            {
                C_CameraState = ASCOM.Interface.CameraStates.cameraExposing;
                //在这里完全没有线程问题，为了解决不可以同时照两张相片，所以利用当前时间跟过去时间判定是否达到曝光时间，如果达到就跳出。
                DateTime BeginTime = System.DateTime.Now;
                int elapsedTime = 0;

                // Maximum 1 and Value 0 show an empty bar, which is all an exposure too short for
                // the timed loop gets before the final fill.
                ShowProgress(() => FS.progressBarExpTime.Maximum = 1);
                ShowProgress(() => FS.progressBarExpTime.Value = 0);

                //绑定窗口的一个bar，根据时间不断进行贴图，当时间到了停止。
                if (reg.Exptime > 3900)
                {
                    if (reg.Exptime > 0)
                    {
                        int Maximum = (int)reg.Exptime;
                        ShowProgress(() => FS.progressBarExpTime.Maximum = Maximum);
                    }
                    while (elapsedTime < reg.Exptime - 3900 && !onForceStop)
                    {
                        Thread.Sleep(10);
                        // The elapsed time is copied into a local declared inside the loop, so
                        // each queued update shows the value of its own pass and not a later one.
                        int Value = elapsedTime;
                        ShowProgress(() => FS.progressBarExpTime.Value = Value);

                        elapsedTime = (int)((System.DateTime.Now.Ticks - BeginTime.Ticks) / 10000);

                    }
                }
                // The bar is filled when the wait ends, including after a stop.
                ShowProgress(() => FS.progressBarExpTime.Value = FS.progressBarExpTime.Maximum);

                onForceStop = false;

                C_CameraState = ASCOM.Interface.CameraStates.cameraReading;
                C_CameraState = ASCOM.Interface.CameraStates.cameraDownload;

                //读取数据保存到内存中
                threadDownload = new Thread(() => Download());
                threadDownload.Start();//开始下载

                ShowProgress(() => FS.progressBarDownload.Value = 0);
                // The packet count from the register step sets the bar's range; a count of 0
                // leaves the previous Maximum.
                if (Total_P[0] > 0)
                {
                    int Maximum = (int)Total_P[0];
                    ShowProgress(() => FS.progressBarDownload.Maximum = Maximum);
                }


                Posi[0] = 0;
                while (threadDownload.ThreadState == System.Threading.ThreadState.Running)
                {
                    int PosiNow;
                    // Each pass copies Posi[0] into a fresh local for its queued update; the
                    // update skips 0 and values at or past Maximum, which the final fill covers.
                    PosiNow = (int)Posi[0];
                    ShowProgress(() =>
                    {
                        if (PosiNow > 0 && PosiNow < FS.progressBarDownload.Maximum)
                            FS.progressBarDownload.Value = PosiNow;
                    });

                    Thread.Sleep(10);
                }

                ShowProgress(() => FS.progressBarDownload.Value = FS.progressBarDownload.Maximum);
            }
            // ImageReady is set before idle, so a waiting StartExposure that clears it for the
            // next exposure comes after it.
            C_ImageReady = true;
            C_CameraState = ASCOM.Interface.CameraStates.cameraIdle;
        }

        /// <summary>
        /// Window start column in pixels of the current binning; ChangeStartValue turns it into
        /// C_StandardStartX at the next exposure.
        /// </summary>
        public int StartX
        {
            get
            {
                if (!C_Connected)
                {
                    throw new System.Exception("The method or operation is not implemented.");
                }
                return C_StartX;
            }
            set
            {
                if (!C_Connected)
                {
                    throw new System.Exception("The method or operation is not implemented.");
                }
                C_StartX = value;
            }
        }

        /// <summary>
        /// For bin 2 and bin 4 subframes and for false BIN11, the start row derived from this also
        /// sets SKIP_TOP, so the rows above the window are left out of the download.
        /// </summary>
        public int StartY
        {
            get
            {
                if (!C_Connected)
                {
                    throw new System.Exception("The method or operation is not implemented.");
                }
                return C_StartY;
            }
            set
            {
                if (!C_Connected)
                {
                    throw new System.Exception("The method or operation is not implemented.");
                }
                C_StartY = value;
            }
        }

        /// <summary>
        /// Ends the exposure wait early by setting onForceStop and telling the camera to stop;
        /// Exposure still downloads the frame and marks it ready. Outside the exposing state it
        /// does nothing.
        /// </summary>
        public void StopExposure()
        {
            if (C_CameraState == ASCOM.Interface.CameraStates.cameraExposing)
            {
                onForceStop = true;
                Dll.sendForceStop(DevName);
                return;
            }
        }

        /// <summary>
        /// Stops the capture, aborts the exposure thread and sets idle without setting ImageReady,
        /// so a later image read throws No image is ready instead of waiting. Outside the exposing
        /// state it does nothing.
        /// </summary>
        public void AbortExposure()
        {
            if (C_CameraState == ASCOM.Interface.CameraStates.cameraExposing)
            {
                Dll.sendAbortCapture(DevName);
                thread.Abort();
                C_CameraState = ASCOM.Interface.CameraStates.cameraIdle;
            }
        }
        #endregion

        /// <summary>
        /// Register set sent to the camera by value through sendRegisterQHYCCDOld; as a C# struct
        /// it has sequential layout, so the order and types of its fields decide the native layout,
        /// and devname is marshalled as a string.
        /// </summary>
        public struct CCDREG
        {
            public string devname;
            public Byte Gain;
            public Byte Offset;
            /// <summary>
            /// Exposure time in milliseconds, from StartExposure's seconds times 1000; Exposure
            /// also times its wait from it.
            /// </summary>
            public UInt32 Exptime;

            public Byte HBIN;
            public Byte VBIN;
            /// <summary>
            /// Readout size after in-camera binning; in every branch that skips rows, VerticalSize
            /// plus SKIP_TOP plus SKIP_BOTTOM makes up the full binned height, 1015 at 2 x 2 and
            /// 508 at bin 4.
            /// </summary>
            public UInt16 LineSize;
            public UInt16 VerticalSize;
            public UInt16 SKIP_TOP;
            public UInt16 SKIP_BOTTOM;

            public UInt16 LiveVideo_BeginLine;
            public UInt16 AnitInterlace;

            public Byte MultiFieldBIN;

            public Byte AMPVOLTAGE;
            public Byte DownloadSpeed;
            public Byte TgateMode;
            public Byte ShortExposure;
            public Byte VSUB;
            public Byte CLAMP;
            public Byte TransferBIT;
            public Byte TopSkipNull;
            /// <summary>
            /// Also passed as PixShift to the conversion routines by the image getters.
            /// </summary>
            public UInt16 TopSkipPix;

            public Byte MechanicalShutterMode;
            public Byte DownloadCloseTEC;
            public Byte SDRAM_MAXSIZE;
            public UInt16 ClockADJ;
            public Byte Trig;
            public Byte MotorHeating;
            public Byte WindowHeater;
            public Byte ADCSEL;
        };
    }
}
