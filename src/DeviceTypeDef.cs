/*
 * Declares enums for TV source standards and device models, plus a struct grouping a device's
 * name, ID, DigitalDevInfo and AnalogDevInfo lists and capability flags.
 */
using System;
using System.Collections.Generic;

namespace DeviceInfo
{
    public enum TVSourceType
    {
        /// <summary>
        /// Being zero, stUnknow is the default for any unset TVSourceType value.
        /// </summary>
        stUnknow=0,
		stDVBT,
		stDVBS,
		stATSC,
		stISDBT,
		stDMBTH,
        stDVBC
    }
    public enum DeviceModel
    {
        dmSingle=0,
        dmHybrid,
        dmMultiple
    }
    
    /// <summary>
    /// As a struct, copies share the same two list objects.
    /// </summary>
    public struct DevInformation
    {
        public String DevName;
        public String ID;
        public int Model;
        public List<DigitalDevInfo> DigitalInfo;
        public List<AnalogDevInfo> AnalogInfo;
        public bool HardwareEncoder;
        public bool LineIn;
        public bool RDS;
        public bool ExtraDev;
    }
}
