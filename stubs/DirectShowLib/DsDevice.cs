// Stand-in for DirectShow and the capture cards: the filters of each category come from the
// device list file named by the environment variable DSHOW_DEVICES, one filter a line:
// Category|Friendly name|Device path|attributes (from=, modes=, audio=, pins=).
using System;
using System.Collections.Generic;
using System.IO;

namespace DirectShowLib
{
    public static class FilterCategory
    {
        public static readonly Guid AMKSCrossbar = new Guid("a799a801-a46d-11d0-a18c-00a02401dcd4");
        public static readonly Guid AMKSCapture = new Guid("65e8773d-8f56-11d0-a3b9-00a0c9223196");
        public static readonly Guid AMKSTVAudio = new Guid("a799a802-a46d-11d0-a18c-00a02401dcd4");
        public static readonly Guid AMKSTVTuner = new Guid("a799a800-a46d-11d0-a18c-00a02401dcd4");
        public static readonly Guid VideoInputDevice = new Guid("860bb310-5d01-11d0-bd3b-00a0c911ce86");
        public static readonly Guid BDASourceFiltersCategory = new Guid("71985f48-1ca1-11d3-9cc8-00c04f7971e0");
        public static readonly Guid BDAReceiverComponentsCategory = new Guid("fd0a5af4-b41d-11d2-9c95-00c04f7971e0");
        public static readonly Guid BDANetworkProvidersCategory = new Guid("71985f4b-1ca1-11d3-9cc8-00c04f7971e0");
    }

    public interface IMoniker
    {
        void BindToObject(object pbc, object pmkToLeft, ref Guid riidResult, out object ppvResult);
    }

    public class DsDevice : IMoniker
    {
        private readonly Filter _filter;

        private DsDevice(Filter filter)
        {
            _filter = filter;
        }

        public string Name
        {
            get { return _filter.Name; }
        }

        public string DevicePath
        {
            get { return _filter.DevicePath; }
        }

        public IMoniker Mon
        {
            get { return this; }
        }

        /// <summary>
        /// The filter is handed back whatever interface riid asks for, and the bind context is
        /// ignored. A real moniker fails when the object lacks the interface asked for.
        /// </summary>
        public void BindToObject(object pbc, object pmkToLeft, ref Guid riidResult, out object ppvResult)
        {
            ppvResult = _filter;
        }

        public static DsDevice[] GetDevicesOfCat(Guid category)
        {
            List<DsDevice> devices = new List<DsDevice>();
            string file = Environment.GetEnvironmentVariable("DSHOW_DEVICES");
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return devices.ToArray();
            }

            foreach (string line in File.ReadAllLines(file))
            {
                string text = line.Trim();
                if (text == "" || text.StartsWith("#"))
                {
                    continue;
                }
                string[] parts = text.Split('|');
                System.Reflection.FieldInfo field = typeof(FilterCategory).GetField(parts[0].Trim());
                if (field != null && (Guid)field.GetValue(null) == category)
                {
                    devices.Add(new DsDevice(new Filter(parts)));
                }
            }
            return devices.ToArray();
        }
    }
}
