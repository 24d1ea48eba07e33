/*
 * Finds TV capture and tuner hardware through DirectShow filter categories and reports, for each
 * device, its digital and analog tuners, their filter names and instance paths, and their
 * capabilities. The constructor loads an OEM ID list and an exclusion list from files in the
 * install folder. It then enumerates crossbar and BDA source filters into parallel ID, path and
 * OEM-flag lists. getDevInfo walks those lists and, for each device, counts tuners, fills
 * per-tuner records and reads name, model and feature values from a per-user INI cache or from the
 * OEM file. Missing or unreadable cached values trigger live probes, which build short-lived
 * filter graphs in the shared graphBuilder field and release them at once. For non-OEM devices the
 * probe results are written back to the cache.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using DirectShowLib;
using DirectShowLib.BDA;
using TalviVel;


namespace DeviceInfo
{
    /// <summary>
    /// Construct one instance per scan: only the constructor fills the device lists, and getDevInfo
    /// then expects a caller array of at least TotalDeviceCount entries. The probes keep their
    /// graph, tuner map and re-detect flags in fields shared across methods, so the order of calls
    /// inside getDevInfo matters.
    /// </summary>
    public class DevInfo
    {

        /// <summary>
        /// Declared with a char array, so the native call gets no terminator unless the caller
        /// appends one.
        /// </summary>
        [DllImport("KERNEL32.DLL", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern void OutputDebugString(char[] Text);

        public static void OutputString(string errorMsg)
        {
            // Every message gets the class tag in front and ends with a newline and an explicit
            // NUL, the NUL marking the end of the text for the native call. On Windows, "x"
            // arrives as "DevInfo : x\r\n\0".
            errorMsg = "DevInfo : " + errorMsg + System.Environment.NewLine + "\0";
            OutputDebugString(errorMsg.ToCharArray());
        }

        /// <summary>
        /// Number of accepted devices. It grows in step with DeviceID, DevicePath and bOEMID, so it
        /// equals their common length and bounds the loop in getDevInfo.
        /// </summary>
        public int TotalDeviceCount = 0;
        /// <summary>
        /// Per-device tuner counts. getDevInfo resets them at the start of each device and reads
        /// them after both kinds are counted, to derive DevName and Model.
        /// </summary>
        private int DigitalTunerCount = 0;
        private int AnalogTunerCount = 0;

        /// <summary>
        /// DeviceID, DevicePath and bOEMID are parallel lists: entry n of each describes the same
        /// device, and entry n of the caller's array in getDevInfo is filled from them. DeviceID
        /// holds comma-joined hardware codes such as "aaaa,bbbb". DevicePath holds the instance
        /// part returned by getPath.
        /// </summary>
        private List<string> DeviceID = new List<string>();
        private List<string> DevicePath = new List<string>();
        /// <summary>
        /// Hardware IDs excluded from detection, matched exactly and with case by checkUnActID.
        /// </summary>
        private List<string> UnActID = new List<string>();
        /// <summary>
        /// Section names of the OEM resource file. A device ID found here, compared without case,
        /// is treated as an OEM device.
        /// </summary>
        private List<string> OEMID = new List<string>();
        private List<bool> bOEMID = new List<bool>();
        /// <summary>
        /// Maps a digital tuner number to the index of the BDA source filter that provides it. Each
        /// digital getTunerCount call rebuilds it, and getDigitalInfo reads it.
        /// </summary>
        private List<int> TunerIndex = new List<int>();

        /// <summary>
        /// Re_Detect makes the code probe the hardware instead of reading cached values. The info
        /// readers switch it on when a cached value is missing or bad. getDevInfo restores it from
        /// DetectFlag, which holds the constructor's choice, after a device that triggered a
        /// rewrite and after every OEM device.
        /// </summary>
        private bool Re_Detect = false;
        private bool DetectFlag = false;
        /// <summary>
        /// Set when probed or repaired values should be written back to the per-user cache. Cleared
        /// after the write, and cleared without a write for OEM devices.
        /// </summary>
        private bool ResetKWInfo = false;
        private bool SpecificAudioRender = false;
        /// <summary>
        /// Side result of getFilterID: true when the last ID was accepted only because it is in the
        /// OEM list. checkDeviceID stores it right after the call.
        /// </summary>
        private bool bOEMDev = false;

        /// <summary>
        /// Hold the graph of the probe in progress. Each probe assigns new objects here, and
        /// releaseGraph sets both fields back to null.
        /// </summary>
        private IMediaControl mediaControl;
        private IGraphBuilder graphBuilder;
        
        /// <summary>
        /// Order matters here. getFilterID, reached from getDeviceID, consults OEMID and UnActID,
        /// so both lists must be loaded first. Devices are enumerated only here, so a later
        /// hardware change needs a new instance.
        /// </summary>
        public DevInfo(bool reDetect)
        {
            getOEMID();
            getUnActID();
            getDeviceID();
            // DetectFlag keeps the caller's value, so Re_Detect can be put back after a device's
            // probes switch it on.
            Re_Detect = reDetect;
            DetectFlag = reDetect;
        }

        ~DevInfo()
        {

        }

        /// <summary>
        /// Fills Info[0] through Info[TotalDeviceCount-1] in place. Info must hold at least that
        /// many entries, each with DigitalInfo and AnalogInfo lists ready, or the indexing and Add
        /// calls throw. Non-OEM devices read the per-user cache and OEM devices read the OEM file;
        /// both fall back to probing.
        /// </summary>
        public void getDevInfo(ref DevInformation[] Info)
        {
            for (int DevIndex = 0; DevIndex < TotalDeviceCount; DevIndex++)
            {
                Info[DevIndex].ID = DeviceID[DevIndex];
                // The counts belong to the current device, and the Name and Model fallbacks
                // further down use them once both tuner kinds are counted.
                DigitalTunerCount = 0;
                AnalogTunerCount = 0;
                string result = string.Empty;
                // bOEMID decides which store supplies the cached values. OEM devices take the else
                // branch much further down.
                if (bOEMID[DevIndex] == false)
                {
                    // Both branches count and probe the digital tuners in the same way.
                    // getTunerCount has to run before each series of getDigitalInfo calls, because
                    // it rebuilds TunerIndex, which maps tuner number i to a source filter.
                    if (getKWID(Info[DevIndex].ID) && getKWInfo(Info[DevIndex].ID, "0", "SourceType", ref result))
                    {
                        DigitalTunerCount = getTunerCount(Info[DevIndex].ID, DevicePath[DevIndex], false);
                        if (DigitalTunerCount != 0)
                        {
                            for (int i = 0; i < DigitalTunerCount; i++)
                            {
                                DigitalDevInfo DInfo = new DigitalDevInfo();
                                // getDigitalInfo can set Re_Detect and ResetKWInfo when
                                // SourceType{i} is missing or bad. That changes which branch names
                                // this device below.
                                getDigitalInfo(Info[DevIndex].ID, DevicePath[DevIndex], i, ref DInfo);
                                Info[DevIndex].DigitalInfo.Add(DInfo);
                            }
                        }
                    }
                    else
                    {
                        DigitalTunerCount = getTunerCount(Info[DevIndex].ID, DevicePath[DevIndex], false);
                        if (DigitalTunerCount != 0)
                        {
                            for (int i = 0; i < DigitalTunerCount; i++)
                            {
                                DigitalDevInfo DInfo = new DigitalDevInfo();
                                getDigitalInfo(Info[DevIndex].ID, DevicePath[DevIndex], i, ref DInfo);
                                Info[DevIndex].DigitalInfo.Add(DInfo);
                            }
                        }
                    }

                    // A cached device skips its analog tuners only when Model is "0" and
                    // SourceType0 is stored. For example, Model "0" with SourceType0 "3" yields no
                    // analog entries, while Model "2", or Model "0" without SourceType0, counts
                    // them. A device with no section in the cache always counts them.
                    if (getKWID(Info[DevIndex].ID))
                    {
                        result = string.Empty;
                        string modelStr = string.Empty;
                        // The return values are ignored here. A missing key leaves modelStr and
                        // result empty, because both start empty and getKWInfo assigns them only
                        // from an existing section.
                        getKWInfo(Info[DevIndex].ID, "", "Model", ref modelStr);
                        getKWInfo(Info[DevIndex].ID, "0", "SourceType", ref result);

                        if ((modelStr == "0" && result == string.Empty) || modelStr != "0")
                        {
                            // Analog tuners are the crossbar filters that match this ID and
                            // instance path.
                            AnalogTunerCount = getTunerCount(Info[DevIndex].ID, DevicePath[DevIndex], true);
                            if (AnalogTunerCount != 0)
                            {
                                for (int i = 0; i < AnalogTunerCount; i++)
                                {
                                    AnalogDevInfo AInfo = new AnalogDevInfo();
                                    // getAnalogInfo reads the Support{i} cache entry, or probes
                                    // the tuner, TV audio and crossbar filters.
                                    getAnalogInfo(Info[DevIndex].ID, DevicePath[DevIndex], i, ref AInfo);
                                    Info[DevIndex].AnalogInfo.Add(AInfo);
                                }
                            }
                        }
                    }
                    else
                    {
                        AnalogTunerCount = getTunerCount(Info[DevIndex].ID, DevicePath[DevIndex], true);
                        if (AnalogTunerCount != 0)
                        {
                            for (int i = 0; i < AnalogTunerCount; i++)
                            {
                                AnalogDevInfo AInfo = new AnalogDevInfo();
                                getAnalogInfo(Info[DevIndex].ID, DevicePath[DevIndex], i, ref AInfo);
                                Info[DevIndex].AnalogInfo.Add(AInfo);
                            }
                        }
                    }

                    // Re_Detect is read after the tuner probes above. If this device's SourceType
                    // or Support entries were missing, the device therefore already goes down the
                    // derived-values branch.
                    if (Re_Detect == false)
                    {
                        result = string.Empty;
                        // An empty stored Name counts as missing, and the name is then derived
                        // from the tuner counts.
                        bool found = getKWInfo(Info[DevIndex].ID, "", "Name", ref result);

                        if ((found == false) || (result == string.Empty))
                        {
                            // Derived names: one digital tuner with one or more analog, or several
                            // digital with one analog, gives "Hybrid Device". Several of only one
                            // kind gives "Dual Device", and several of both gives "Dual-Hybrid
                            // Device". For example, 2 digital and 0 analog gives "Dual Device",
                            // and 0 of each gives "No Device".
                            if (DigitalTunerCount == 1 && AnalogTunerCount == 1)
                            {
                                Info[DevIndex].DevName = "Hybrid Device";
                            }
                            else if (DigitalTunerCount == 1 && AnalogTunerCount > 1)
                            {
                                Info[DevIndex].DevName = "Hybrid Device";
                            }
                            else if (DigitalTunerCount > 1 && AnalogTunerCount == 1)
                            {
                                Info[DevIndex].DevName = "Hybrid Device";
                            }
                            else if (DigitalTunerCount > 1 && AnalogTunerCount == 0)
                            {
                                Info[DevIndex].DevName = "Dual Device";
                            }
                            else if (DigitalTunerCount == 0 && AnalogTunerCount > 1)
                            {
                                Info[DevIndex].DevName = "Dual Device";
                            }
                            else if (DigitalTunerCount > 1 && AnalogTunerCount > 1)
                            {
                                Info[DevIndex].DevName = "Dual-Hybrid Device";
                            }
                            else if (DigitalTunerCount == 1 && AnalogTunerCount == 0)
                            {
                                Info[DevIndex].DevName = "Digital Device";
                            }
                            else if (AnalogTunerCount == 1 && DigitalTunerCount == 0)
                            {
                                Info[DevIndex].DevName = "Analog Device";
                            }
                            else if (DigitalTunerCount == 0 && AnalogTunerCount == 0)
                            {
                                Info[DevIndex].DevName = "No Device";
                            }
                        }
                        else
                        {
                            Info[DevIndex].DevName = result;
                        }

                        // When Model is missing, it becomes dmHybrid for two or more tuners in
                        // total and dmSingle for exactly one, and is left untouched when no tuner
                        // was found. A missing entry does not set ResetKWInfo, so it alone causes
                        // no rewrite.
                        if ((found = getKWInfo(Info[DevIndex].ID, "", "Model", ref result)) == false)
                        {
                            if ((DigitalTunerCount + AnalogTunerCount) > 1)
                            {
                                Info[DevIndex].Model = (int)DeviceModel.dmHybrid;
                            }
                            else if ((DigitalTunerCount + AnalogTunerCount) == 1)
                            {
                                Info[DevIndex].Model = (int)DeviceModel.dmSingle;
                            }
                        }
                        else
                        {
                            try
                            {
                                // A stored value that is not an integer falls into the catch,
                                // takes the same count-based default and marks the cache for
                                // rewriting, so the next run finds a number there.
                                Info[DevIndex].Model = int.Parse(result);
                            }
                            catch
                            {
                                if ((DigitalTunerCount + AnalogTunerCount) > 1)
                                {
                                    Info[DevIndex].Model = (int)DeviceModel.dmHybrid;
                                }
                                else if ((DigitalTunerCount + AnalogTunerCount) == 1)
                                {
                                    Info[DevIndex].Model = (int)DeviceModel.dmSingle;
                                }
                                ResetKWInfo = true;
                            }
                        }

                        // LineIn, HardwareEncoder and RDS follow one pattern: a missing entry
                        // means false, and text that bool.Parse rejects means false plus a cache
                        // rewrite. bool.Parse accepts "True" and "False" in any letter case.
                        if ((found = getKWInfo(Info[DevIndex].ID, "", "LineIn", ref result)) == false)
                        {
                            Info[DevIndex].LineIn = false;
                        }
                        else
                        {
                            try
                            {
                                Info[DevIndex].LineIn = bool.Parse(result);
                            }
                            catch
                            {
                                Info[DevIndex].LineIn = false;
                                ResetKWInfo = true;
                            }
                        }

                        if ((found = getKWInfo(Info[DevIndex].ID, "", "HardwareEncoder", ref result)) == false)
                        {
                            Info[DevIndex].HardwareEncoder = false;
                        }
                        else
                        {
                            try
                            {
                                Info[DevIndex].HardwareEncoder = bool.Parse(result);
                            }
                            catch
                            {
                                Info[DevIndex].HardwareEncoder = false;
                                ResetKWInfo = true;
                            }
                        }

                        if ((found = getKWInfo(Info[DevIndex].ID, "", "RDS", ref result)) == false)
                        {
                            Info[DevIndex].RDS = false;
                        }
                        else
                        {
                            try
                            {
                                Info[DevIndex].RDS = bool.Parse(result);
                            }
                            catch
                            {
                                Info[DevIndex].RDS = false;
                                ResetKWInfo = true;
                            }
                        }
                    }
                    else
                    {
                        // Re-detection branch. The name comes from the counts even when a Name is
                        // stored, and it replaces the stored one if the cache is rewritten below.
                        if (DigitalTunerCount == 1 && AnalogTunerCount == 1)
                        {
                            Info[DevIndex].DevName = "Hybrid Device";
                        }
                        if (DigitalTunerCount == 1 && AnalogTunerCount > 1)
                        {
                            Info[DevIndex].DevName = "Hybrid Device";
                        }
                        if (DigitalTunerCount > 1 && AnalogTunerCount == 1)
                        {
                            Info[DevIndex].DevName = "Hybrid Device";
                        }
                        else if (DigitalTunerCount > 1 && AnalogTunerCount == 0)
                        {
                            Info[DevIndex].DevName = "Dual Device";
                        }
                        else if (DigitalTunerCount == 0 && AnalogTunerCount > 1)
                        {
                            Info[DevIndex].DevName = "Dual Device";
                        }
                        else if (DigitalTunerCount > 1 && AnalogTunerCount > 1)
                        {
                            Info[DevIndex].DevName = "Dual-Hybrid Device";
                        }
                        else if (DigitalTunerCount == 1 && AnalogTunerCount == 0)
                        {
                            Info[DevIndex].DevName = "Digital Device";
                        }
                        else if (AnalogTunerCount == 1 && DigitalTunerCount == 0)
                        {
                            Info[DevIndex].DevName = "Analog Device";
                        }
                        else if (DigitalTunerCount == 0 && AnalogTunerCount == 0)
                        {
                            Info[DevIndex].DevName = "No Device";
                        }

                        // Model here is dmMultiple when either kind has more than one tuner,
                        // dmHybrid for exactly one of each, and dmSingle for a single tuner. For
                        // example, 1 digital and 1 analog sum to 2 with neither above 1, giving
                        // dmHybrid; 2 digital and 1 analog give dmMultiple.
                        if (DigitalTunerCount > 1 || AnalogTunerCount > 1)
                        {
                            Info[DevIndex].Model = (int)DeviceModel.dmMultiple;
                        }
                        else if ((DigitalTunerCount + AnalogTunerCount) > 1)
                        {
                            Info[DevIndex].Model = (int)DeviceModel.dmHybrid;
                        }
                        else if ((DigitalTunerCount + AnalogTunerCount) == 1)
                        {
                            Info[DevIndex].Model = (int)DeviceModel.dmSingle;
                        }

                        // No probe in this class detects these three features, so re-detection
                        // stores false for them.
                        Info[DevIndex].LineIn = false;
                        Info[DevIndex].HardwareEncoder = false;
                        Info[DevIndex].RDS = false;
                    }
                    
                    // ExtraDev is false for devices accepted through the built-in code lists. The
                    // OEM branch sets it to true.
                    Info[DevIndex].ExtraDev = false;

                    // The write covers only this device. It runs after all of the device's fields
                    // are final, so setKWInfo stores the derived Name and Model and the per-tuner
                    // values. Restoring Re_Detect keeps one device's re-detection from carrying
                    // over to the next device.
                    if (ResetKWInfo)
                    {
                        setKWInfo(Info[DevIndex]);
                        ResetKWInfo = false;
                        Re_Detect = DetectFlag;
                    }
                }
                else
                {
                    // OEM devices count digital tuners only when the OEM file lists SourceType0
                    // for them. Otherwise the device gets no digital entries.
                    if (getOEMInfo(Info[DevIndex].ID, "0", "SourceType", ref result))
                    {
                        DigitalTunerCount = getTunerCount(Info[DevIndex].ID, DevicePath[DevIndex], false);
                        if (DigitalTunerCount != 0)
                        {
                            for (int i = 0; i < DigitalTunerCount; i++)
                            {
                                DigitalDevInfo DInfo = new DigitalDevInfo();
                                getDigitalInfo(Info[DevIndex].ID, DevicePath[DevIndex], i, ref DInfo);
                                Info[DevIndex].DigitalInfo.Add(DInfo);
                            }
                        }
                    }

                    // Same analog rule as for cached devices, applied to the OEM file's Model and
                    // SourceType0.
                    result = string.Empty;
                    string modelStr = string.Empty;
                    getOEMInfo(Info[DevIndex].ID, "", "Model", ref modelStr);
                    getOEMInfo(Info[DevIndex].ID, "0", "SourceType", ref result);

                    if ((modelStr == "0" && result == string.Empty) || modelStr != "0")
                    {
                        AnalogTunerCount = getTunerCount(Info[DevIndex].ID, DevicePath[DevIndex], true);
                        if (AnalogTunerCount != 0)
                        {
                            for (int i = 0; i < AnalogTunerCount; i++)
                            {
                                AnalogDevInfo AInfo = new AnalogDevInfo();
                                getAnalogInfo(Info[DevIndex].ID, DevicePath[DevIndex], i, ref AInfo);
                                Info[DevIndex].AnalogInfo.Add(AInfo);
                            }
                        }
                    }

                    result = string.Empty;
                    // OEM devices take name, model and features from the OEM file whatever
                    // Re_Detect says. Parse failures fall back without requesting a write, because
                    // this class never writes that file.
                    bool found = getOEMInfo(Info[DevIndex].ID, "", "Name", ref result);

                    if ((found == false) || (result == string.Empty))
                    {
                        if (DigitalTunerCount == 1 && AnalogTunerCount == 1)
                        {
                            Info[DevIndex].DevName = "Hybrid Device";
                        }                        
                        if (DigitalTunerCount == 1 && AnalogTunerCount > 1)
                        {
                            Info[DevIndex].DevName = "Hybrid Device";
                        }                        
                        if (DigitalTunerCount > 1 && AnalogTunerCount == 1)
                        {
                            Info[DevIndex].DevName = "Hybrid Device";
                        }
                        else if (DigitalTunerCount > 1 && AnalogTunerCount == 0)
                        {
                            Info[DevIndex].DevName = "Dual Device";
                        }
                        else if (DigitalTunerCount == 0 && AnalogTunerCount > 1)
                        {
                            Info[DevIndex].DevName = "Dual Device";
                        }
                        else if (DigitalTunerCount > 1 && AnalogTunerCount > 1)
                        {
                            Info[DevIndex].DevName = "Dual-Hybrid Device";
                        }
                        else if (DigitalTunerCount == 1 && AnalogTunerCount == 0)
                        {
                            Info[DevIndex].DevName = "Digital Device";
                        }
                        else if (AnalogTunerCount == 1 && DigitalTunerCount == 0)
                        {
                            Info[DevIndex].DevName = "Analog Device";
                        }
                        else if (DigitalTunerCount == 0 && AnalogTunerCount == 0)
                        {
                            Info[DevIndex].DevName = "No Device";
                        }                        
                    }
                    else
                    {
                        Info[DevIndex].DevName = result;
                    }

                    if ((found = getOEMInfo(Info[DevIndex].ID, "", "Model", ref result)) == false)
                    {
                        if ((DigitalTunerCount + AnalogTunerCount) > 1)
                        {
                            Info[DevIndex].Model = (int)DeviceModel.dmHybrid;
                        }
                        else if ((DigitalTunerCount + AnalogTunerCount) == 1)
                        {
                            Info[DevIndex].Model = (int)DeviceModel.dmSingle;
                        }
                    }
                    else
                    {
                        try
                        {
                            Info[DevIndex].Model = int.Parse(result);
                        }
                        catch
                        {
                            if ((DigitalTunerCount + AnalogTunerCount) > 1)
                            {
                                Info[DevIndex].Model = (int)DeviceModel.dmHybrid;
                            }
                            else if ((DigitalTunerCount + AnalogTunerCount) == 1)
                            {
                                Info[DevIndex].Model = (int)DeviceModel.dmSingle;
                            }
                        }
                    }

                    if ((found = getOEMInfo(Info[DevIndex].ID, "", "LineIn", ref result)) == false)
                    {
                        Info[DevIndex].LineIn = false;
                    }
                    else
                    {
                        try
                        {
                            Info[DevIndex].LineIn = bool.Parse(result);
                        }
                        catch
                        {
                            Info[DevIndex].LineIn = false;
                        }
                    }

                    if ((found = getOEMInfo(Info[DevIndex].ID, "", "HardwareEncoder", ref result)) == false)
                    {
                        Info[DevIndex].HardwareEncoder = false;
                    }
                    else
                    {
                        try
                        {
                            Info[DevIndex].HardwareEncoder = bool.Parse(result);
                        }
                        catch
                        {
                            Info[DevIndex].HardwareEncoder = false;
                        }
                    }

                    if ((found = getOEMInfo(Info[DevIndex].ID, "", "RDS", ref result)) == false)
                    {
                        Info[DevIndex].RDS = false;
                    }
                    else
                    {
                        try
                        {
                            Info[DevIndex].RDS = bool.Parse(result);
                        }
                        catch
                        {
                            Info[DevIndex].RDS = false;
                        }
                    }
                    // ResetKWInfo is cleared without a write, so probe results that getDigitalInfo
                    // or getAnalogInfo produced for an OEM device never reach the per-user cache.
                    // Re_Detect is restored as it is for other devices.
                    Info[DevIndex].ExtraDev = true;
                    ResetKWInfo = false;
                    Re_Detect = DetectFlag;
                }
            }
        }

        /// <summary>
        /// Loads the excluded IDs from UnActDev.res in the folder named by the AppPath registry
        /// value. It returns false and adds nothing in three cases: the key is absent
        /// (Registry.GetValue then returns null and ToString throws), DevVersion is not an integer,
        /// or the file does not exist.
        /// </summary>
        private bool getUnActID()
        {
            string fPath = string.Empty;
            string _softKey = string.Empty;

            // IntPtr.Size is 8 only in a 64-bit process, which then reads the 32-bit registry view
            // through Wow6432Node.
            if (IntPtr.Size == 8)
            {
                _softKey = @"Software\Wow6432Node\TalviVel Multimedia\TiVme";
            }
            else
            {
                _softKey = @"Software\TalviVel Multimedia\TiVme";
            }
            String _CompletePath = @"HKEY_LOCAL_MACHINE\" + _softKey;

            try
            {
                fPath = Microsoft.Win32.Registry.GetValue(_CompletePath, "AppPath", string.Empty).ToString();
                fPath += "\\UnActDev.res";

                // int.Parse throws on a non-numeric DevVersion, and the catch then returns false
                // before the file is read.
                int Dev_Version = int.Parse(Microsoft.Win32.Registry.GetValue(_CompletePath, "DevVersion", "0").ToString());
                
                if (!System.IO.File.Exists(fPath))
                {
                    return false;
                }

                GetIniFile UnActDevRes = new GetIniFile(fPath);
                int total = UnActDevRes.GetIntValue("UnActDev", "Count", 0);
                // Entries are read from keys "1" up to Count-1, so Count=3 adds the values of "1"
                // and "2". A missing key adds an empty string.
                for (int i = 1; i < total; i++)
                {
                    UnActID.Add(UnActDevRes.GetStrValue("UnActDev", i.ToString(), ""));
                }
                UnActDevRes.Dispose();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Exact comparison that respects case. getFilterID runs this check last, so an excluded ID
        /// is dropped even when it is built in or in the OEM list.
        /// </summary>
        private bool checkUnActID(string DevID)
        {
            for (int i = 0; i < UnActID.Count; i++)
            {
                if (UnActID[i] == DevID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Every section name in the OEM file becomes an OEM ID. An empty path, a missing file or
        /// any read error leaves the list empty or partial and reports nothing.
        /// </summary>
        private void getOEMID()
        {
            string fPath = getOEMPath();
            if (fPath != string.Empty)
            {
                try
                {
                    if (System.IO.File.Exists(fPath))
                    {
                        GetIniFile OEMDevRes = new GetIniFile(fPath);
                        string[] names = OEMDevRes.GetAllSection();

                        if ((names != null) && (names.Length > 0))
                        {
                            foreach (string name in names)
                            {
                                OEMID.Add(name);
                            }
                        }
                        OEMDevRes.Dispose();
                    }
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Compared without case, so the OEM file may store codes in any letter case.
        /// </summary>
        private bool checkOEMID(string DevID)
        {
            for (int i = 0; i < OEMID.Count; i++)
            {
                if (OEMID[i].ToUpper() == DevID.ToUpper())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Crossbars are enumerated before BDA sources, and this fixes the device order. A device
        /// with a crossbar takes its index from the crossbar, and a BDA source with the same ID and
        /// instance path is then skipped as a duplicate.
        /// </summary>
        private void getDeviceID()
        {
            checkDeviceID(FilterCategory.AMKSCrossbar);
            checkDeviceID(FilterCategory.BDASourceFiltersCategory);
        }

        /// <summary>
        /// Adds each accepted filter of Category that has not been seen yet as a new device.
        /// Duplicates are judged by the pair of ID and instance path, so two identical cards with
        /// the same codes stay separate.
        /// </summary>
        private void checkDeviceID(Guid Category)
        {
            DsDevice[] _devs = DsDevice.GetDevicesOfCat(Category);
            string DevID;
            string DPath;
            bool NewDev;

            foreach (DsDevice _device in _devs)
            {
                DevID = "";
                DPath = "";
                NewDev = true;
                // getFilterID also sets bOEMDev, which is stored below for this device. The
                // tuner-type probe in between does not change it.
                DevID = getFilterID(_device.DevicePath);
                if (DevID != string.Empty)
                {
                    DPath = getPath(_device.DevicePath);
                    for (int i = 0; i < DeviceID.Count; i++)
                    {
                        if (DeviceID[i] == DevID && DevicePath[i] == DPath)
                        {
                            NewDev = false;
                            break;
                        }
                    }

                    if (NewDev)
                    {
                        if (Category == FilterCategory.BDASourceFiltersCategory)
                        {
                            // A BDA source is kept only when a name check or a network-provider
                            // probe finds a broadcast type for it. The path passed drops a fixed
                            // 12-character prefix, the same way CreateFilter compares paths.
                            if (checkTunerSourceType(_device.Name, _device.DevicePath.Substring(12)) != 0)
                            {
                                DeviceID.Add(DevID);
                                DevicePath.Add(DPath);
                                bOEMID.Add(bOEMDev);
                                TotalDeviceCount++;
                            }
                        }
                        else if (Category == FilterCategory.AMKSCrossbar)
                        {
                            // Crossbars are kept without any probe.
                            DeviceID.Add(DevID);
                            DevicePath.Add(DPath);
                            bOEMID.Add(bOEMDev);
                            TotalDeviceCount++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a comma-joined hardware ID from a device path, or returns empty when the hardware
        /// is not recognised or is excluded. PCI paths, including those containing "ngene", give
        /// vendor,device,subsystem; USB paths give vendor,product. The path tests look for
        /// lowercase text only.
        /// </summary>
        private string getFilterID(string DevicePath)
        {
            string result = string.Empty;
            string sub = string.Empty;
            int i;
            bOEMDev = false;

            // Example: a path holding "ven_1111&dev_2222&subsys_33334444" gives "1111,2222", and
            // then sub "33334444" taken after "sys_". The ID "1111,2222,33334444" is kept only
            // when sub contains one of the two listed codes or the full ID is in the OEM list.
            if (DevicePath.Contains("pci") || DevicePath.Contains("ngene"))
            {
                i = DevicePath.IndexOf("ven_");
                result = DevicePath.Substring(i + 4, 4);

                i = DevicePath.IndexOf("dev_");
                result += "," + DevicePath.Substring(i + 4, 4);

                i = DevicePath.IndexOf("sys_");
                sub = DevicePath.Substring(i + 4, 8);

                if (sub.Contains("17de"))
                {
                    result += "," + sub;
                }
                else if (sub.Contains("1131"))
                {
                    result += "," + sub;
                }
                else if (checkOEMID(result + "," + sub) == true)
                {
                    result += "," + sub;
                    bOEMDev = true;
                }
                else
                {
                    result = string.Empty;
                }
            }
            else if (DevicePath.Contains("usb"))
            {
                // USB example: "vid_aaaa&pid_bbbb" gives sub "aaaa" and result "bbbb". A listed
                // vendor, or an OEM-listed "aaaa,bbbb", yields "aaaa,bbbb"; anything else yields
                // empty.
                i = DevicePath.IndexOf("vid_");
                sub = DevicePath.Substring(i + 4, 4);

                i = DevicePath.IndexOf("pid_");
                result = DevicePath.Substring(i + 4, 4);

                if (sub == "1b80" || sub == "eb1a" || sub == "187f" || sub == "3344" || sub == "1f71")
                {
                    result = sub;

                    i = DevicePath.IndexOf("pid_");
                    result += "," + DevicePath.Substring(i + 4, 4);
                }
                else if (checkOEMID(sub + "," + result) == true)
                {
                    result = sub + "," + result;
                    bOEMDev = true;
                }
                else
                {
                    result = string.Empty;
                }
            }

            // The exclusion list is applied last and overrides both the built-in codes and the OEM
            // list. bOEMDev may still be true for a rejected ID, but checkDeviceID stores nothing
            // for an empty ID.
            if (result != string.Empty)
            {
                if (checkUnActID(result) == true)
                {
                     result = string.Empty;
                }
            }
            return result;
        }

        private string getPath(string dpath)
        {
            return dpath.Split('#')[2];
        }

        /// <summary>
        /// Appends the name and path of every filter in Category that belongs to the device. The
        /// lists are not cleared, so callers pass fresh ones. The stored path is the third
        /// ':'-separated part of the moniker path, and it later goes to the three-argument
        /// CreateFilter.
        /// </summary>
        private void getFilterNameandPath(string DevID, string DevPath, Guid Category, ref List<string> FilterName, ref List<string> FilterPath)
        {
            DsDevice[] _devs;
            string[] strArr = null;
            string sub;

            _devs = DsDevice.GetDevicesOfCat(Category);

            foreach (DsDevice _device in _devs)
            {
                strArr = _device.DevicePath.Split(':');
                if (Category == FilterCategory.AMKSCapture)
                {
                    if (_device.Name != null)
                    {
                        // Capture filters are matched by path containment, using DevPath without
                        // its last character rather than the ID, and then by a name test or a
                        // path-text test.
                        sub = DevPath.Substring(0, DevPath.Length - 1);
                        if (_device.Name.Contains("EMP") && _device.DevicePath.Contains(sub))
                        {
                            FilterName.Add(_device.Name);
                            FilterPath.Add(strArr[2]);
                        }
                        else if (_device.DevicePath.Contains(sub) && 
                                 !(strArr[2].Contains("54353d15")) && 
                                    strArr[2].Contains("global"))
                        {
                            FilterName.Add(_device.Name);
                            FilterPath.Add(strArr[2]);
                        }
                    }
                }
                else
                {
                    if (_device.Name != null)
                    {
                        // Other categories match on the same hardware ID and instance path. A
                        // second test also takes filters whose name holds both listed words, on
                        // the ID alone and whatever their instance path.
                        if (getFilterID(_device.DevicePath) == DevID &&
                           getPath(_device.DevicePath) == DevPath)
                        {
                            FilterName.Add(_device.Name);
                            FilterPath.Add(strArr[2]);
                        }

                        if (_device.Name.Contains("Micronas") && _device.Name.Contains("Capture") && getFilterID(_device.DevicePath) == DevID)
                        {
                            FilterName.Add(_device.Name);
                            FilterPath.Add(strArr[2]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Analog: the number of matching crossbars. Digital: the number of matching BDA sources
        /// that a network provider can connect to, with TunerIndex rebuilt to map tuner numbers to
        /// source indexes.
        /// </summary>
        private int getTunerCount(string DevID, string DevPath, bool ISAnalog)
        {
            int result = 0;
            Guid Category; 
            List<string> Name = new List<string>();
            List<string> Path = new List<string>();

            if (ISAnalog)
            {
                Category = FilterCategory.AMKSCrossbar;
            }
            else
            {
                Category = FilterCategory.BDASourceFiltersCategory;
            }

            getFilterNameandPath(DevID, DevPath, Category, ref Name, ref Path);

            if (ISAnalog)
            {
                result = Name.Count;
            }
            else
            {
                TunerIndex.Clear();
                // checkTunerSourceNum gives 0 or 1 per source, and the inner loop pads TunerIndex
                // up to the running total. Example: sources A, B and C probing to 1, 0 and 1 give
                // result 2 and TunerIndex [0, 2], so digital tuner 1 uses source C.
                for (int i = 0; i < Name.Count; i++)
                {
                    result += checkTunerSourceNum(Name[i], Path[i]);
                    for (int j = TunerIndex.Count; result > j; j++)
                    {
                        TunerIndex.Add(i);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Fills tuner i of a device: its source filter through TunerIndex, a receiver filter
        /// confirmed by a test connection, and its broadcast type from the cache or from a probe.
        /// TunerIndex must come from getTunerCount for this same device.
        /// </summary>
        private void getDigitalInfo(string DevID, string DevPath, int i, ref DigitalDevInfo DInfo)
        {
            List<string> Source_FilterName = new List<string>();
            List<string> Source_FilterPath = new List<string>();
            List<string> ReceiverName = new List<string>();
            List<string> ReceiverPath = new List<string>();  

            getFilterNameandPath(DevID, DevPath, FilterCategory.BDASourceFiltersCategory, ref Source_FilterName, ref Source_FilterPath);
            getFilterNameandPath(DevID, DevPath, FilterCategory.BDAReceiverComponentsCategory, ref ReceiverName, ref ReceiverPath);

            // The source is probed again before it is taken. When that probe gives 0, SourceFilter
            // and SourcePath stay unset.
            if (i < Source_FilterName.Count)
            {
                if (checkTunerSourceNum(Source_FilterName[TunerIndex[i]], Source_FilterPath[TunerIndex[i]]) > 0)
                {
                    DInfo.SourceFilter = Source_FilterName[TunerIndex[i]];
                    DInfo.SourcePath = Source_FilterPath[TunerIndex[i]];
                }
            }

            // The receiver is picked by tuner number i, not by source index. It is kept only if
            // the source's first output pin connects to the receiver's first input pin.
            if (i < ReceiverName.Count)
            {
                if (confirmReceiver(DInfo.SourceFilter, DInfo.SourcePath, ReceiverName[i], ReceiverPath[i]))
                {
                    DInfo.ReceiverFilter = ReceiverName[i];
                    DInfo.ReceiverPath = ReceiverPath[i];
                }
            }

            if (Re_Detect == false)
            {
                string result = string.Empty;
                string OEMresult = string.Empty;
                // The flag of the first DeviceID entry with this ID chooses the stores. For
                // non-OEM devices, a missing SourceType{i} switches the whole device to
                // re-detection.
                if (bOEMID[DeviceID.IndexOf(DevID)] == false)
                {
                    if (getKWInfo(DevID, i.ToString(), "SourceType", ref result) == false)
                    {
                        Re_Detect = true;
                    }
                    else if (getKWInfo(DevID, i.ToString(), "SourceType", ref result))
                    {
                        try
                        {
                            DInfo.SourceType = int.Parse(result);
                        }
                        catch
                        {
                            Re_Detect = true;
                            ResetKWInfo = true;
                        }
                    }
                }
                else
                {
                    // OEM devices check the per-user cache first and then the OEM file.
                    // Re-detection is switched on only when both lack SourceType{i}. A bad OEM
                    // value is ignored and leaves SourceType at its default.
                    if ((getKWInfo(DevID, i.ToString(), "SourceType", ref result) == false) && (getOEMInfo(DevID, i.ToString(), "SourceType", ref OEMresult) == false))
                    {
                        Re_Detect = true;
                    }
                    else if (getKWInfo(DevID, i.ToString(), "SourceType", ref result))
                    {
                        try
                        {
                            DInfo.SourceType = int.Parse(result);
                        }
                        catch
                        {
                            Re_Detect = true;
                            ResetKWInfo = true;
                        }
                    }
                    else if (getOEMInfo(DevID, i.ToString(), "SourceType", ref OEMresult))
                    {
                        try
                        {
                            DInfo.SourceType = int.Parse(OEMresult);
                        }
                        catch
                        {
                        }
                    }
                }
            }

            // Re_Detect stays set after this tuner, so later tuners and the analog side of the
            // device are probed as well, until getDevInfo restores the flag.
            if (Re_Detect)
            {
                DInfo.SourceType = checkTunerSourceType(DInfo.SourceFilter, DInfo.SourcePath);
                ResetKWInfo = true;
            }
        }

        /// <summary>
        /// Fills analog tuner i of a device with the i-th filter of each of five categories. Its
        /// input and feature flags come from the cached Support{i} list or from live probes. Values
        /// read from the cache only turn flags on, while the FM and MultiLanguage probes assign
        /// those flags outright.
        /// </summary>
        private void getAnalogInfo(string DevID, string DevPath, int i, ref AnalogDevInfo AInfo)
        {
            Guid Audio, Crossbar, Tuner, Video, Capture;
            List<string> Audio_FilterName = new List<string>();
            List<string> Crossbar_FilterName = new List<string>();
            List<string> Tuner_FilterName = new List<string>();
            List<string> Video_FilterName = new List<string>();
            List<string> Capture_FilterName = new List<string>();
            List<string> Audio_FilterPath = new List<string>();
            List<string> Crossbar_FilterPath = new List<string>();
            List<string> Tuner_FilterPath = new List<string>();
            List<string> Video_FilterPath = new List<string>();
            List<string> Capture_FilterPath = new List<string>();

            int _hr = 0;
            IBaseFilter _tunerFilter = null;
            IBaseFilter _TVAudioFilter = null;
            IBaseFilter _objCrossbarFilter = null;

            Audio = FilterCategory.AMKSTVAudio;
            getFilterNameandPath(DevID, DevPath, Audio, ref Audio_FilterName, ref Audio_FilterPath);
            Crossbar = FilterCategory.AMKSCrossbar;
            getFilterNameandPath(DevID, DevPath, Crossbar, ref Crossbar_FilterName, ref Crossbar_FilterPath);
            Tuner = FilterCategory.AMKSTVTuner;
            getFilterNameandPath(DevID, DevPath, Tuner, ref Tuner_FilterName, ref Tuner_FilterPath);
            Video = FilterCategory.VideoInputDevice;
            getFilterNameandPath(DevID, DevPath, Video, ref Video_FilterName, ref Video_FilterPath);
            Capture = FilterCategory.AMKSCapture;
            getFilterNameandPath(DevID, DevPath, Capture, ref Capture_FilterName, ref Capture_FilterPath);

            SpecificAudioRender = false;

            // Each category is paired by position i. When a device has fewer filters of a kind,
            // that name and path stay unset. Video input filters fill CaptureFilter, and capture
            // filters fill AudioCapture.
            if (i < Audio_FilterName.Count)
            {
                AInfo.TVAudioFilter = Audio_FilterName[i];
                AInfo.TVAudioPath = Audio_FilterPath[i];
            }

            if (i < Crossbar_FilterName.Count)
            {
                AInfo.CrossbarFilter = Crossbar_FilterName[i];
                AInfo.CrossbarPath = Crossbar_FilterPath[i];
            }

            if (i < Tuner_FilterName.Count)
            {
                AInfo.TVTunerFilter = Tuner_FilterName[i];
                AInfo.TVTunerPath = Tuner_FilterPath[i];
            }

            if (i < Video_FilterName.Count)
            {
                AInfo.CaptureFilter = Video_FilterName[i];
                AInfo.CapturePath = Video_FilterPath[i];
            }

            if (i < Capture_FilterName.Count)
            {
                AInfo.AudioCapture = Capture_FilterName[i];
                AInfo.AudioCapturePath = Capture_FilterPath[i];
            }

            AMTunerModeType _ModeType;
            PhysicalConnectorType _connType;
            TVAudioMode _supportSoundMode;

            if (Re_Detect == false)
            {
                string result = string.Empty;
                string OEMresult = string.Empty;
                if (bOEMID[DeviceID.IndexOf(DevID)] == false)
                {
                    // The cached Support{i} is a comma-joined list, so ",FM,SVideo" sets FM and
                    // SVideo. The value "NO", which setKWInfo stores when a tuner has no features,
                    // is non-empty: it counts as found and sets no flag, without re-detection.
                    if (getKWInfo(DevID, i.ToString(), "Support", ref result) == false)
                    {
                        Re_Detect = true;
                    }
                    else if (getKWInfo(DevID, i.ToString(), "Support", ref result))
                    {
                        try
                        {
                            if (result.Contains("FM"))
                            {
                                AInfo.FM = true;
                            }
                            if (result.Contains("MultiLanguage"))
                            {
                                AInfo.MultiLanguage = true;
                            }
                            if (result.Contains("Composite"))
                            {
                                AInfo.Composite = true;
                            }
                            if (result.Contains("SPDIF"))
                            {
                                AInfo.SPDIF = true;
                            }
                            if (result.Contains("SVideo"))
                            {
                                AInfo.SVideo = true;
                            }
                            if (result.Contains("Ypbpr"))
                            {
                                AInfo.Ypbpr = true;
                            }
                            if (result.Contains("MIC"))
                            {
                                AInfo.MIC = true;
                            }
                        }
                        catch
                        {
                            Re_Detect = true;
                            ResetKWInfo = true;
                        }
                    }
                }
                else
                {
                    // OEM devices check the cache first and then the OEM file. Re-detection starts
                    // only when both lack Support{i}, and a value from the OEM file never requests
                    // a rewrite.
                    if ((getKWInfo(DevID, i.ToString(), "Support", ref result) == false) && (getOEMInfo(DevID, i.ToString(), "Support", ref OEMresult) == false))
                    {
                        Re_Detect = true;
                    }
                    else if (getKWInfo(DevID, i.ToString(), "Support", ref result))
                    {
                        try
                        {
                            if (result.Contains("FM"))
                            {
                                AInfo.FM = true;
                            }
                            if (result.Contains("MultiLanguage"))
                            {
                                AInfo.MultiLanguage = true;
                            }
                            if (result.Contains("Composite"))
                            {
                                AInfo.Composite = true;
                            }
                            if (result.Contains("SPDIF"))
                            {
                                AInfo.SPDIF = true;
                            }
                            if (result.Contains("SVideo"))
                            {
                                AInfo.SVideo = true;
                            }
                            if (result.Contains("Ypbpr"))
                            {
                                AInfo.Ypbpr = true;
                            }
                            if (result.Contains("MIC"))
                            {
                                AInfo.MIC = true;
                            }
                        }
                        catch
                        {
                            Re_Detect = true;
                            ResetKWInfo = true;
                        }
                    }
                    else if (getOEMInfo(DevID, i.ToString(), "Support", ref OEMresult))
                    {
                        try
                        {
                            if (OEMresult.Contains("FM"))
                            {
                                AInfo.FM = true;
                            }
                            if (OEMresult.Contains("MultiLanguage"))
                            {
                                AInfo.MultiLanguage = true;
                            }
                            if (OEMresult.Contains("Composite"))
                            {
                                AInfo.Composite = true;
                            }
                            if (OEMresult.Contains("SPDIF"))
                            {
                                AInfo.SPDIF = true;
                            }
                            if (OEMresult.Contains("SVideo"))
                            {
                                AInfo.SVideo = true;
                            }
                            if (OEMresult.Contains("Ypbpr"))
                            {
                                AInfo.Ypbpr = true;
                            }
                            if (OEMresult.Contains("MIC"))
                            {
                                AInfo.MIC = true;
                            }
                        }
                        catch
                        {
                        }
                    }
                }                
            }

            // Probe path: a fresh graph gets the tuner, TV audio and crossbar filters added one at
            // a time. Each filter is queried for its capability interface, and the whole graph is
            // released at the end.
            if (Re_Detect)
            {
                graphBuilder = (IGraphBuilder)new FilterGraph();
                ICaptureGraphBuilder2 captureGraph = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();
                mediaControl = (IMediaControl)this.graphBuilder;

                _hr = captureGraph.SetFiltergraph(this.graphBuilder);
                #region Create the Capture Filter
                if (AInfo.TVTunerFilter != null)
                {
                    
                    // The two-argument CreateFilter binds the first filter with this friendly name
                    // in the category, whatever its path.
                    _tunerFilter = this.CreateFilter(Tuner, AInfo.TVTunerFilter);
                    _hr = this.graphBuilder.AddFilter(_tunerFilter, "tuner filter");
                    if (_hr >= 0)
                    {
                        object o;
                        IAMTVTuner _TunerInterface = null;
                        _hr = captureGraph.FindInterface(null, null, _tunerFilter, typeof(IAMTVTuner).GUID, out o);
                        if (_hr >= 0)
                        {
                            _TunerInterface = (IAMTVTuner)o;
                        }

                        if (_TunerInterface != null)
                        {
                            _hr = _TunerInterface.GetAvailableModes(out _ModeType);
                            if (_hr == 0)
                            {
                                // FM is true only when the FMRadio bit is among the available
                                // modes. A query that does not return S_OK leaves the flag as it
                                // was.
                                AInfo.FM = AMTunerModeType.FMRadio == (AMTunerModeType.FMRadio & _ModeType);
                            }
                            o = null;
                        }
                    }
                }

                if (AInfo.TVAudioFilter != null)
                {                   
                    _TVAudioFilter = this.CreateFilter(Audio, AInfo.TVAudioFilter);
                    _hr = this.graphBuilder.AddFilter(_TVAudioFilter, "TVAudio filter");
                    if (_hr >= 0)
                    {
                        object o;
                        IAMTVAudio _TVAudioInterface = null;
                        _hr = captureGraph.FindInterface(null, null, _TVAudioFilter, typeof(IAMTVAudio).GUID, out o);
                        if (_hr >= 0)
                        {
                            _TVAudioInterface = (IAMTVAudio)o;
                        }

                        if (_TVAudioInterface != null)
                        {
                            _hr = _TVAudioInterface.GetHardwareSupportedTVAudioModes(out _supportSoundMode);
                            if (_hr == 0)
                            {
                                // MultiLanguage is true when the hardware reports the LangB or
                                // LangC bit.
                                AInfo.MultiLanguage = TVAudioMode.LangB == (TVAudioMode.LangB & _supportSoundMode) || TVAudioMode.LangC == (TVAudioMode.LangC & _supportSoundMode);                     
                            }
                            o = null;
                        }
                    }
                }

                if (AInfo.CrossbarFilter != null)
                {
                    _objCrossbarFilter = this.CreateFilter(Crossbar, AInfo.CrossbarFilter);
                    _hr = this.graphBuilder.AddFilter(_objCrossbarFilter, "crossbar filter");
                    if (_hr >= 0)
                    {
                        object o;
                        IAMCrossbar _CrossbarInterface = null;
                        _hr = captureGraph.FindInterface(null, null, _objCrossbarFilter, typeof(IAMCrossbar).GUID, out o);
                        // Only S_OK counts here, while the tuner and audio lookups above accept
                        // any success code.
                        if (_hr == 0)
                        {
                            _CrossbarInterface = (IAMCrossbar)o;
                        }

                        if (_CrossbarInterface != null)
                        {
                            int outputPinCount, inputPinCount;
                            _hr = _CrossbarInterface.get_PinCounts(out outputPinCount, out inputPinCount);

                            if (_hr >= 0)
                            {
                                int _iPinNo;

                                // Each input pin is tested by its physical type. Video connectors
                                // are checked against output pin 0 and audio connectors against
                                // output pin 1, and CanRoute must return S_OK to set the flag. RGB
                                // and AES inputs are ignored.
                                for (int k = 0; k < inputPinCount; k++)
                                {
                                    _hr = _CrossbarInterface.get_CrossbarPinInfo(true, k, out _iPinNo, out _connType);
                                    if (_hr >= 0)
                                    {
                                        switch (_connType)
                                        {
                                            case PhysicalConnectorType.Video_RGB:
                                            case PhysicalConnectorType.Audio_AESDigital:
                                                break;

                                            case PhysicalConnectorType.Video_Composite:
                                                _hr = _CrossbarInterface.CanRoute(0, k);
                                                if (_hr == 0)
                                                {
                                                    AInfo.Composite = true;
                                                }
                                                break;

                                            case PhysicalConnectorType.Audio_SPDIFDigital:
                                                _hr = _CrossbarInterface.CanRoute(1, k);
                                                if (_hr == 0)
                                                {
                                                    AInfo.SPDIF = true;
                                                }
                                                break;

                                            case PhysicalConnectorType.Video_SVideo:
                                                _hr = _CrossbarInterface.CanRoute(0, k);
                                                if (_hr == 0)
                                                {
                                                    AInfo.SVideo = true;
                                                }                                                
                                                break;

                                            case PhysicalConnectorType.Video_YRYBY:
                                                _hr = _CrossbarInterface.CanRoute(0, k);
                                                if (_hr == 0)
                                                {
                                                    AInfo.Ypbpr = true;
                                                }
                                                break;

                                            case PhysicalConnectorType.Audio_Mic:
                                                _hr = _CrossbarInterface.CanRoute(1, k);
                                                if (_hr == 0)
                                                {
                                                    AInfo.MIC = true;
                                                }
                                                break;
                                        }
                                    }           
                                }
                            }
                            o = null;
                        }
                    }
                }
                // Probe results are marked for writing back. getDevInfo writes them for non-OEM
                // devices, replacing the cached Support{i}.
                ResetKWInfo = true;
                #endregion
                // releaseGraph skips null entries, so filters that were never created here do no
                // harm.
                releaseGraph(captureGraph, _tunerFilter, _TVAudioFilter, _objCrossbarFilter);
            }
        }

        /// <summary>
        /// Gives the network provider a terrestrial tuning space whose default locator leaves every
        /// tuning value unset (-1 or NotSet). The probes call this just before Connect and
        /// overwrite its HRESULT with Connect's, so a failure here shows up only as a failed
        /// connection.
        /// </summary>
        private int SetDVBTTuning(IBaseFilter NetworkProvider)
        {
            ITuningSpace dvbTuningSpace = (ITuningSpace)new DVBTuningSpace();
            dvbTuningSpace.put_UniqueName("DVBT TuningSpace");
            dvbTuningSpace.put_FriendlyName("DVBT TuningSpace");
            dvbTuningSpace.put__NetworkType(typeof(DVBTNetworkProvider).GUID);
            ((IDVBTuningSpace)dvbTuningSpace).put_SystemType(DVBSystemType.Terrestrial);

            ILocator _locator = (ILocator)new DVBTLocator();
            _locator.put_CarrierFrequency(-1);
            _locator.put_InnerFEC(FECMethod.MethodNotSet);
            _locator.put_InnerFECRate(BinaryConvolutionCodeRate.RateNotSet);
            _locator.put_Modulation(ModulationType.ModNotSet);
            _locator.put_OuterFEC(FECMethod.MethodNotSet);
            _locator.put_OuterFECRate(BinaryConvolutionCodeRate.RateNotSet);
            _locator.put_SymbolRate(-1);
            dvbTuningSpace.put_DefaultLocator(_locator);
            return ((ITuner)NetworkProvider).put_TuningSpace(dvbTuningSpace);
        }

        /// <summary>
        /// Same as the terrestrial setup, but with a satellite tuning space, network type and
        /// locator.
        /// </summary>
        private int SetDVBSTuning(IBaseFilter NetworkProvider)
        {
            ITuningSpace dvbTuningSpace = (ITuningSpace)new DVBSTuningSpace();
            dvbTuningSpace.put_UniqueName("DVBS TuningSpace");
            dvbTuningSpace.put_FriendlyName("DVBS TuningSpace");
            dvbTuningSpace.put__NetworkType(typeof(DVBSNetworkProvider).GUID);
            ((IDVBSTuningSpace)dvbTuningSpace).put_SystemType(DVBSystemType.Satellite);

            ILocator _locator = (ILocator)new DVBSLocator();
            _locator.put_CarrierFrequency(-1);
            _locator.put_InnerFEC(FECMethod.MethodNotSet);
            _locator.put_InnerFECRate(BinaryConvolutionCodeRate.RateNotSet);
            _locator.put_Modulation(ModulationType.ModNotSet);
            _locator.put_OuterFEC(FECMethod.MethodNotSet);
            _locator.put_OuterFECRate(BinaryConvolutionCodeRate.RateNotSet);
            _locator.put_SymbolRate(-1);
            dvbTuningSpace.put_DefaultLocator(_locator);
            return ((ITuner)NetworkProvider).put_TuningSpace(dvbTuningSpace);
        }

        /// <summary>
        /// The ATSC space sets no network type. It accepts major and minor channels from 0 to
        /// 10000, with antenna input, and its locator leaves the physical channel and TSID at -1.
        /// </summary>
        private int SetATSCTuning(IBaseFilter NetworkProvider)
        {
            ITuningSpace dvbTuningSpace = (ITuningSpace)new ATSCTuningSpace();
            dvbTuningSpace.put_UniqueName("ATSC TuningSpace");
            dvbTuningSpace.put_FriendlyName("ATSC TuningSpace");
         
            ((IATSCTuningSpace)dvbTuningSpace).put_MaxChannel(10000);
            ((IATSCTuningSpace)dvbTuningSpace).put_MaxMinorChannel(10000);
            ((IATSCTuningSpace)dvbTuningSpace).put_MinChannel(0);
            ((IATSCTuningSpace)dvbTuningSpace).put_MinMinorChannel(0);
            ((IATSCTuningSpace)dvbTuningSpace).put_MinPhysicalChannel(0);
            ((IATSCTuningSpace)dvbTuningSpace).put_InputType(TunerInputType.Antenna);

            ILocator _locator = (ILocator)new ATSCLocator();
            _locator.put_CarrierFrequency(-1);
            _locator.put_InnerFEC(FECMethod.MethodNotSet);
            _locator.put_InnerFECRate(BinaryConvolutionCodeRate.RateNotSet);
            _locator.put_Modulation(ModulationType.ModNotSet);
            _locator.put_OuterFEC(FECMethod.MethodNotSet);
            _locator.put_OuterFECRate(BinaryConvolutionCodeRate.RateNotSet);
            _locator.put_SymbolRate(-1);
            _locator.put_CarrierFrequency(-1);

            ((IATSCLocator)_locator).put_PhysicalChannel(-1);
            ((IATSCLocator)_locator).put_TSID(-1);
            dvbTuningSpace.put_DefaultLocator(_locator);
            return ((ITuner)NetworkProvider).put_TuningSpace(dvbTuningSpace);
        }

        /// <summary>
        /// Cable setup reuses the generic DVB tuning space with the cable system type, the cable
        /// network type and a cable locator.
        /// </summary>
        private int SetDVBCTuning(IBaseFilter NetworkProvider)
        {
            ITuningSpace dvbTuningSpace = (ITuningSpace)new DVBTuningSpace();
            dvbTuningSpace.put_UniqueName("DVBC TuningSpace");
            dvbTuningSpace.put_FriendlyName("DVBC TuningSpace");
            dvbTuningSpace.put__NetworkType(typeof(DVBCNetworkProvider).GUID);
            ((IDVBTuningSpace)dvbTuningSpace).put_SystemType(DVBSystemType.Cable);

            ILocator _locator = (ILocator)new DVBCLocator();
            _locator.put_CarrierFrequency(-1);
            _locator.put_InnerFEC(FECMethod.MethodNotSet);
            _locator.put_InnerFECRate(BinaryConvolutionCodeRate.RateNotSet);
            _locator.put_Modulation(ModulationType.ModNotSet);
            _locator.put_OuterFEC(FECMethod.MethodNotSet);
            _locator.put_OuterFECRate(BinaryConvolutionCodeRate.RateNotSet);
            _locator.put_SymbolRate(-1);
            dvbTuningSpace.put_DefaultLocator(_locator);
            return ((ITuner)NetworkProvider).put_TuningSpace(dvbTuningSpace);
        }

        /// <summary>
        /// Returns 1 when any of four network providers, tried as terrestrial, ATSC, satellite and
        /// then cable, connects its first output pin to the source's first input pin, and 0
        /// otherwise. It never exceeds 1, because each stage runs only while ret is 0. Satellite
        /// and cable also count when the connection fails but the source name holds the type text.
        /// </summary>
        private int checkTunerSourceNum(string Source, string DevicePath)
        {
            int _hr = 0, ret = 0;
            IBaseFilter NetworkProvider = null;
            IBaseFilter sourceFilter = null;
            IPin writer, reader;

            sourceFilter = CreateFilter(FilterCategory.BDASourceFiltersCategory, Source, DevicePath);

            // Each probe puts a new graph in the shared graphBuilder and mediaControl fields, and
            // releases it with the filters bound into it on every way out.
            graphBuilder = (IGraphBuilder)new FilterGraph();
            ICaptureGraphBuilder2 captureGraph = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();
            mediaControl = (IMediaControl)this.graphBuilder;
            _hr = captureGraph.SetFiltergraph(this.graphBuilder);
            if (_hr != 0)
            {
                releaseGraph(captureGraph, sourceFilter);
                return ret;
            }

            _hr = this.graphBuilder.AddFilter(sourceFilter, "source filter");
            if (_hr != 0)
            {
                releaseGraph(captureGraph, sourceFilter);
                return ret;
            }
            // The source's first input pin is where each network provider is tried.
            writer = DsFindPin.ByDirection(sourceFilter, PinDirection.Input, 0);

            #region
            if (ret == 0)
            {
                // The provider is looked up by its friendly name. It is removed after each
                // attempt, so the next provider finds the input pin free.
                NetworkProvider = CreateFilter(FilterCategory.BDANetworkProvidersCategory, "Microsoft DVBT Network Provider");
                _hr = this.graphBuilder.AddFilter(NetworkProvider, "Network Provider");
                if (_hr != 0)
                {
                    releaseGraph(captureGraph, writer, sourceFilter);
                    return ret;
                }

                reader = DsFindPin.ByDirection(NetworkProvider, PinDirection.Output, 0);
                _hr = SetDVBTTuning(NetworkProvider);
                _hr = this.graphBuilder.Connect(reader, writer);
                if (_hr == 0)
                {
                    ret++;
                }
                else
                {
                    ret = 0;
                }

                this.graphBuilder.RemoveFilter(NetworkProvider);
                NetworkProvider = null;
                reader = null;
            }

            if (ret == 0)
            {
                NetworkProvider = CreateFilter(FilterCategory.BDANetworkProvidersCategory, "Microsoft ATSC Network Provider");
                _hr = this.graphBuilder.AddFilter(NetworkProvider, "Network Provider");
                if (_hr != 0)
                {
                    releaseGraph(captureGraph, writer, sourceFilter);
                    return ret;
                }

                reader = DsFindPin.ByDirection(NetworkProvider, PinDirection.Output, 0);
                _hr = SetATSCTuning(NetworkProvider);
                _hr = this.graphBuilder.Connect(reader, writer);
                if (_hr == 0)
                {
                    ret++;
                }
                else
                {
                    ret = 0;
                }

                this.graphBuilder.RemoveFilter(NetworkProvider);
                NetworkProvider = null;
                reader = null;
            }

            if (ret == 0)
            {
                NetworkProvider = CreateFilter(FilterCategory.BDANetworkProvidersCategory, "Microsoft DVBS Network Provider");
                _hr = this.graphBuilder.AddFilter(NetworkProvider, "Network Provider");
                if (_hr != 0)
                {
                    releaseGraph(captureGraph, writer, sourceFilter);
                    return ret;
                }

                reader = DsFindPin.ByDirection(NetworkProvider, PinDirection.Output, 0);
                _hr = SetDVBSTuning(NetworkProvider);
                _hr = this.graphBuilder.Connect(reader, writer);
                if (_hr == 0)
                {
                    ret++;
                }
                else
                {
                    ret = 0;
                }

                // Name fallback: a source named "X DVB-S Tuner" that refuses the satellite
                // provider still counts as one tuner.
                if ((ret == 0) && (Source.Contains("DVBS") | Source.Contains("DVB-S")))
                {
                    ret++;
                }

                this.graphBuilder.RemoveFilter(NetworkProvider);
                NetworkProvider = null;
                reader = null;
            }

            if (ret == 0)
            {
                NetworkProvider = CreateFilter(FilterCategory.BDANetworkProvidersCategory, "Microsoft DVBC Network Provider");
                _hr = this.graphBuilder.AddFilter(NetworkProvider, "Network Provider");
                if (_hr != 0)
                {
                    releaseGraph(captureGraph, writer, sourceFilter);
                    return ret;
                }

                reader = DsFindPin.ByDirection(NetworkProvider, PinDirection.Output, 0);
                _hr = SetDVBCTuning(NetworkProvider);
                _hr = this.graphBuilder.Connect(reader, writer);
                if (_hr == 0)
                {
                    ret++;
                }
                else
                {
                    ret = 0;
                }

                if ((ret == 0) && (Source.Contains("DVBC") | Source.Contains("DVB-C")))
                {
                    ret++;
                }

                this.graphBuilder.RemoveFilter(NetworkProvider);
                NetworkProvider = null;
                reader = null;
            }
            #endregion

            // Releases the source filter, its input pin, the capture builder and the graph. Each
            // provider was already removed from the graph.
            releaseGraph(captureGraph, writer, sourceFilter);
            return ret;
        }

        /// <summary>
        /// Returns the TVSourceType value of a BDA source, or 0 when nothing fits. The name is
        /// checked first, in the order terrestrial, satellite, ATSC, cable, so "DVB-T/DVB-C Tuner"
        /// gives stDVBT without building a graph. Sources without such a name are probed with the
        /// four providers in the order terrestrial, ATSC, satellite, cable.
        /// </summary>
        private int checkTunerSourceType(string Source, string DevicePath)
        {
            int _hr = 0, ret = 0;
            IBaseFilter NetworkProvider = null;
            IBaseFilter sourceFilter = null;
            IPin writer, reader;

            #region
            if (Source.Contains("DVBT") | Source.Contains("DVB-T"))
            {
                return (int)TVSourceType.stDVBT;
            }

            if (Source.Contains("DVBS") | Source.Contains("DVB-S"))
            {
                return (int)TVSourceType.stDVBS;
            }

            if (Source.Contains("ATSC"))
            {
                return (int)TVSourceType.stATSC;
            }

            if (Source.Contains("DVBC") | Source.Contains("DVB-C"))
            {
                return (int)TVSourceType.stDVBC;
            }
            #endregion

            sourceFilter = CreateFilter(FilterCategory.BDASourceFiltersCategory, Source, DevicePath);

            graphBuilder = (IGraphBuilder)new FilterGraph();
            ICaptureGraphBuilder2 captureGraph = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();
            mediaControl = (IMediaControl)this.graphBuilder;
            _hr = captureGraph.SetFiltergraph(this.graphBuilder);
            if (_hr != 0)
            {
                releaseGraph(captureGraph, sourceFilter);
                return ret;
            }

            _hr = this.graphBuilder.AddFilter(sourceFilter, "source filter");
            if (_hr != 0)
            {
                releaseGraph(captureGraph, sourceFilter);
                return ret;
            }
            writer = DsFindPin.ByDirection(sourceFilter, PinDirection.Input, 0);

            // Each stage runs only while no earlier provider has connected, so the first success
            // decides the type.
            if (ret == 0)
            {
                NetworkProvider = CreateFilter(FilterCategory.BDANetworkProvidersCategory, "Microsoft DVBT Network Provider");
                _hr = this.graphBuilder.AddFilter(NetworkProvider, "Network Provider");
                if (_hr != 0)
                {
                    releaseGraph(captureGraph, writer, sourceFilter);
                    return ret;
                }

                reader = DsFindPin.ByDirection(NetworkProvider, PinDirection.Output, 0);
                _hr = SetDVBTTuning(NetworkProvider);
                _hr = this.graphBuilder.Connect(reader, writer);
                // On success the provider stays in the graph and the later stages are skipped. On
                // failure it is removed, so the next provider can use the input pin.
                if (_hr == 0)
                {
                    ret = (int)TVSourceType.stDVBT;
                }
                else
                {
                    ret = 0;
                    this.graphBuilder.RemoveFilter(NetworkProvider);
                    NetworkProvider = null;
                    reader = null;
                }
            }

            if (ret == 0)
            {
                NetworkProvider = CreateFilter(FilterCategory.BDANetworkProvidersCategory, "Microsoft ATSC Network Provider");
                _hr = this.graphBuilder.AddFilter(NetworkProvider, "Network Provider");
                if (_hr != 0)
                {
                    releaseGraph(captureGraph, writer, sourceFilter);
                    return ret;
                }
                
                reader = DsFindPin.ByDirection(NetworkProvider, PinDirection.Output, 0);
                _hr = SetATSCTuning(NetworkProvider);
                _hr = this.graphBuilder.Connect(reader, writer);
                if (_hr == 0)
                {
                    ret = (int)TVSourceType.stATSC;
                }
                else
                {
                    ret = 0;
                    this.graphBuilder.RemoveFilter(NetworkProvider);
                    NetworkProvider = null;
                    reader = null;
                }
            }

            if (ret == 0)
            {
                NetworkProvider = CreateFilter(FilterCategory.BDANetworkProvidersCategory, "Microsoft DVBS Network Provider");
                _hr = this.graphBuilder.AddFilter(NetworkProvider, "Network Provider");
                if (_hr != 0)
                {
                    releaseGraph(captureGraph, writer, sourceFilter);
                    return ret;
                }

                reader = DsFindPin.ByDirection(NetworkProvider, PinDirection.Output, 0);
                _hr = SetDVBSTuning(NetworkProvider);
                _hr = this.graphBuilder.Connect(reader, writer);
                if (_hr == 0)
                {
                    ret = (int)TVSourceType.stDVBS;
                }
                else
                {
                    ret = 0;
                    this.graphBuilder.RemoveFilter(NetworkProvider);
                    NetworkProvider = null;
                    reader = null;
                }
            }

            if (ret == 0)
            {
                NetworkProvider = CreateFilter(FilterCategory.BDANetworkProvidersCategory, "Microsoft DVBC Network Provider");
                _hr = this.graphBuilder.AddFilter(NetworkProvider, "Network Provider");

                if (_hr != 0)
                {
                    releaseGraph(captureGraph, writer, sourceFilter);
                    return ret;
                }

                reader = DsFindPin.ByDirection(NetworkProvider, PinDirection.Output, 0);
                _hr = SetDVBCTuning(NetworkProvider);
                _hr = this.graphBuilder.Connect(reader, writer);
                if (_hr == 0)
                {
                    ret = (int)TVSourceType.stDVBC;
                }
                else
                {
                    ret = 0;
                    this.graphBuilder.RemoveFilter(NetworkProvider);
                    NetworkProvider = null;
                    reader = null;
                }
            }
            releaseGraph(captureGraph, writer, sourceFilter);
            return ret;
        }

        /// <summary>
        /// Tests whether a receiver component follows a source: the source's first output pin is
        /// connected to the receiver's first input pin in a throwaway graph, and only S_OK returns
        /// true.
        /// </summary>
        private bool confirmReceiver(string Source, string SourcePath, string Receiver, string ReceiverPath)
        {
            int _hr = 0;
            bool result = false;
            IBaseFilter sourceFilter = null;
            IBaseFilter Bda_ReceiverFilter = null;
            IPin writer, reader;

            sourceFilter = CreateFilter(FilterCategory.BDASourceFiltersCategory, Source, SourcePath);

            graphBuilder = (IGraphBuilder)new FilterGraph();
            ICaptureGraphBuilder2 captureGraph = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();
            mediaControl = (IMediaControl)this.graphBuilder;
            _hr = captureGraph.SetFiltergraph(this.graphBuilder);
            if (_hr != 0)
            {
                releaseGraph(captureGraph, sourceFilter);
                return result;
            }

            _hr = this.graphBuilder.AddFilter(sourceFilter, "source filter");
            if (_hr != 0)
            {
                releaseGraph(captureGraph, sourceFilter);
                return result;
            }

            writer = DsFindPin.ByDirection(sourceFilter, PinDirection.Output, 0);

            Bda_ReceiverFilter = CreateFilter(FilterCategory.BDAReceiverComponentsCategory, Receiver, ReceiverPath);
            _hr = this.graphBuilder.AddFilter(Bda_ReceiverFilter, "receiver filter");
            if (_hr != 0)
            {
                releaseGraph(captureGraph, writer, sourceFilter, Bda_ReceiverFilter);
                return result;
            }

            reader = DsFindPin.ByDirection(Bda_ReceiverFilter, PinDirection.Input, 0);

            _hr = this.graphBuilder.Connect(writer, reader);
            if (_hr == 0)
            {
                result = true;
            }
            
            // Removing both filters breaks the test connection before the filters, pins and graph
            // are released.
            this.graphBuilder.RemoveFilter(sourceFilter);
            this.graphBuilder.RemoveFilter(Bda_ReceiverFilter);
            releaseGraph(captureGraph, writer, reader, sourceFilter, Bda_ReceiverFilter);
            sourceFilter = null;
            Bda_ReceiverFilter = null;
            reader = null;
            writer = null;

            return result;
        }

        /// <summary>
        /// This ends a probe: the given filters, pins and capture graph builder are released with
        /// the shared graph, so that no device stays bound in a graph after the probe.
        /// </summary>
        private void releaseGraph(params object[] objects)
        {
            foreach (object o in objects)
            {
                if (o != null && Marshal.IsComObject(o))
                {
                    // FinalReleaseComObject drops every runtime reference to the object at once,
                    // so a device filter is let go right away instead of at garbage collection.
                    Marshal.FinalReleaseComObject(o);
                }
            }
            // Every caller assigns graphBuilder before calling here. The fields are then nulled so
            // that later code cannot reach the released graph.
            if (Marshal.IsComObject(graphBuilder))
            {
                Marshal.FinalReleaseComObject(graphBuilder);
            }
            graphBuilder = null;
            mediaControl = null;
        }

        /// <summary>
        /// Binds the first device in the category whose friendly name matches exactly, and returns
        /// null when none does. Used for the network providers and the analog filters.
        /// </summary>
        private IBaseFilter CreateFilter(Guid category, string friendlyname)
        {
            object filter = null;
            Guid filterId = typeof(IBaseFilter).GUID;
            foreach (DsDevice device in DsDevice.GetDevicesOfCat(category))
            {
                if (device.Name == friendlyname)
                {
                    device.Mon.BindToObject(null, null, ref filterId, out filter);
                    break;
                }
            }
            return (IBaseFilter)filter;
        }

        /// <summary>
        /// Like the two-argument form, but the path after a fixed 12-character prefix must also
        /// match. This tells apart identical cards that share a friendly name.
        /// </summary>
        private IBaseFilter CreateFilter(Guid category, string friendlyname,string DevPath)
        {
            object filter = null;
            Guid filterId = typeof(IBaseFilter).GUID;
            string dev;
            foreach (DsDevice device in DsDevice.GetDevicesOfCat(category))
            {
                dev = device.DevicePath.Substring(12);
                if (device.Name == friendlyname && dev == DevPath)
                {
                    device.Mon.BindToObject(null, null, ref filterId, out filter);
                    break;
                }
            }
            return (IBaseFilter)filter;
        }

        /// <summary>
        /// This returns %AppData%\TalviVel Multimedia\Device.res and creates the folder and an empty
        /// file when they are missing. Errors are swallowed, so the path can be partial or empty.
        /// </summary>
        private string getFilePath()
        {
            string path = "";
            string filePath = "";

            try
            {
                // The per-user AppData folder comes from the Shell Folders key. If that key is
                // missing, GetValue returns null, ToString throws, and the empty path is returned.
                path = Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders", "AppData", "").ToString();
                filePath = path + "\\TalviVel Multimedia";
                path = filePath + "\\Device.res";

                if (!System.IO.Directory.Exists(filePath))
                {
                    System.IO.Directory.CreateDirectory(filePath);
                }

                if (!System.IO.File.Exists(path))
                {
                    // The empty file is created and closed at once, so later reads find a file
                    // with no sections instead of a missing one.
                    System.IO.File.Open(path, System.IO.FileMode.Create).Close();
                }
            }
            catch
            {
            }
            return path;
        }

        /// <summary>
        /// Reports whether the cache has a section for this ID. Sections are compared with case
        /// against the upper-cased ID, which matches how setKWInfo names them. The file is reopened
        /// on every call.
        /// </summary>
        private bool getKWID(string devID)
        {
            TalviVel.GetIniFile DeviceRes = new TalviVel.GetIniFile(getFilePath());
            bool found = false;
            string Dev = devID.ToUpper();
            string[] names = DeviceRes.GetAllSection();

            if ((names != null) && (names.Length > 0))
            {
                foreach (string name in names)
                {
                    if (name == Dev)
                    {
                        found = true;
                        break;
                    }
                }
            }
            DeviceRes.Dispose();
            return found;
        }

        /// <summary>
        /// Reads one value for a cached device. When the device has no section, result keeps
        /// whatever the caller passed in.
        /// </summary>
        private bool getKWInfo(string devID, string i, string Item, ref string result)
        {
            bool found = false;
            TalviVel.GetIniFile DeviceRes = new TalviVel.GetIniFile(getFilePath());
            bool sectionFound = false;
            string _devID = devID.ToUpper();
            string[] names = DeviceRes.GetAllSection();

            if ((names != null) && (names.Length > 0))
            {
                foreach (string name in names)
                {
                    if (name == _devID)
                    {
                        sectionFound = true;
                        break;
                    }
                }

                if (sectionFound)
                {
                    string key = "";

                    // Every caller passes a non-empty Item, so key always becomes Item+i. Callers
                    // pass "" for i to get plain keys such as "Name".
                    if (Item == "")
                    {
                     key = Item;
                    }
                    else
                    {
                     key = Item + i;
                    }

                    // Only a non-empty value counts as found, so an empty stored entry behaves
                    // like a missing one.
                    result = DeviceRes.GetStrValue(devID, key, "");
                    if (result != "")
                    {
                        found = true;
                    }
                }
            }
            DeviceRes.Dispose();
            return found;
        }

        /// <summary>
        /// Builds the OEM file path from the AppPath value, with the same 32- or 64-bit key choice
        /// as getUnActID. Returns empty when the key is absent.
        /// </summary>
        private string getOEMPath()
        {
            string fPath = string.Empty;
            string _softKey = string.Empty;

            if (IntPtr.Size == 8)
            {
                _softKey = @"Software\Wow6432Node\TalviVel Multimedia\TiVme";
            }
            else
            {
                _softKey = @"Software\TalviVel Multimedia\TiVme";
            }
            String _CompletePath = @"HKEY_LOCAL_MACHINE\" + _softKey;

            try
            {
                fPath = Microsoft.Win32.Registry.GetValue(_CompletePath, "AppPath", string.Empty).ToString();
                fPath += "\\OEMDev.res";
            }
            catch
            {
                fPath = string.Empty;
            }
            return fPath;
        }

        /// <summary>
        /// Same lookup as getKWInfo, run on the OEM file, which this class only reads.
        /// </summary>
        private bool getOEMInfo(string devID, string i, string Item, ref string result)
        {
            bool found = false;
            TalviVel.GetIniFile OEMRes = new TalviVel.GetIniFile(getOEMPath());
            bool sectionFound = false;
            string _devID = devID.ToUpper();
            string[] names = OEMRes.GetAllSection();

            if ((names != null) && (names.Length > 0))
            {
                foreach (string name in names)
                {
                    if (name == _devID)
                    {
                        sectionFound = true;
                        break;
                    }
                }

                if (sectionFound)
                {
                    string key = "";

                    if (Item == "")
                    {
                        key = Item;
                    }
                    else
                    {
                        key = Item + i;
                    }

                    result = OEMRes.GetStrValue(devID, key, "");
                    if (result != "")
                    {
                        found = true;
                    }
                }
            }
            OEMRes.Dispose();
            return found;
        }

        /// <summary>
        /// Writes one device's section in the per-user cache, named by the upper-cased ID: Name
        /// (empty when null), Model, one SourceType{i} per digital tuner, one Support{i} per analog
        /// tuner, then LineIn, HardwareEncoder and RDS. An empty Name reads back as missing, so the
        /// next run derives the name again.
        /// </summary>
        private void setKWInfo(DevInformation Info)
        {
            TalviVel.SetInifile DeviceRes = new TalviVel.SetInifile(getFilePath());
            string Dev = Info.ID.ToUpper();

            if (Info.DevName != null)
            {
                DeviceRes.SetStrValue(Dev, "Name", Info.DevName);
            }
            else
            {
                DeviceRes.SetStrValue(Dev, "Name", "");
            }

            DeviceRes.SetIntValue(Dev, "Model", Info.Model);
            // The keys match the SourceType{i} keys that getDigitalInfo reads for each tuner
            // number.
            for (int i = 0; i < Info.DigitalInfo.Count; i++)
            {
                DeviceRes.SetIntValue(Dev, "SourceType" + i.ToString(), Info.DigitalInfo[i].SourceType);
            }

            for (int i = 0; i < Info.AnalogInfo.Count; i++)
            {
                // Support is a comma list with a leading comma, such as ",FM,SVideo" for FM and
                // S-Video. Readers test it by substring, so the leading comma does no harm. A
                // tuner with no features gets "NO", which keeps the entry non-empty so it reads
                // back as found.
                string tunerSpt = "";
                if (Info.AnalogInfo[i].FM == true)
                {
                    tunerSpt += ",FM";
                }
                if (Info.AnalogInfo[i].MultiLanguage == true)
                {
                    tunerSpt += ",MultiLanguage";
                }
                if (Info.AnalogInfo[i].Composite == true)
                {
                    tunerSpt += ",Composite";
                }
                if (Info.AnalogInfo[i].SPDIF == true)
                {
                    tunerSpt += ",SPDIF";
                }
                if (Info.AnalogInfo[i].SVideo == true)
                {
                    tunerSpt += ",SVideo";
                }
                if (Info.AnalogInfo[i].Ypbpr == true)
                {
                    tunerSpt += ",Ypbpr";
                }
                if (Info.AnalogInfo[i].MIC == true)
                {
                    tunerSpt += ",MIC";
                }
                if (tunerSpt == "")
                {
                    tunerSpt += "NO";
                }
                DeviceRes.SetStrValue(Dev, "Support" + i.ToString(), tunerSpt);
            }

            DeviceRes.SetBoolVale(Dev, "LineIn", Info.LineIn);
            DeviceRes.SetBoolVale(Dev, "HardwareEncoder", Info.HardwareEncoder);
            DeviceRes.SetBoolVale(Dev, "RDS", Info.RDS);
            DeviceRes.Dispose();
        }
    }
}
