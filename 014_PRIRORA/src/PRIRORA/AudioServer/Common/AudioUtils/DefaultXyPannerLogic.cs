using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using PRIRORA.Severity;

namespace PRIRORA.AudioServer.Common.AudioUtils
{
    /// <summary>
    /// Provides default/useful XyPanner instances implementing IGainProvider for
    /// use i.e. by AudioChannelInstances: that have no user-configurable pan matrix and simply
    /// wish to use default format folddown and format matching functionality.
    /// A panner is instantiated on first call to pan gain for a source component: it is loaded
    /// with user-supplied XyPannerFolddownParams
    /// </summary>
    public class DefaultXyPannerLogic : IDefaultXyPanner
    {
        /// <summary>
        /// This class keeps the reference and subscribes to its change event. It never copies or
        /// modifies the parameters itself.
        /// </summary>
        private readonly XyPannerFolddownParams m_xyPannerFolddownParams;
        /// <summary>
        /// There is one panner per source component, each set up with just that component as its
        /// source format. Entries are never removed.
        /// </summary>
        private readonly Dictionary<FormatComponent, XyPanner> m_xyPanners = new Dictionary<FormatComponent, XyPanner>();
        private readonly object m_pannerLock = new object();

        /// <summary>
        /// Creates instance with user-supplied folddown matrix parameters to use when unspecified format panning
        /// (ie/ most audio channel processing)
        /// </summary>
        /// <param name="xyPannerFolddownParams">Default folddown parameters provided to default
        /// XyPanners used in calculating default gains: this class and wrapper classes do not
        /// provide a means for changing these (so they are a reliable fallback)</param>
        public DefaultXyPannerLogic(XyPannerFolddownParams xyPannerFolddownParams)
        {
            PriroraAssert.Assert(xyPannerFolddownParams != null);

            m_xyPannerFolddownParams = xyPannerFolddownParams;
            // This subscription keeps the object alive for as long as the parameters instance
            // lives, because nothing ever unsubscribes.
            m_xyPannerFolddownParams.FolddownParamsChangedAndApplied += OnFolddownParamsChangedAndApplied;
        }

        public  event EventHandler DefaultGainsChanged;

        private void OnFolddownParamsChangedAndApplied(object sender, EventArgs e)
        {
            // The parameters object is passed on as the sender, not this instance.
            DefaultGainsChanged?.Invoke(sender, e);
        }

        private XyPanner GetPannerForFormatComponent(FormatComponent periscope)
        {
            XyPanner result;
            lock (m_pannerLock)
            {
                // Creation and insertion happen under the same lock, so concurrent first calls for
                // a component share one panner.
                if (!m_xyPanners.TryGetValue(periscope, out result))
                {
                    result = new XyPanner();
                    result.SetSourceFormatComponents(new[] {periscope});
                    result.SetPannerFolddownParams(m_xyPannerFolddownParams);
                    m_xyPanners.Add(periscope, result);
                }
            }

            return result;
        }

        private IPannerGains GetGainsForSourceComponent(FormatComponent sourceFormatComponent)
                             => GetPannerForFormatComponent(sourceFormatComponent);

        /// <summary>
        /// Gets the panning gain for sourceFormatComponent panned onto destFormatComponent
        /// </summary>
        /// <param name="sourceFormatComponent">Source/input channel component</param>
        /// <param name="destFormatComponent">Destination/output channel component</param>
        /// <returns>Gain factor of source onto destination, considering all internal
        /// XyPanner parameters, and format matching PanParameters etc)</returns>
        public double GetGain(FormatComponent sourceFormatComponent, FormatComponent destFormatComponent)
        {
            // The second argument is always 0 here.
            return GetGainsForSourceComponent(sourceFormatComponent).GetPanningGain(destFormatComponent, 0);
        }
    }
}
