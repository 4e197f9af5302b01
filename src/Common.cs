namespace ASCOM.QHY8L
{
    /// <summary>
    /// Settings shared by Camera, the setup dialog and the fast-setting window.
    /// </summary>
    public static class Common
    {
        public static byte C_Gain;
        public static byte C_Offset;
        public static byte C_ReadoutSpeed;
        public static bool FastSettingChanged = false;
        public static bool FalseBIN11 = false;
    }
}
