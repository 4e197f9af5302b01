// Stand-in for the ASCOM platform: the profile store in which drivers are registered and keep
// their settings, one registry key per driver under Software\ASCOM\<DeviceTypeV> Drivers.
using Microsoft.Win32;

namespace ASCOM.Helper
{
    public class Profile
    {
        public string DeviceTypeV { get; set; }

        /// <summary>
        /// This stub keeps profiles under HKEY_CURRENT_USER; the ASCOM platform's Profile keeps
        /// them under HKEY_LOCAL_MACHINE.
        /// </summary>
        private string KeyPath(string DriverID, string SubKey)
        {
            string Path = @"Software\ASCOM\" + DeviceTypeV + @" Drivers\" + DriverID;
            return SubKey == "" ? Path : Path + @"\" + SubKey;
        }

        public void Register(string DriverID, string Description)
        {
            using (RegistryKey K = Registry.CurrentUser.CreateSubKey(KeyPath(DriverID, "")))
            {
                K.SetValue("", Description);
            }
        }

        public void Unregister(string DriverID)
        {
            Registry.CurrentUser.DeleteSubKeyTree(KeyPath(DriverID, ""), false);
        }

        public string GetValue(string DriverID, string Name, string SubKey)
        {
            using (RegistryKey K = Registry.CurrentUser.OpenSubKey(KeyPath(DriverID, SubKey)))
            {
                return K == null ? "" : (string)K.GetValue(Name, "");
            }
        }

        public void WriteValue(string DriverID, string Name, string Value, string SubKey)
        {
            using (RegistryKey K = Registry.CurrentUser.CreateSubKey(KeyPath(DriverID, SubKey)))
            {
                K.SetValue(Name, Value);
            }
        }
    }
}
