// Stand-in for DirectShow and the capture cards: one capture card filter, answering from the
// attributes that its line in the device list gives.
using System;
using System.Collections.Generic;
using DirectShowLib.BDA;

namespace DirectShowLib
{
    public interface IBaseFilter
    {
    }

    public interface IPin
    {
    }

    public enum PinDirection
    {
        Input,
        Output
    }

    [Flags]
    public enum AMTunerModeType
    {
        Default = 0,
        TV = 0x1,
        FMRadio = 0x2
    }

    [Flags]
    public enum TVAudioMode
    {
        Mono = 0x1,
        Stereo = 0x2,
        LangA = 0x10,
        LangB = 0x20,
        LangC = 0x40
    }

    public enum PhysicalConnectorType
    {
        Video_Tuner = 1,
        Video_Composite,
        Video_SVideo,
        Video_RGB,
        Video_YRYBY,
        Audio_Tuner = 0x1000,
        Audio_Line,
        Audio_Mic,
        Audio_AESDigital,
        Audio_SPDIFDigital
    }

    public interface IAMTVTuner
    {
        int GetAvailableModes(out AMTunerModeType plModes);
    }

    public interface IAMTVAudio
    {
        int GetHardwareSupportedTVAudioModes(out TVAudioMode plModes);
    }

    public interface IAMCrossbar
    {
        int get_PinCounts(out int OutputPinCount, out int InputPinCount);
        int get_CrossbarPinInfo(bool IsInputPin, int PinIndex, out int PinIndexRelated, out PhysicalConnectorType PhysicalType);
        int CanRoute(int OutputPinIndex, int InputPinIndex);
    }

    public static class DsFindPin
    {
        /// <summary>
        /// Only index 0 yields a pin, and each filter has a single pin in each direction.
        /// DirectShowLib's DsFindPin counts through all of the filter's pins in that direction.
        /// </summary>
        public static IPin ByDirection(IBaseFilter vSource, PinDirection vDir, int iIndex)
        {
            Filter filter = vSource as Filter;
            if (filter == null || iIndex != 0)
            {
                return null;
            }
            return vDir == PinDirection.Input ? filter.InputPin : filter.OutputPin;
        }
    }

    internal class Pin : IPin
    {
        public readonly Filter Owner;

        public Pin(Filter owner)
        {
            Owner = owner;
        }
    }

    internal class Filter : IBaseFilter, IAMTVTuner, IAMTVAudio, IAMCrossbar, ITuner
    {
        public const int S_FALSE = 1;
        public const int E_NOINTERFACE = unchecked((int)0x80004002);
        public const int E_POINTER = unchecked((int)0x80004003);
        public const int E_INVALIDARG = unchecked((int)0x80070057);
        public const int VFW_E_CANNOT_CONNECT = unchecked((int)0x80040217);

        public readonly string Category;
        public readonly string Name;
        public readonly string DevicePath;
        public readonly Pin InputPin;
        public readonly Pin OutputPin;
        private readonly Dictionary<string, string[]> _attributes = new Dictionary<string, string[]>();
        public ITuningSpace TuningSpace;

        public Filter(string[] parts)
        {
            Category = parts[0].Trim();
            Name = parts.Length > 1 ? parts[1].Trim() : "";
            DevicePath = parts.Length > 2 ? parts[2].Trim() : "";
            if (parts.Length > 3)
            {
                foreach (string pair in parts[3].Split(';'))
                {
                    int i = pair.IndexOf('=');
                    if (i > 0)
                    {
                        _attributes[pair.Substring(0, i).Trim()] = Array.ConvertAll(pair.Substring(i + 1).Split(','), s => s.Trim());
                    }
                }
            }
            InputPin = new Pin(this);
            OutputPin = new Pin(this);
        }

        public string[] Attribute(string name)
        {
            string[] values;
            return _attributes.TryGetValue(name, out values) ? values : new string[0];
        }

        private T Flags<T>(string name)
        {
            int flags = 0;
            foreach (string value in Attribute(name))
            {
                flags |= (int)Enum.Parse(typeof(T), value);
            }
            return (T)(object)flags;
        }

        private PhysicalConnectorType InputType(int index)
        {
            return (PhysicalConnectorType)Enum.Parse(typeof(PhysicalConnectorType), Attribute("pins")[index]);
        }

        public int GetAvailableModes(out AMTunerModeType plModes)
        {
            plModes = Flags<AMTunerModeType>("modes");
            return 0;
        }

        public int GetHardwareSupportedTVAudioModes(out TVAudioMode plModes)
        {
            plModes = Flags<TVAudioMode>("audio");
            return 0;
        }

        // Outputs come first: 0 is the video output, 1 the audio output; then one input a pin.
        public int get_PinCounts(out int OutputPinCount, out int InputPinCount)
        {
            OutputPinCount = 2;
            InputPinCount = Attribute("pins").Length;
            return 0;
        }

        /// <summary>
        /// Output pins are refused with E_INVALIDARG, and PinIndexRelated is always -1. A real
        /// crossbar describes its output pins as well and names the related audio or video pin.
        /// </summary>
        public int get_CrossbarPinInfo(bool IsInputPin, int PinIndex, out int PinIndexRelated, out PhysicalConnectorType PhysicalType)
        {
            PinIndexRelated = -1;
            PhysicalType = 0;
            if (!IsInputPin || PinIndex < 0 || PinIndex >= Attribute("pins").Length)
            {
                return E_INVALIDARG;
            }
            PhysicalType = InputType(PinIndex);
            return 0;
        }

        /// <summary>
        /// Routing follows the connector kind alone: video inputs go to output 0 and audio inputs
        /// to output 1. A real crossbar answers from what its hardware can route.
        /// </summary>
        public int CanRoute(int OutputPinIndex, int InputPinIndex)
        {
            if (InputPinIndex < 0 || InputPinIndex >= Attribute("pins").Length)
            {
                return S_FALSE;
            }
            int output = InputType(InputPinIndex) >= PhysicalConnectorType.Audio_Tuner ? 1 : 0;
            return output == OutputPinIndex ? 0 : S_FALSE;
        }

        public int put_TuningSpace(ITuningSpace tuningSpace)
        {
            TuningSpace = tuningSpace;
            return 0;
        }
    }
}
