// Stand-in for DirectShow and the capture cards: a filter graph that connects two filters where
// the device list says that the one feeds the other, a network provider only once it has its
// tuning space.
using System;
using System.Collections.Generic;

namespace DirectShowLib
{
    public interface IMediaControl
    {
    }

    public interface IGraphBuilder
    {
        int AddFilter(IBaseFilter pFilter, string pName);
        int RemoveFilter(IBaseFilter pFilter);
        int Connect(IPin ppinOut, IPin ppinIn);
    }

    public interface ICaptureGraphBuilder2
    {
        int SetFiltergraph(IGraphBuilder pfg);
        int FindInterface(Guid? pCategory, Guid? pType, IBaseFilter pbf, Guid riid, out object ppint);
    }

    public class FilterGraph : IGraphBuilder, IMediaControl
    {
        private readonly List<IBaseFilter> _filters = new List<IBaseFilter>();

        public int AddFilter(IBaseFilter pFilter, string pName)
        {
            if (pFilter == null)
            {
                return Filter.E_POINTER;
            }
            _filters.Add(pFilter);
            return 0;
        }

        public int RemoveFilter(IBaseFilter pFilter)
        {
            _filters.Remove(pFilter);
            return 0;
        }

        /// <summary>
        /// Whether two filters connect depends only on the input filter's from= list, and the
        /// connection is not recorded. The filters need not have been added to this graph, whereas
        /// the real call negotiates a media type and joins the pins.
        /// </summary>
        public int Connect(IPin ppinOut, IPin ppinIn)
        {
            Pin output = ppinOut as Pin;
            Pin input = ppinIn as Pin;
            if (output == null || input == null)
            {
                return Filter.E_POINTER;
            }
            // A network provider builds no graph until it has been given its tuning space.
            if (output.Owner.Category == "BDANetworkProvidersCategory" && output.Owner.TuningSpace == null)
            {
                return Filter.VFW_E_CANNOT_CONNECT;
            }
            return Array.IndexOf(input.Owner.Attribute("from"), output.Owner.Name) >= 0 ? 0 : Filter.VFW_E_CANNOT_CONNECT;
        }
    }

    public class CaptureGraphBuilder2 : ICaptureGraphBuilder2
    {
        private IGraphBuilder _graph;

        public int SetFiltergraph(IGraphBuilder pfg)
        {
            _graph = pfg;
            return 0;
        }

        /// <summary>
        /// Category and type are ignored, and the filter itself answers for three categories only.
        /// The real builder also searches the filters upstream and downstream of pbf.
        /// </summary>
        public int FindInterface(Guid? pCategory, Guid? pType, IBaseFilter pbf, Guid riid, out object ppint)
        {
            Filter filter = pbf as Filter;
            ppint = null;
            if (filter != null && ((filter.Category == "AMKSTVTuner" && riid == typeof(IAMTVTuner).GUID)
                || (filter.Category == "AMKSTVAudio" && riid == typeof(IAMTVAudio).GUID)
                || (filter.Category == "AMKSCrossbar" && riid == typeof(IAMCrossbar).GUID)))
            {
                ppint = filter;
                return 0;
            }
            return Filter.E_NOINTERFACE;
        }
    }
}
