/*
 * Holds the description of one analog capture device as public fields: paired filter names and
 * paths, plus flags for the inputs it offers.
 */
namespace DeviceInfo
{
    public class AnalogDevInfo
    {
        public string TVAudioFilter;		// tv audio filter
        public string TVAudioPath;			// tv audio filter path
        public string CrossbarFilter;		// crossbar filter
        public string CrossbarPath;			// crossbar filter path
        public string TVTunerFilter;
        public string TVTunerPath;
        public string CaptureFilter;
        public string CapturePath;
        public string AudioCapture;
        public string AudioCapturePath;

        public bool FM;						// has fm radio
        public bool MultiLanguage;
        public bool Composite;
        public bool SPDIF;
        public bool SVideo;
        public bool Ypbpr;
        public bool MIC;

        /// <summary>
        /// Only the five filter-name fields start as empty strings; the path fields stay null and
        /// the flags false until a caller fills them.
        /// </summary>
        public AnalogDevInfo()
        {
            TVAudioFilter = "";
            CrossbarFilter = "";
            TVTunerFilter = "";
            CaptureFilter = "";
            AudioCapture = "";
        }

        ~AnalogDevInfo()
        {
        }
    }
}
