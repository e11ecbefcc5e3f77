using System.Diagnostics;
using Microsoft.Win32;
using Torritix.Common.Map;

namespace Torritix.Toad.Interprocess
{
    public static class ToadProcess
    {
        /// <summary>
        /// The per-user key under which Toad's installation registers its executable for one id.
        /// </summary>
        public static string GetRegistryKeyName(ToadAppId toadAppId)
        {
            return string.Join("\\", RegistryKeyName_Toad, toadAppId.Edition, toadAppId.ShortVersion.ToString(2));
        }

        /// <returns>False - if no executable is registered for the id, otherwise whether a process started</returns>
        public static bool StartToadProcess(ToadAppId toadAppId)
        {
            string sExecutablePath;

            using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(GetRegistryKeyName(toadAppId)))
            {
                sExecutablePath = registryKey == null ? null : registryKey.GetValue(RegistryValueName_ExecutablePath) as string;
            }

            if (string.IsNullOrEmpty(sExecutablePath))
            {
                return false;
            }

            // The id goes on the command line, so an executable registered for several ids knows
            // which one it is started as.
            var processStartInfo = new ProcessStartInfo(sExecutablePath,
                string.Format("\"{0}\" {1}", toadAppId.Edition, toadAppId.ShortVersion.ToString(2)))
                {
                    UseShellExecute = false
                };

            using (Process process = Process.Start(processStartInfo))
            {
                return process != null;
            }
        }

        public const string RegistryValueName_ExecutablePath = "ExecutablePath";
        private const string RegistryKeyName_Toad = @"Software\Torritix\Toad";
    }
}
