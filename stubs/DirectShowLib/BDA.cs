// Stand-in for DirectShow's BDA tuning classes: the tuning spaces and locators only keep what
// they are given, and the network providers are named for their GUID alone.
using System;

namespace DirectShowLib.BDA
{
    /// <summary>
    /// Here Satellite is 1 and Terrestrial is 2. The platform's DVBSystemType has Terrestrial as 1
    /// and Satellite as 2, so stored or compared numbers differ from it.
    /// </summary>
    public enum DVBSystemType
    {
        Cable,
        Satellite,
        Terrestrial
    }

    public enum FECMethod
    {
        /// <summary>
        /// Each of these three enums holds only its not-set value here, whereas DirectShowLib also
        /// names the actual FEC methods, code rates and modulations.
        /// </summary>
        MethodNotSet = -1
    }

    public enum BinaryConvolutionCodeRate
    {
        RateNotSet = -1
    }

    public enum ModulationType
    {
        ModNotSet = -1
    }

    public enum TunerInputType
    {
        Cable,
        Antenna
    }

    public interface ITuner
    {
        int put_TuningSpace(ITuningSpace tuningSpace);
    }

    public interface ILocator
    {
        int put_CarrierFrequency(int Frequency);
        int put_InnerFEC(FECMethod FEC);
        int put_InnerFECRate(BinaryConvolutionCodeRate FEC);
        int put_Modulation(ModulationType Modulation);
        int put_OuterFEC(FECMethod FEC);
        int put_OuterFECRate(BinaryConvolutionCodeRate FEC);
        int put_SymbolRate(int Rate);
    }

    public interface IATSCLocator : ILocator
    {
        int put_PhysicalChannel(int PhysicalChannel);
        int put_TSID(int TSID);
    }

    public interface ITuningSpace
    {
        int put_UniqueName(string Name);
        int put_FriendlyName(string Name);
        int put__NetworkType(Guid NetworkTypeGuid);
        int put_DefaultLocator(ILocator LocatorVal);
    }

    public interface IDVBTuningSpace : ITuningSpace
    {
        int put_SystemType(DVBSystemType SysType);
    }

    public interface IDVBSTuningSpace : IDVBTuningSpace
    {
    }

    public interface IATSCTuningSpace : ITuningSpace
    {
        int put_MaxChannel(int MaxChannelVal);
        int put_MaxMinorChannel(int MaxMinorChannelVal);
        int put_MinChannel(int MinChannelVal);
        int put_MinMinorChannel(int MinMinorChannelVal);
        int put_MinPhysicalChannel(int MinPhysicalChannelVal);
        int put_InputType(TunerInputType InputTypeVal);
    }

    public class DVBTNetworkProvider
    {
    }

    public class DVBSNetworkProvider
    {
    }

    public class DVBCNetworkProvider
    {
    }

    public class DVBTLocator : ILocator
    {
        public int CarrierFrequency;
        public FECMethod InnerFEC;
        public BinaryConvolutionCodeRate InnerFECRate;
        public ModulationType Modulation;
        public FECMethod OuterFEC;
        public BinaryConvolutionCodeRate OuterFECRate;
        public int SymbolRate;

        public int put_CarrierFrequency(int Frequency)
        {
            CarrierFrequency = Frequency;
            return 0;
        }

        public int put_InnerFEC(FECMethod FEC)
        {
            InnerFEC = FEC;
            return 0;
        }

        public int put_InnerFECRate(BinaryConvolutionCodeRate FEC)
        {
            InnerFECRate = FEC;
            return 0;
        }

        public int put_Modulation(ModulationType Modulation)
        {
            this.Modulation = Modulation;
            return 0;
        }

        public int put_OuterFEC(FECMethod FEC)
        {
            OuterFEC = FEC;
            return 0;
        }

        public int put_OuterFECRate(BinaryConvolutionCodeRate FEC)
        {
            OuterFECRate = FEC;
            return 0;
        }

        public int put_SymbolRate(int Rate)
        {
            SymbolRate = Rate;
            return 0;
        }
    }

    public class DVBCLocator : DVBTLocator
    {
    }

    public class DVBSLocator : DVBTLocator
    {
    }

    public class ATSCLocator : DVBTLocator, IATSCLocator
    {
        public int PhysicalChannel;
        public int TSID;

        public int put_PhysicalChannel(int PhysicalChannel)
        {
            this.PhysicalChannel = PhysicalChannel;
            return 0;
        }

        public int put_TSID(int TSID)
        {
            this.TSID = TSID;
            return 0;
        }
    }

    public class DVBTuningSpace : IDVBTuningSpace
    {
        public string UniqueName;
        public string FriendlyName;
        public Guid NetworkType;
        public ILocator DefaultLocator;
        public DVBSystemType SystemType;

        public int put_UniqueName(string Name)
        {
            UniqueName = Name;
            return 0;
        }

        public int put_FriendlyName(string Name)
        {
            FriendlyName = Name;
            return 0;
        }

        public int put__NetworkType(Guid NetworkTypeGuid)
        {
            NetworkType = NetworkTypeGuid;
            return 0;
        }

        public int put_DefaultLocator(ILocator LocatorVal)
        {
            DefaultLocator = LocatorVal;
            return 0;
        }

        public int put_SystemType(DVBSystemType SysType)
        {
            SystemType = SysType;
            return 0;
        }
    }

    public class DVBSTuningSpace : DVBTuningSpace, IDVBSTuningSpace
    {
    }

    public class ATSCTuningSpace : DVBTuningSpace, IATSCTuningSpace
    {
        public int MaxChannel;
        public int MaxMinorChannel;
        public int MinChannel;
        public int MinMinorChannel;
        public int MinPhysicalChannel;
        public TunerInputType InputType;

        public int put_MaxChannel(int MaxChannelVal)
        {
            MaxChannel = MaxChannelVal;
            return 0;
        }

        public int put_MaxMinorChannel(int MaxMinorChannelVal)
        {
            MaxMinorChannel = MaxMinorChannelVal;
            return 0;
        }

        public int put_MinChannel(int MinChannelVal)
        {
            MinChannel = MinChannelVal;
            return 0;
        }

        public int put_MinMinorChannel(int MinMinorChannelVal)
        {
            MinMinorChannel = MinMinorChannelVal;
            return 0;
        }

        public int put_MinPhysicalChannel(int MinPhysicalChannelVal)
        {
            MinPhysicalChannel = MinPhysicalChannelVal;
            return 0;
        }

        public int put_InputType(TunerInputType InputTypeVal)
        {
            InputType = InputTypeVal;
            return 0;
        }
    }
}
