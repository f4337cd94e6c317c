// Stand-in for Unity's engine (UnityEngine): SystemInfo of the machine the headless game runs on.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class SystemInfo
    {
        static string deviceId;

        // UNITY_DEVICE_ID if set; else a GUID made once and kept in device-id.txt beside the PlayerPrefs file.
        public static string deviceUniqueIdentifier
        {
            get
            {
                string env = Environment.GetEnvironmentVariable("UNITY_DEVICE_ID");
                if (!string.IsNullOrEmpty(env))
                    return env;
                if (deviceId == null)
                {
                    string path = Path.Combine(Path.GetDirectoryName(PlayerPrefs.FilePath), "device-id.txt");
                    string id = File.Exists(path) ? File.ReadAllText(path).Trim() : string.Empty;
                    if (id.Length == 0)
                    {
                        id = Guid.NewGuid().ToString("N");
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        File.WriteAllText(path, id);
                    }
                    deviceId = id;
                }
                return deviceId;
            }
        }

        public static string deviceModel
        {
            get { return "PC (" + RuntimeInformation.OSArchitecture + ")"; }
        }

        public static string operatingSystem
        {
            get { return RuntimeInformation.OSDescription; }
        }
    }
}
