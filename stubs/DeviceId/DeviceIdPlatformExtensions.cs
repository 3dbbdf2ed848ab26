// Stand-in for the DeviceId platform packages (not served here): the three builder extensions
// DeviceHelper calls, reading the values from this machine's /sys and /proc files.
using System;
using System.IO;
using System.Linq;
using DeviceId.Components;

namespace DeviceId
{
    public static class DeviceIdPlatformExtensions
    {
        public static DeviceIdBuilder AddMotherboardSerialNumber(this DeviceIdBuilder builder)
            => builder.AddComponent("MotherboardSerialNumber", new ValueComponent(() => ReadFile("/sys/class/dmi/id/board_serial")));

        /// <summary>
        /// The processor's vendor, family, model and stepping lines, which stay the same across
        /// boots (unlike its speed).
        /// </summary>
        public static DeviceIdBuilder AddProcessorId(this DeviceIdBuilder builder)
            => builder.AddComponent("ProcessorId", new ValueComponent(() => string.Join(";", ReadFile("/proc/cpuinfo").Split('\n')
                .Where(l => l.StartsWith("vendor_id") || l.StartsWith("cpu family") || l.StartsWith("model") || l.StartsWith("stepping"))
                .Select(l => l.Trim()).Distinct())));

        /// <summary>
        /// The serial of the disk that holds "/", found through /proc/mounts and /sys/class/block.
        /// </summary>
        public static DeviceIdBuilder AddSystemDriveSerialNumber(this DeviceIdBuilder builder)
            => builder.AddComponent("SystemDriveSerialNumber", new ValueComponent(() =>
            {
                var device = ReadFile("/proc/mounts").Split('\n').Select(l => l.Split(' ')).FirstOrDefault(f => f.Length > 1 && f[1] == "/")?[0];
                var block = Path.Combine("/sys/class/block", Path.GetFileName(device ?? string.Empty));
                var disk = Path.GetDirectoryName(Directory.Exists(block) ? new DirectoryInfo(block).ResolveLinkTarget(true)?.FullName ?? block : block);
                return ReadFile(Path.Combine(File.Exists(Path.Combine(block, "partition")) ? disk : block, "device", "serial"));
            }));

        private static string ReadFile(string path)
        {
            try { return File.Exists(path) ? File.ReadAllText(path).Trim() : string.Empty; }
            catch (Exception) { return string.Empty; }
        }

        private class ValueComponent : IDeviceIdComponent
        {
            private readonly Func<string> _value;

            public ValueComponent(Func<string> value) => _value = value;

            public string GetValue() => _value();
        }
    }
}
