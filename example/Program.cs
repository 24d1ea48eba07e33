/*
 * Detects cards through DevInfo, sizes an array from TotalDeviceCount and prints every card with
 * its digital and analog tuners. getDevInfo receives that array by ref and fills it.
 */
using System;
using System.Collections.Generic;

namespace DeviceInfo
{
    /// <summary>
    /// Detects the supported TV cards and prints what DevInfo learnt of each. With the argument
    /// "redetect" the cards are probed again instead of read from Device.res.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // Only a single argument spelled exactly "redetect" sets this. Any other argument, a
            // different case or a second argument leaves it false.
            bool reDetect = args.Length == 1 && args[0] == "redetect";
            DevInfo devInfo = new DevInfo(reDetect);
            // There is one entry per card. With no cards the array is empty, and only "0 card(s)"
            // is printed.
            DevInformation[] info = new DevInformation[devInfo.TotalDeviceCount];
            for (int i = 0; i < info.Length; i++)
            {
                info[i].DigitalInfo = new List<DigitalDevInfo>();
                info[i].AnalogInfo = new List<AnalogDevInfo>();
            }
            devInfo.getDevInfo(ref info);

            Console.WriteLine("{0} card(s)", info.Length);
            foreach (DevInformation dev in info)
            {
                // Model is cast to DeviceModel, so a defined value prints as its member name and
                // any other value prints as its number.
                Console.WriteLine("{0}: {1}, model {2}, ExtraDev {3}, LineIn {4}, HardwareEncoder {5}, RDS {6}",
                    dev.ID, dev.DevName, (DeviceModel)dev.Model, dev.ExtraDev, dev.LineIn, dev.HardwareEncoder, dev.RDS);
                foreach (DigitalDevInfo digital in dev.DigitalInfo)
                {
                    // The same cast to TVSourceType prints the source type by name where the enum
                    // defines it.
                    Console.WriteLine("  digital: source \"{0}\", receiver \"{1}\", {2}",
                        digital.SourceFilter, digital.ReceiverFilter, (TVSourceType)digital.SourceType);
                }
                foreach (AnalogDevInfo analog in dev.AnalogInfo)
                {
                    Console.WriteLine("  analog: crossbar \"{0}\", tuner \"{1}\", TV audio \"{2}\", capture \"{3}\", audio capture \"{4}\"",
                        analog.CrossbarFilter, analog.TVTunerFilter, analog.TVAudioFilter, analog.CaptureFilter, analog.AudioCapture);
                    Console.WriteLine("    inputs: FM {0}, MultiLanguage {1}, Composite {2}, SPDIF {3}, SVideo {4}, Ypbpr {5}, MIC {6}",
                        analog.FM, analog.MultiLanguage, analog.Composite, analog.SPDIF, analog.SVideo, analog.Ypbpr, analog.MIC);
                }
            }
        }
    }
}
