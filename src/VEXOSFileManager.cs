/*
 * Loads a package's manifest into a map from section name to key/value pairs, then reads versions
 * out of that map as dotted numbers. ParseZip must run first, because the getters look only in the
 * map; a second ParseZip on the same object adds to it and replaces same-named sections.
 * GetDeviceInfo and GetDeviceBLInfo share GetVersion and differ only in the key they read.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace winVEXOSUtil
{
    /// <summary>
    /// Reads a .vexos package: a zip whose manifest.ini gives the system version and hardware in its
    /// [VEXOS] section, and each device's firmware and bootloader versions in a section named after
    /// its DeviceID.
    /// </summary>
    public class VEXOSFileManager
    {
        private readonly Dictionary<string, Dictionary<string, string>> sections = new Dictionary<string, Dictionary<string, string>>();

        public int SystemMajorVersion { get; private set; }
        public int SystemMinorVersion { get; private set; }
        public int SystemBuildVersion { get; private set; }
        public int SystemBetaVersion { get; private set; }
        public int HardwareVersion { get; private set; }

        /// <summary>
        /// A file that is not a zip throws. False when the manifest or its [VEXOS] section is missing.
        /// </summary>
        public bool ParseZip(string path)
        {
            using (ZipArchive zip = ZipFile.OpenRead(path))
            {
                ZipArchiveEntry manifest = zip.GetEntry("manifest.ini");
                if (manifest == null)
                {
                    return false;
                }
                using (StreamReader reader = new StreamReader(manifest.Open()))
                {
                    Dictionary<string, string> section = null;
                    for (string line; (line = reader.ReadLine()) != null;)
                    {
                        // Everything from the first ';' on is dropped, so a value cannot contain
                        // ';', and blank lines then match neither branch.
                        line = line.Split(';')[0].Trim();
                        // Splits at the first '=' only, so "Name=a=b" gives key Name and value
                        // "a=b".
                        string[] pair = line.Split(new[] { '=' }, 2);
                        if (line.StartsWith("["))
                        {
                            // Trim removes every leading and trailing bracket, so "[IQ_MOTOR]"
                            // names section IQ_MOTOR; a header seen twice replaces the earlier
                            // section with an empty one.
                            sections[line.Trim('[', ']')] = section = new Dictionary<string, string>();
                        }
                        else if (section != null && pair.Length == 2)
                        {
                            // Lines before any header are skipped; for a repeated key, the last
                            // value wins.
                            section[pair[0].Trim()] = pair[1].Trim();
                        }
                    }
                }
            }
            if (!sections.ContainsKey("VEXOS"))
            {
                return false;
            }
            // For example, Version=1.0.12 gives 1, 0, 12 and beta 0, and a missing Version gives
            // all zeros; a part such as "x" makes int.Parse throw.
            int[] version = Numbers("VEXOS", "Version", 4);
            SystemMajorVersion = version[0];
            SystemMinorVersion = version[1];
            SystemBuildVersion = version[2];
            SystemBetaVersion = version[3];
            HardwareVersion = Numbers("VEXOS", "Hardware", 1)[0];
            return true;
        }

        public bool GetDeviceInfo(VEXIQCDCLibWrapper.DeviceID id, out string name, out int maj, out int min, out int bld)
        {
            return GetVersion(id, "Firmware", out name, out maj, out min, out bld);
        }

        public bool GetDeviceBLInfo(VEXIQCDCLibWrapper.DeviceID id, bool v2Bootloader, out string name, out int maj, out int min, out int bld)
        {
            return GetVersion(id, v2Bootloader ? "BootloaderV2" : "Bootloader", out name, out maj, out min, out bld);
        }

        private bool GetVersion(VEXIQCDCLibWrapper.DeviceID id, string key, out string name, out int maj, out int min, out int bld)
        {
            // id.ToString() is the enum member name, so IQ_MOTOR reads section [IQ_MOTOR]. The
            // outs are filled even when false is returned: versions 0 and a null name.
            int[] version = Numbers(id.ToString(), key, 3);
            name = Value(id.ToString(), "Name");
            maj = version[0];
            min = version[1];
            bld = version[2];
            return Value(id.ToString(), key) != null;
        }

        private string Value(string section, string key)
        {
            Dictionary<string, string> values;
            string value;
            return sections.TryGetValue(section, out values) && values.TryGetValue(key, out value) ? value : null;
        }

        // "a.b.c" as count numbers; missing parts are 0.
        private int[] Numbers(string section, string key, int count)
        {
            // A key present with an empty value gives "", not null, so ?? does not apply and
            // int.Parse throws. For example, with count 3 and "2.1", [2,1] plus three zeros is cut
            // to the first three: [2,1,0].
            return (Value(section, key) ?? "0").Split('.').Select(int.Parse).Concat(new int[count]).Take(count).ToArray();
        }
    }
}
