// Stand-in for the ASCOM Platform's profile store: its two profile classes, keeping their values in the
// registry under HKEY_CURRENT_USER\Software\ASCOM\<DeviceType> Drivers\<driverId>.
using System;
using Microsoft.Win32;

namespace ASCOM.Utilities
{
    public class Profile : IDisposable
    {
        public string DeviceType { get; set; }

        private static string KeyPath(string deviceType, string driverId, string subKey)
        {
            return @"Software\ASCOM\" + deviceType + @" Drivers\" + driverId + (subKey == "" ? "" : @"\" + subKey);
        }

        internal static RegistryKey OpenKey(string deviceType, string driverId, string subKey, bool create)
        {
            string path = KeyPath(deviceType, driverId, subKey);
            return create ? Registry.CurrentUser.CreateSubKey(path) : Registry.CurrentUser.OpenSubKey(path);
        }

        public void Register(string driverId, string description)
        {
            using (RegistryKey key = OpenKey(DeviceType, driverId, "", true))
            {
                key.SetValue("", description);
            }
        }

        public void Unregister(string driverId)
        {
            Registry.CurrentUser.DeleteSubKeyTree(KeyPath(DeviceType, driverId, ""), false);
        }

        public void Dispose()
        {
        }
    }
}

namespace ASCOM.Helper
{
    public class ProfileClass
    {
        public string DeviceTypeV { get; set; }

        public string[] SubKeys(string driverId, string subKey)
        {
            using (RegistryKey key = Utilities.Profile.OpenKey(DeviceTypeV, driverId, subKey, false))
            {
                if (key == null) throw new ArgumentException("No subkey " + subKey + " under " + driverId);
                return key.GetSubKeyNames();
            }
        }

        public void CreateSubKey(string driverId, string subKey)
        {
            Utilities.Profile.OpenKey(DeviceTypeV, driverId, subKey, true).Close();
        }

        public string GetValue(string driverId, string name, string subKey)
        {
            using (RegistryKey key = Utilities.Profile.OpenKey(DeviceTypeV, driverId, subKey, false))
            {
                return key == null ? "" : Convert.ToString(key.GetValue(name, ""));
            }
        }

        public void WriteValue(string driverId, string name, string value, string subKey)
        {
            using (RegistryKey key = Utilities.Profile.OpenKey(DeviceTypeV, driverId, subKey, true))
            {
                key.SetValue(name, value);
            }
        }
    }
}
