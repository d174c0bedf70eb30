// Stands in for WMI's Win32_Product, which is a Windows host service: the installed products are
// the uninstall entries in the registry, and Uninstall deletes the entry's key.
using Microsoft.Win32;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher : ComponentModel.Component
    {
        private static readonly string[] _UninstallPaths = { "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall", "SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall" };
        private string _szQuery;
        public ManagementObjectSearcher(string query)
        {
            _szQuery = query;
        }
        public ManagementObjectCollection Get()
        {
            // The name is the WQL string literal after "Name =", with its \\ and \' escapes undone.
            string name = Regex.Unescape(Regex.Match(_szQuery, @"Name = '((?:[^'\\]|\\.)*)'").Groups[1].Value);
            ManagementObjectCollection products = new ManagementObjectCollection();
            foreach (string path in _UninstallPaths)
            {
                using (RegistryKey uninstall = Registry.LocalMachine.OpenSubKey(path))
                {
                    foreach (string entry in uninstall == null ? new string[0] : uninstall.GetSubKeyNames())
                    {
                        using (RegistryKey product = uninstall.OpenSubKey(entry))
                        {
                            if (product.GetValue("DisplayName") as string == name)
                            {
                                products.Add(new ManagementObject(path, entry, name));
                            }
                        }
                    }
                }
            }
            return products;
        }
    }
    public class ManagementObjectCollection : List<ManagementObject>, IDisposable
    {
        public void Dispose() { }
    }
    public class ManagementObject
    {
        private string _szPath, _szEntry, _szName;
        public ManagementObject(string path, string entry, string name)
        {
            _szPath = path;
            _szEntry = entry;
            _szName = name;
        }
        /// <summary>
        /// Only Name has a value in this stub, and any other property gives null, unlike WMI, which
        /// gives each property of Win32_Product, such as Version.
        /// </summary>
        public object this[string property] => property == "Name" ? _szName : null;
        /// <summary>
        /// The method name and arguments are ignored here and the entry is always deleted, unlike
        /// WMI, which calls the named method with the given arguments.
        /// </summary>
        public object InvokeMethod(string methodName, object[] args)
        {
            using (RegistryKey uninstall = Registry.LocalMachine.OpenSubKey(_szPath, true))
            {
                uninstall.DeleteSubKeyTree(_szEntry);
            }
            // Win32_Product's Uninstall returns 0 on success.
            return 0u;
        }
    }
}
