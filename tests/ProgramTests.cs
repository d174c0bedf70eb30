using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;

namespace RW52125.Tests
{
    public class ProgramTests
    {
        private const string _szKey = "SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{374B2C7D-2678-4E1F-B901-D2A40DBF6E75}";
        private static readonly string _szExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RW52125.exe");
        private static readonly Type _Program = Assembly.LoadFrom(_szExe).GetType("RW52125.Program");
        private static readonly string _szInterface = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), Field("_szProcessName"));

        static ProgramTests()
        {
            // The registry of this process and of the program it starts is a new folder; the
            // interface is a copy of the sleep program under the interface's process name.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.GetDirectoryName(_szInterface));
            Directory.CreateDirectory(Path.GetDirectoryName(_szInterface));
            File.Copy("/bin/sleep", _szInterface);
        }

        private static string Field(string name)
        {
            return (string)_Program.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        private static void Run(string version)
        {
            // Mono writes a key to disk when it is closed.
            using (RegistryKey entry = Registry.LocalMachine.CreateSubKey(_szKey))
            {
                entry.SetValue("DisplayName", Field("_szDisplayName"));
                entry.SetValue("DisplayVersion", version);
            }
            using (Process program = Process.Start("mono", "\"" + _szExe + "\""))
            {
                Assert.True(program.WaitForExit(60000));
            }
        }

        private static object Version()
        {
            // A key left open keeps its values in Mono's cache, so this one is closed.
            using (RegistryKey entry = Registry.LocalMachine.OpenSubKey(_szKey))
            {
                return entry?.GetValue("DisplayVersion");
            }
        }

        [Fact]
        public void TargetedVersionIsClosedAndUninstalled()
        {
            Process first = Process.Start(_szInterface, "600"), second = Process.Start(_szInterface, "600");
            Run("5.21.19.0");
            Assert.True(first.WaitForExit(1000) && second.WaitForExit(1000));
            Assert.Null(Version());
        }

        [Fact]
        public void OtherVersionIsKept()
        {
            using (Process running = Process.Start(_szInterface, "600"))
            {
                Run("5.21.18.0");
                bool stillRunning = !running.HasExited;
                running.Kill();
                Assert.True(stillRunning);
            }
            Assert.Equal("5.21.18.0", Version());
        }
    }
}
