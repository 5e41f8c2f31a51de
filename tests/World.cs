using HPGraphicsAnalytics.Utils;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml.Linq;
using TouchpointAnalyticsClientCommons.Code.TouchpointAnalyticsClient.Commons.Helper;
using Xunit;

// The library keeps process-wide state (handles, SMBIOS tables, the monitor state), so tests run
// one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GraphicsAnalytics.Tests
{
    /// <summary>
    /// The simulated machine the tests run on, set up once before the library is first used: the
    /// WMI repository (data/wmi-*.xml merged), the GPU description (data/gpus-*.txt joined), the
    /// registry keys the drivers would write, the host's power form, and the delegates of the
    /// vendor libraries bound from the GPU stand-in. Everything it writes is removed when the
    /// tests end.
    /// </summary>
    internal static class World
    {
        private static readonly string TempFolder = Path.Combine(Path.GetTempPath(), "graphics-tests-" + Guid.NewGuid().ToString("N"));

        private static readonly List<string> CreatedKeys = new List<string>();

        public const string VideoKey = @"SYSTEM\CurrentControlSet\Control\Video\";

        public const string PciKey = @"SYSTEM\CurrentControlSet\Enum\PCI\";

        static World()
        {
            Directory.CreateDirectory(TempFolder);
            AppDomain.CurrentDomain.DomainUnload += (sender, e) => Clean();

            string data = Path.Combine(StandIn.Folder, "data");
            var repository = new XElement("repository", Directory.GetFiles(data, "wmi-*.xml").OrderBy(f => f)
                .SelectMany(f => XDocument.Load(f).Root.Elements("instance")));
            Environment.SetEnvironmentVariable("WMI_STANDIN", WriteFile("wmi.xml", repository.ToString()));
            Environment.SetEnvironmentVariable("GPU_STANDIN", WriteFile("gpus.txt", string.Join("\n",
                Directory.GetFiles(data, "gpus-*.txt").OrderBy(f => f).Select(File.ReadAllText))));

            // Intel: the display driver's Video key and the PCI location of the adapter.
            SetValues(VideoKey + @"{5A4E1F22-0000-4000-8000-000000008086}\0000",
                "MatchingDeviceId", @"pci\ven_8086&dev_1912",
                "DriverVersion", "27.20.100.8681",
                "DriverDate", "9-15-2020",
                "HardwareInformation.BiosString", Encoding.Unicode.GetBytes("Intel Video BIOS\0"));
            SetValues(PciKey + @"VEN_8086&DEV_1912&SUBSYS_22128086&REV_06\3&11583659&0&10",
                "LocationInformation", "@System32\\drivers\\pci.sys,#65536;PCI bus %1, device %2, function %3;(1,0,0)");

            new GPUInfoPowerForm();
            StandIn.PointLibraryPaths();
            BindStandIn();

            // These read WMI or DXGI once, when they load: load them now, from this world, whatever
            // a test later points the stand-ins at.
            foreach (string className in new[] { "Intel.IntelWrapper", "Utils.Smbios.Smbios", "Utils.DXGI.DXGIWrapper" })
            {
                RuntimeHelpers.RunClassConstructor(typeof(GraphicsConstants).Assembly.GetType("HPGraphicsAnalytics." + className, true).TypeHandle);
            }
        }

        /// <summary>
        /// Makes sure the world is set up; every test class calls it in its constructor.
        /// </summary>
        public static void Enter()
        {
        }

        /// <summary>
        /// Writes a file into the tests' temporary folder and returns its path.
        /// </summary>
        private static string WriteFile(string name, string text)
        {
            string path = Path.Combine(TempFolder, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Points an environment variable of a stand-in (WMI_STANDIN, GPU_STANDIN) at a file with
        /// the given text until the result is disposed.
        /// </summary>
        public static IDisposable Use(string variable, string text)
        {
            string previous = Environment.GetEnvironmentVariable(variable);
            Environment.SetEnvironmentVariable(variable, WriteFile(Guid.NewGuid().ToString("N"), text));
            return new Restore(() => Environment.SetEnvironmentVariable(variable, previous));
        }

        /// <summary>
        /// A WMI repository holding the given instance elements.
        /// </summary>
        public static IDisposable UseWmi(string instances)
        {
            return Use("WMI_STANDIN", "<repository>" + instances + "</repository>");
        }

        /// <summary>
        /// Sets values under HKEY_LOCAL_MACHINE\path, creating the key; pairs of name and value.
        /// Keys the tests create are removed when they end.
        /// </summary>
        public static void SetValues(string path, params object[] namesAndValues)
        {
            string existing = string.Empty;
            foreach (string part in path.Split('\\'))
            {
                existing += (existing.Length > 0 ? "\\" : "") + part;
                using (var key = Registry.LocalMachine.OpenSubKey(existing))
                {
                    if (key == null && !CreatedKeys.Any(k => existing.StartsWith(k + "\\")))
                    {
                        CreatedKeys.Add(existing);
                    }
                }
            }

            using (var key = Registry.LocalMachine.CreateSubKey(path))
            {
                for (int i = 0; i < namesAndValues.Length; i += 2)
                {
                    key.SetValue((string)namesAndValues[i], namesAndValues[i + 1]);
                }
            }
        }

        /// <summary>
        /// Removes a key the tests created, with its subkeys.
        /// </summary>
        public static void DeleteKey(string path)
        {
            Registry.LocalMachine.DeleteSubKeyTree(path, false);
        }

        /// <summary>
        /// Binds every delegate field of the vendor library classes from the GPU stand-in, the
        /// field's name naming the export (OpenCL's "...2" fields bind the same export without the
        /// 2). The library itself never does this: when a class loads, it refuses the unsigned
        /// stand-in first.
        /// </summary>
        private static void BindStandIn()
        {
            var factory = typeof(GraphicsConstants).Assembly.GetType("HPGraphicsAnalytics.Utils.PInvokeDelegateFactory").GetMethod("GetDelegate");
            foreach (string className in new[] { "Nvidia.NVML.NVML", "Nvidia.NVAPI.NVAPI", "AMD.ADL", "Utils.OpenCL.OpenCL", "Utils.DXGI.DXGI" })
            {
                Type type = typeof(GraphicsConstants).Assembly.GetType("HPGraphicsAnalytics." + className, true);
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                foreach (FieldInfo field in StandIn.DelegateFields(type))
                {
                    string export = type.Name == "OpenCL" ? field.Name.TrimEnd('2') : field.Name;
                    object[] arguments = { export, null, StandIn.Library };
                    factory.MakeGenericMethod(field.FieldType).Invoke(null, arguments);
                    if (arguments[1] != null)
                    {
                        field.SetValue(null, arguments[1]);
                    }
                }
            }
        }

        private static void Clean()
        {
            foreach (string key in CreatedKeys)
            {
                DeleteKey(key);
            }
            Directory.Delete(TempFolder, true);
        }

        private class Restore : IDisposable
        {
            private readonly Action action;

            public Restore(Action action)
            {
                this.action = action;
            }

            public void Dispose()
            {
                action();
            }
        }
    }
}
