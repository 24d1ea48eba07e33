/*
 * Sets up a throwaway installed system for DevInfo tests and tears it down again. The constructor
 * points the registry's AppData and AppPath values and the DSHOW_DEVICES variable into a fresh
 * temp folder, then seeds the four network providers. Tests add device lines with Add, AddDigital
 * and AddAnalog, write files with Write, then call Detect, which writes the list to disk before
 * DevInfo reads it. Dispose restores AppData and deletes the folder. Test parallelism is off
 * because every instance changes the same registry values and environment variable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DeviceInfo.Tests
{
    /// <summary>
    /// A system with the product installed: the stand-in's device list, OEMDev.res and
    /// UnActDev.res in AppPath, and AppData in a folder of its own. Mono's registry for
    /// HKEY_LOCAL_MACHINE is kept beside the tests; the user's AppData value is put back after.
    /// </summary>
    public class InstalledSystem : IDisposable
    {
        public const string DVBT = "Microsoft DVBT Network Provider";
        public const string ATSC = "Microsoft ATSC Network Provider";
        public const string DVBC = "Microsoft DVBC Network Provider";
        private const string ShellFolders = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders";
        private const string ProductKey = @"HKEY_LOCAL_MACHINE\Software\Wow6432Node\TalviVel Multimedia\TiVme";

        /// <summary>
        /// Each instance gets its own folder, named from a GUID formatted as 32 hex digits with no
        /// hyphens, so leftovers from one test never reach another.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "devinfo-" + Guid.NewGuid().ToString("N"));
        public readonly List<string> Devices = new List<string>();
        /// <summary>
        /// Holds AppData as it was before the constructor replaced it, or null if the value did not
        /// exist; Dispose uses this to choose between restoring and deleting.
        /// </summary>
        private readonly object _appData;

        static InstalledSystem()
        {
            // Set in the static constructor so Mono looks for its registry beside the test
            // binaries before any Registry call in this class runs.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "registry"));
        }

        public InstalledSystem()
        {
            Directory.CreateDirectory(Folder);
            // Read before the overwrite on the next line; reversing the two would save the test's
            // own path and leak it into the user's registry.
            _appData = Registry.GetValue(ShellFolders, "AppData", null);
            Registry.SetValue(ShellFolders, "AppData", Path.Combine(Folder, "AppData"));
            Registry.SetValue(ProductKey, "AppPath", Folder);
            Environment.SetEnvironmentVariable("DSHOW_DEVICES", Path.Combine(Folder, "devices.txt"));
            foreach (string provider in new string[] { DVBT, ATSC, "Microsoft DVBS Network Provider", DVBC })
            {
                // Provider lines have only three fields, with no trailing attribute field, unlike
                // lines built by Add.
                Devices.Add("BDANetworkProvidersCategory|" + provider + @"|@device:sw:{71985f4b-1ca1-11d3-9cc8-00c04f7971e0}\" + provider);
            }
        }

        public string DeviceRes
        {
            get { return Path.Combine(Folder, "AppData", "TalviVel Multimedia", "Device.res"); }
        }

        public static string PciPath(string subsys, string instance)
        {
            // Only subsys and instance vary; vendor, device and revision are fixed. For example,
            // subsys "12345678" gives "...&subsys_12345678&rev_03#...".
            return @"@device:pnp:\\?\pci#ven_1131&dev_7160&subsys_" + subsys + "&rev_03#" + instance + @"#{71985f48-1ca1-11d3-9cc8-00c04f7971e0}\global";
        }

        public static string UsbPath(string vid, string pid, string instance)
        {
            return @"@device:pnp:\\?\usb#vid_" + vid + "&pid_" + pid + "#" + instance + @"#{71985f48-1ca1-11d3-9cc8-00c04f7971e0}\global";
        }

        public void Add(string category, string name, string path, string attributes = "")
        {
            // Always writes four pipe-separated fields, so an empty attributes value still leaves
            // a trailing "|", e.g. "VideoInputDevice|X Video Capture|path|".
            Devices.Add(category + "|" + name + "|" + path + "|" + attributes);
        }

        /// <summary>A BDA source fed by the given network provider, with a receiver that connects.</summary>
        public void AddDigital(string name, string path, string provider)
        {
            Add("BDASourceFiltersCategory", name + " Tuner", path, "from=" + provider);
            Add("BDAReceiverComponentsCategory", name + " Capture", path, "from=" + name + " Tuner");
        }

        /// <summary>The analog side of a card: crossbar, TV tuner, TV audio and the two captures.</summary>
        public void AddAnalog(string name, string path, string pins, string modes, string audio)
        {
            Add("AMKSCrossbar", name + " Crossbar", path, "pins=" + pins);
            Add("AMKSTVTuner", name + " Analog Tuner", path, "modes=" + modes);
            Add("AMKSTVAudio", name + " TV Audio", path, "audio=" + audio);
            Add("VideoInputDevice", name + " Video Capture", path);
            Add("AMKSCapture", name + " Audio Capture", path);
        }

        public void Write(string file, string text)
        {
            File.WriteAllText(Path.Combine(Folder, file), text);
        }

        /// <summary>Does what a caller of DevInfo does, and gives the cards by their ID.</summary>
        public Dictionary<string, DevInformation> Detect(bool reDetect)
        {
            // Must come before new DevInfo, since the device list is read from the file named by
            // DSHOW_DEVICES, and every Add made up to now must be on disk.
            File.WriteAllLines(Path.Combine(Folder, "devices.txt"), Devices.ToArray());
            DevInfo devInfo = new DevInfo(reDetect);
            DevInformation[] info = new DevInformation[devInfo.TotalDeviceCount];
            for (int i = 0; i < info.Length; i++)
            {
                // Array elements start with default fields, so the lists are created here for
                // getDevInfo to fill.
                info[i].DigitalInfo = new List<DigitalDevInfo>();
                info[i].AnalogInfo = new List<AnalogDevInfo>();
            }
            devInfo.getDevInfo(ref info);

            Dictionary<string, DevInformation> cards = new Dictionary<string, DevInformation>();
            foreach (DevInformation card in info)
            {
                // Dictionary.Add throws on a repeated key, so two cards with one ID fail the test
                // here.
                cards.Add(card.ID, card);
            }
            return cards;
        }

        /// <summary>What a card was found to be, in one line, for comparing two detections.</summary>
        public static string Describe(DevInformation card)
        {
            // Values after Model are joined with no separator, and digital and analog entries
            // follow list order, so two detections match only if that order matches too.
            string text = card.DevName + "|" + card.Model + "|" + card.LineIn + card.HardwareEncoder + card.RDS + card.ExtraDev;
            foreach (DigitalDevInfo digital in card.DigitalInfo)
            {
                text += "|" + digital.SourceFilter + "," + digital.ReceiverFilter + "," + digital.SourceType;
            }
            foreach (AnalogDevInfo analog in card.AnalogInfo)
            {
                text += "|" + analog.CrossbarFilter + "," + analog.FM + analog.MultiLanguage + analog.Composite + analog.SPDIF + analog.SVideo + analog.Ypbpr + analog.MIC;
            }
            return text;
        }

        public void Dispose()
        {
            if (_appData == null)
            {
                // OpenSubKey wants a path below the hive, so everything up to the first backslash,
                // "HKEY_CURRENT_USER\", is cut off. Passing false to DeleteValue means no error if
                // the value is already missing.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(ShellFolders.Substring(ShellFolders.IndexOf('\\') + 1), true))
                {
                    key.DeleteValue("AppData", false);
                }
            }
            else
            {
                Registry.SetValue(ShellFolders, "AppData", _appData);
            }
            // Deleted recursively, which also removes AppData, Device.res, devices.txt and any
            // file made by Write.
            Directory.Delete(Folder, true);
        }
    }
}
