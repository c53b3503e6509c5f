// Stand-in for the brain's USB library and for the brain itself. The brain is the text file named by
// the environment variable VEXIQ_DEVICE (see stubs/brain.txt): present means plugged in, and it is read
// when it appears; absent means unplugged. An update walks through the parts that differ from the
// package, a few seconds each, then writes the package's versions into the brain held in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace winVEXOSUtil
{
    public static class VEXIQCDCLibWrapper
    {
        public enum RadioType { RadioUnknown, Radio900, Radio_2400, Radio_Smart }
        public enum DeviceID { NO_DEVICE, IQ_MOTOR, IQ_LED, IQ_RGB, IQ_BUMPER, IQ_GYRO, IQ_SONAR, IQ_VISION, IQ_SMARTRADIO, IQ_CONTROLLER }
        public enum DeviceMode { RAM, FLASH }
        public enum DownloadState { DLD_IDLE, DLD_BRAIN, DLD_V1_DEVICES, DLD_DONE }

        public class DeviceObject
        {
            public DeviceID Type;
            public int Version, BetaVersion, BootVersion;
            public DeviceMode Mode;
            public byte Port;
        }

        public struct DeviceInfo
        {
            public int HarwareVersion, MajorVersion, MinorVersion, BuildVersion, BetaVersion;
            public ushort ProductID;
            public bool RadioConnection;
            public string Name;
        }

        public static bool DownloadMode { get; private set; }

        private static readonly object sync = new object();
        private static string brainFile;
        private static Dictionary<string, string> brain;
        private static volatile int progress, downloadPort;
        private static volatile DownloadState dldState;

        // A value of the brain split at blanks; null when the brain or the value is absent.
        private static string[] Field(string key)
        {
            string file = Environment.GetEnvironmentVariable("VEXIQ_DEVICE"), value;
            lock (sync)
            {
                if (!File.Exists(file))
                {
                    brain = null;
                }
                else if (brain == null || file != brainFile)
                {
                    brainFile = file;
                    brain = File.ReadAllLines(file).Select(l => l.Split(';')[0].Split(new[] { '=' }, 2))
                        .Where(p => p.Length == 2).ToDictionary(p => p[0].Trim(), p => p[1].Trim());
                }
                return brain != null && brain.TryGetValue(key, out value) ? value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries) : null;
            }
        }

        private static int Number(string key, int index = 0)
        {
            string[] f = Field(key);
            return f == null ? 0 : int.Parse(f[index]);
        }

        public static bool GetDeviceInfo(out DeviceInfo info)
        {
            string[] system = Field("System");
            int[] version = (system ?? new[] { "0.0.0.0" })[0].Split('.').Select(int.Parse).ToArray();
            info = new DeviceInfo
            {
                MajorVersion = version[0], MinorVersion = version[1], BuildVersion = version[2], BetaVersion = version[3],
                HarwareVersion = Number("HarwareVersion"), ProductID = (ushort)Number("ProductID"),
                RadioConnection = Field("RadioConnection")?[0] == "true", Name = string.Join(" ", Field("Name") ?? new string[0])
            };
            return system != null;
        }

        // One entry per port, empty ports included, so that list order is port order.
        public static List<DeviceObject> GetSensorList()
        {
            List<DeviceObject> list = new List<DeviceObject>();
            for (int port = 1; port <= 12 && Field("System") != null; port++)
            {
                string[] f = Field("Port" + port);
                list.Add(f == null ? new DeviceObject() : new DeviceObject
                {
                    Type = (DeviceID)Enum.Parse(typeof(DeviceID), f[0]), Version = int.Parse(f[1]), BetaVersion = int.Parse(f[2]),
                    Mode = (DeviceMode)Enum.Parse(typeof(DeviceMode), f[3]), BootVersion = int.Parse(f[4])
                });
            }
            return list;
        }

        // The brain's radio, or the controller's. The brain file has no third value: bld is false.
        public static bool GetRadioInfo(out RadioType rt, out int maj, out int min, out bool bld, bool controller)
        {
            string key = controller ? "ControllerRadio" : "Radio";
            rt = Field(key) == null ? RadioType.RadioUnknown : (RadioType)Enum.Parse(typeof(RadioType), Field(key)[0]);
            maj = Number(key, 1);
            min = Number(key, 2);
            bld = false;
            return Field(key) != null;
        }

        public static bool GetControllerInfo(out int maj, out int min, out bool bld)
        {
            maj = Number("Controller");
            min = Number("Controller", 1);
            bld = false;
            return Field("Controller") != null;
        }

        public static int GetSensorsToUpdateCount() { return Number("SensorsToUpdate"); }
        public static int GetProgressValue() { return progress; }
        public static DownloadState GetDldState() { return dldState; }
        public static int GetCurrentDownloadPort() { return downloadPort; }

        public static void SetDeviceDownloadMode(bool on)
        {
            DownloadMode = on;
            LogInfo("Device download mode " + (on ? "on" : "off"));
        }

        public static void StartDownload(string file, bool graphicalUI, bool skipFirmware)
        {
            LogInfo(string.Format("Download {0} graphical UI: {1} skip firmware: {2}", file, graphicalUI, skipFirmware));
            dldState = DownloadState.DLD_BRAIN;
            new Thread(() => Download(file, skipFirmware)) { IsBackground = true }.Start();
        }

        private static void Download(string file, bool skipFirmware)
        {
            VEXOSFileManager package = new VEXOSFileManager();
            package.ParseZip(file);
            // The parts that differ: port (99 brain, 13 brain radio, 14 controller, 15 controller radio),
            // brain file key and the value that the package gives it.
            List<Tuple<int, string, string>> parts = new List<Tuple<int, string, string>>();
            Action<int, string, string> differs = (port, key, value) =>
            {
                string[] f = Field(key);
                if (value != null && f != null && string.Join(" ", f) != value && (port != 13 && port != 15 || f[0] == "Radio_Smart"))
                {
                    parts.Add(Tuple.Create(port, key, value));
                }
            };
            string name;
            int maj, min, bld;
            Func<DeviceID, string> firmware = id => package.GetDeviceInfo(id, out name, out maj, out min, out bld) ? min + " " + bld : null;
            if (!skipFirmware)
            {
                differs(99, "System", string.Join(".", package.SystemMajorVersion, package.SystemMinorVersion, package.SystemBuildVersion, package.SystemBetaVersion));
            }
            string radio = firmware(DeviceID.IQ_SMARTRADIO) == null ? null : "Radio_Smart " + firmware(DeviceID.IQ_SMARTRADIO);
            differs(13, "Radio", radio);
            for (int port = 1; port <= 12; port++)
            {
                string[] f = Field("Port" + port);
                DeviceID id = DeviceID.NO_DEVICE;
                string version = f != null && Enum.TryParse(f[0], out id) ? firmware(id) : null;
                if (version != null && package.GetDeviceBLInfo(id, false, out name, out maj, out min, out bld))
                {
                    differs(port, "Port" + port, string.Join(" ", f[0], version, DeviceMode.RAM, maj));
                }
            }
            differs(14, "Controller", firmware(DeviceID.IQ_CONTROLLER));
            differs(15, "ControllerRadio", radio);

            foreach (Tuple<int, string, string> part in parts)
            {
                downloadPort = part.Item1;
                dldState = part.Item1 <= 12 ? DownloadState.DLD_V1_DEVICES : DownloadState.DLD_BRAIN;
                LogInfo(string.Format("Writing {0}: {1}", part.Item2, part.Item3));
                for (progress = 0; progress <= 100; progress += 5)
                {
                    Thread.Sleep(150);
                    if (Field("System") == null)
                    {
                        LogError("Brain unplugged, download stopped");
                        dldState = DownloadState.DLD_IDLE;
                        return;
                    }
                }
            }
            lock (sync)
            {
                if (brain != null)
                {
                    parts.ForEach(part => brain[part.Item2] = part.Item3);
                    brain["SensorsToUpdate"] = "0";
                }
            }
            downloadPort = 0;
            dldState = DownloadState.DLD_DONE;
        }

        public static void LogError(string text) { Console.Error.WriteLine("ERROR " + text); }
        public static void LogInfo(string text) { Console.Error.WriteLine("INFO " + text); }
    }
}
