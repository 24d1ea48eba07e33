/*
 * Lays out capture filters through InstalledSystem, runs detection with or without probing, and
 * checks the card IDs found, each card's Describe string and the Device.res file left behind.
 * xUnit creates a fresh instance of this class for each test, so every test starts from its own
 * InstalledSystem, released in Dispose. Several tests detect twice and change Device.res,
 * OEMDev.res or the filter list in between. The second result then shows whether the file or a new
 * probe described the card.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace DeviceInfo.Tests
{
    public class DevInfoTests : IDisposable
    {
        /// <summary>
        /// This is the key the hybrid card is expected under. Its last part is the value
        /// AddHybridCard passes to PciPath, in lower case.
        /// </summary>
        private const string Hybrid = "1131,7160,020417de";
        /// <summary>
        /// This is the key expected for the USB stick, made from the two values AddUsbStick passes
        /// to UsbPath.
        /// </summary>
        private const string Stick = "eb1a,2871";
        private readonly InstalledSystem _system = new InstalledSystem();

        public void Dispose()
        {
            _system.Dispose();
        }

        /// <summary>
        /// The digital and analog filters share one device path, and the tests expect them to
        /// become the single card keyed Hybrid. The analog inputs and modes here produce the FM,
        /// MultiLanguage, Composite, SVideo and MIC support seen in the Device.res assertion.
        /// </summary>
        private void AddHybridCard()
        {
            string path = InstalledSystem.PciPath("020417de", "4&2a1b4c11&0&00e0");
            _system.AddDigital("PCI Hybrid DVB-T", path, InstalledSystem.DVBT);
            _system.AddAnalog("PCI Hybrid", path, "Video_Tuner,Video_Composite,Video_SVideo,Audio_Tuner,Audio_Mic", "TV,FMRadio", "Mono,Stereo,LangB");
        }

        // The source's name says no type, so only the graph probe finds DVB-C.
        private void AddUsbStick()
        {
            _system.AddDigital("USB BDA", InstalledSystem.UsbPath("eb1a", "2871", "5&1c2e4d6f&0&2"), InstalledSystem.DVBC);
        }

        [Fact]
        public void DetectionCountsEachSupportedCardOnce()
        {
            AddHybridCard();
            _system.AddDigital("PCI DVB-T", InstalledSystem.PciPath("00011131", "4&3b&0&00e8"), InstalledSystem.DVBT);
            _system.AddDigital("PCI Other DVB-T", InstalledSystem.PciPath("88020070", "4&4c&0&00f0"), InstalledSystem.DVBT);
            foreach (string vid in new string[] { "1b80", "eb1a", "187f", "3344", "1f71", "1234" })
            {
                _system.Add("BDASourceFiltersCategory", "USB DVB-T " + vid, InstalledSystem.UsbPath(vid, "0001", "5&" + vid + "&0&1"));
            }
            // A source of a listed vendor that no network provider connects to has no type.
            _system.Add("BDASourceFiltersCategory", "USB BDA Tuner", InstalledSystem.UsbPath("eb1a", "0002", "5&9&0&3"));

            // The hybrid card's digital and analog filters yield one key between them, not two.
            Dictionary<string, DevInformation> cards = _system.Detect(true);

            // The PCI card made with 88020070, vendor 1234 and the second eb1a source are not
            // expected, so the test treats them as unsupported or untyped. Both key lists are
            // sorted, so detection order does not matter.
            string[] expected = { Hybrid, "1131,7160,00011131", "1b80,0001", "eb1a,0001", "187f,0001", "3344,0001", "1f71,0001" };
            Assert.Equal(expected.OrderBy(id => id), cards.Keys.OrderBy(id => id));
        }

        [Fact]
        public void RedetectDescribesTunersAndWritesDeviceRes()
        {
            AddHybridCard();
            // The receiver lists no source that feeds it, so it does not connect.
            _system.Add("BDASourceFiltersCategory", "USB BDA Tuner", InstalledSystem.UsbPath("eb1a", "2871", "5&1c2e4d6f&0&2"), "from=" + InstalledSystem.DVBC);
            _system.Add("BDAReceiverComponentsCategory", "USB BDA Capture", InstalledSystem.UsbPath("eb1a", "2871", "5&1c2e4d6f&0&2"));
            // Its name says no type either: only the ATSC provider, given its tuning space, connects.
            _system.Add("BDASourceFiltersCategory", "USB BDA Source", InstalledSystem.UsbPath("187f", "0202", "5&2b&0&6"), "from=" + InstalledSystem.ATSC);
            string dual = InstalledSystem.UsbPath("1f71", "0300", "5&7&0&5");
            _system.AddDigital("USB Dual DVB-T A", dual, InstalledSystem.DVBT);
            _system.AddDigital("USB Dual DVB-T B", dual, InstalledSystem.DVBT);

            Dictionary<string, DevInformation> cards = _system.Detect(true);

            // Describe puts the name and model first, then the flags, then each digital tuner as
            // source, receiver and source type, then each analog tuner. The analog part shows the
            // crossbar name, then seven input flags in the order Program.cs prints them.
            Assert.Equal("Hybrid Device|1|FalseFalseFalseFalse|PCI Hybrid DVB-T Tuner,PCI Hybrid DVB-T Capture,1|PCI Hybrid Crossbar,TrueTrueTrueFalseTrueFalseTrue",
                InstalledSystem.Describe(cards[Hybrid]));
            // The empty middle field is the receiver, which did not connect. The stick still keeps
            // the default name and model 0.
            Assert.Equal("Digital Device|0|FalseFalseFalseFalse|USB BDA Tuner,,6", InstalledSystem.Describe(cards[Stick]));
            Assert.Equal("Digital Device|0|FalseFalseFalseFalse|USB BDA Source,,3", InstalledSystem.Describe(cards["187f,0202"]));
            // Two digital sources on one device path give one card with model 2 and two digital
            // entries.
            Assert.Equal("Dual Device|2|FalseFalseFalseFalse|USB Dual DVB-T A Tuner,USB Dual DVB-T A Capture,1|USB Dual DVB-T B Tuner,USB Dual DVB-T B Capture,1",
                InstalledSystem.Describe(cards["1f71,0300"]));
            string[] res = File.ReadAllLines(_system.DeviceRes);
            // The section header is the card key in upper case, and the first tuner's keys end in
            // 0. The first eight lines belong to the hybrid card, so it is written first.
            Assert.Equal(new string[] { "[1131,7160,020417DE]", "Name=Hybrid Device", "Model=1", "SourceType0=1", "Support0=,FM,MultiLanguage,Composite,SVideo,MIC", "LineIn=False", "HardwareEncoder=False", "RDS=False" },
                res.Take(8));
            // A second tuner of a card is written with index 1.
            Assert.Contains("SourceType1=1", res);

            // Probed again with Device.res in place, each card starts from its own tuner counts.
            Assert.Equal("Digital Device|0|FalseFalseFalseFalse|USB BDA Tuner,,6", InstalledSystem.Describe(_system.Detect(true)[Stick]));
        }

        [Fact]
        public void DeviceResDescribesCardsWithoutProbing()
        {
            AddHybridCard();
            AddUsbStick();
            Dictionary<string, DevInformation> detected = _system.Detect(true);
            // Probing again would now find no FM and no inputs.
            _system.Devices.RemoveAll(line => line.StartsWith("AMKS"));
            _system.AddAnalog("PCI Hybrid", InstalledSystem.PciPath("020417de", "4&2a1b4c11&0&00e0"), "Video_Tuner", "TV", "Mono");

            Dictionary<string, DevInformation> cached = _system.Detect(false);

            Assert.Equal(InstalledSystem.Describe(detected[Hybrid]), InstalledSystem.Describe(cached[Hybrid]));
            Assert.Equal(InstalledSystem.Describe(detected[Stick]), InstalledSystem.Describe(cached[Stick]));

            // The spaces around '=' and the trailing blank are added on purpose, to show that the
            // name read back from Device.res is trimmed.
            File.WriteAllText(_system.DeviceRes, File.ReadAllText(_system.DeviceRes).Replace("Name=Hybrid Device", "Name = Living Room TV "));
            Assert.Equal("Living Room TV", _system.Detect(false)[Hybrid].DevName);
        }

        [Fact]
        public void UnreadableModelAndLineInFallBackAndAreWrittenAgain()
        {
            AddHybridCard();
            _system.Detect(true);
            // Neither value parses, as an int and as a bool respectively.
            File.WriteAllText(_system.DeviceRes, File.ReadAllText(_system.DeviceRes).Replace("Model=1", "Model=one").Replace("LineIn=False", "LineIn=yes"));

            DevInformation card = _system.Detect(false)[Hybrid];

            // The unreadable Model gives 1, the hybrid card's probed model.
            Assert.Equal(1, card.Model);
            Assert.False(card.LineIn);
            string[] res = File.ReadAllLines(_system.DeviceRes);
            // Exactly one Model line remains, so the corrected value replaced the bad one in place
            // instead of being added.
            Assert.Single(res, line => line.StartsWith("Model="));
            Assert.Contains("Model=1", res);
            Assert.Contains("LineIn=False", res);
        }

        [Fact]
        public void OemCardIsDescribedFromOemDevRes()
        {
            // ISDB-T is what no network provider probe can tell; the card's receiver is not the
            // last one listed.
            _system.AddDigital("OEM BDA", InstalledSystem.PciPath("d9391461", "4&5b6c7d8e&0&00f0"), InstalledSystem.DVBT);
            AddUsbStick();
            // The OEMDev.res section is in upper case, while the card key asserted below is in
            // lower case.
            _system.Write("OEMDev.res", "[1131,7160,D9391461]\nName=OEM ISDB-T Card\nModel=0\nSourceType0=4\nLineIn=True\nRDS=True\n");

            Dictionary<string, DevInformation> cards = _system.Detect(false);

            // The name, the model, the flags and source type 4 all come from OEMDev.res, while the
            // tuner names come from the filters.
            Assert.Equal("OEM ISDB-T Card|0|TrueFalseTrueTrue|OEM BDA Tuner,OEM BDA Capture,4", InstalledSystem.Describe(cards["1131,7160,d9391461"]));
            Assert.False(cards[Stick].ExtraDev);
            // A card described by OEMDev.res is not written to Device.res.
            Assert.DoesNotContain("D9391461", File.ReadAllText(_system.DeviceRes));

            // OEMDev.res leaves out the card's analog side, so it is probed; the stick after it is
            // still read from Device.res.
            _system.AddAnalog("OEM", InstalledSystem.PciPath("d9391461", "4&5b6c7d8e&0&00f0"), "Video_Tuner", "TV", "Mono");
            _system.Write("OEMDev.res", "[1131,7160,D9391461]\nModel=1\nSourceType0=4\n");
            File.WriteAllText(_system.DeviceRes, File.ReadAllText(_system.DeviceRes).Replace("Name=Digital Device", "Name=Kitchen TV"));
            // The stick's renamed entry is read back from Device.res, so probing the OEM card's
            // analog side did not make the cards after it be probed.
            Assert.Equal("Kitchen TV", _system.Detect(false)[Stick].DevName);
        }

        [Fact]
        public void InactiveCardIsLeftOut()
        {
            AddHybridCard();
            AddUsbStick();
            _system.Add("BDASourceFiltersCategory", "USB DVB-T Stick", InstalledSystem.UsbPath("1b80", "d393", "5&3a&0&4"), "from=" + InstalledSystem.DVBT);
            // Count says 2, but only entry 1 is given. The test expects the stick named there to
            // be dropped and nothing else.
            _system.Write("UnActDev.res", "[UnActDev]\nCount=2\n1=1b80,d393\n");

            Dictionary<string, DevInformation> cards = _system.Detect(true);

            // The 1b80,d393 stick would otherwise have been found as DVB-T, since its source
            // connects from that provider.
            Assert.Equal(new string[] { Hybrid, Stick }, cards.Keys.OrderBy(id => id));
        }
    }
}
