using Microsoft.Win32;
using System;
using System.Management;

namespace RW52125
{
    class Program
    {
        // Win911 informations
        private static bool _Status = false;    // Status of the installation
        private static string _szDisplayName = "WIN-911 Workspace";
        private static string _szDisplayVersion = "5.21.19.0";
        private static string _szProcessName = "WIN911.Navigation.UI.WPF";
        static void Main(string[] args)
        {
            DetectRW52125();

            // Check if the targeted version is installed and proceed to removal
            if (_Status)
            {
                KillProcess(_szProcessName);
                RemoveRW52125();
            }
            else
            {
                System.Console.Beep(1000, 500);
            }
        }
        private static void DetectRW52125()
        {
            // A missing key gives null and a missing value gives the empty default, so both leave
            // _Status false.
            _Status = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{374B2C7D-2678-4E1F-B901-D2A40DBF6E75}", "DisplayVersion", "") as string == "5.21.19.0";

            if (_Status)
            {
                _szDisplayVersion = "5.21.19.0";
            }
            else
            {
                _szDisplayVersion = "";
            }
        }
        public static void KillProcess(string name)
        {
            foreach (System.Diagnostics.Process proc in System.Diagnostics.Process.GetProcessesByName(name))
            {
                proc.Kill();
                // Waiting makes sure each process has exited before the uninstall starts.
                proc.WaitForExit();
            }
        }
        public static void RemoveRW52125()
        {
            if (_Status)
            {
                InvokeUninstallProgram(_szDisplayName);
                // At most 24 checks, each followed by a 1.1 s sleep, so about 26.4 s in all. The
                // loop stops early once the registry no longer reports the version.
                for (int i = 0; _Status && i < 24; i++)
                {
                    DetectRW52125();
                    System.Threading.Thread.Sleep(1100);
                    if (!_Status)
                    {
                        i = 24;
                    }
                }
            }
        }
        static void InvokeUninstallProgram(string programName)
        {
            // Escapes backslashes and quotes for the WQL string literal. A null name is searched
            // as empty.
            string escapedName = (programName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(string.Format("SELECT * FROM Win32_Product WHERE Name = '{0}'", escapedName)))
            using (ManagementObjectCollection objCol = searcher.Get())
            foreach (ManagementObject mObj in objCol)
            {
                try
                {
                    if (mObj["Name"].ToString() == programName)
                    {
                        // Win32_Product.Uninstall returns 0 on success.
                        if ((uint)mObj.InvokeMethod("Uninstall", null) == 0)
                        {
                            return;
                        }
                        else
                            throw new Exception("Unable to uninstall a targeted component of WIN-911");
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including a nonzero result, is printed and ends the search. The
                    // caller still polls afterwards.
                    Console.Error.WriteLine(ex.Message);
                    return;
                }
            }
        }
    }
}
