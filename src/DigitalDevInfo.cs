/*
 * Holds a digital device's source and receiver filter names, their paths and a numeric source
 * type.
 */
namespace DeviceInfo
{
    public class DigitalDevInfo
    {
        public string SourceFilter;
        public string SourcePath;			// filter Path
        public string ReceiverFilter;
        public string ReceiverPath;
        public int SourceType;

        /// <summary>
        /// ReceiverFilter and both paths remain null here.
        /// </summary>
        public DigitalDevInfo()
        {
            SourceFilter = "";
            SourceType = 0;
        }

        ~DigitalDevInfo()
        {
        }
    }
}
