using PRIRORA.UtilsLib;
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AudioServer.Common.AudioUtils
{
    /// <summary>
    /// Singleton that provides a default/useful XyPanner instance implementing IGainProvider for
    /// use i.e. by AudioChannelInstances: that have no user-configurable pan matrix and simply
    /// wish to use default format folddown and format matching functionality.
    /// Panner is instantiated on first call to pan gain: panner is loaded with its own
    /// XyPannerFolddownParams
    /// </summary>
    public class FixedFolddownDefaultXyPanner : Singleton<FixedFolddownDefaultXyPanner>, IDefaultXyPanner
    {
        private readonly DefaultXyPannerLogic m_defaultXyPannerLogic;

        /// <summary>
        /// Creates instance
        /// </summary>
        public FixedFolddownDefaultXyPanner()
        {
            // Use a separate parameters instance, so that it can be changed at run-time with no
            // effect outside of this panner instance.
            var xyPannerFolddownParams = new XyPannerFolddownParams();
            // Run-time changes to these parameters affect only this panner and the routes built
            // from it.
            m_defaultXyPannerLogic = new DefaultXyPannerLogic(xyPannerFolddownParams);
        }

        /// <summary>
        /// The event fires when this instance's private parameters are applied, which is what
        /// clears the cached routes.
        /// </summary>
        public event EventHandler DefaultGainsChanged
        {
            add => m_defaultXyPannerLogic.DefaultGainsChanged += value;
            remove => m_defaultXyPannerLogic.DefaultGainsChanged -= value;
        }

        /// <summary>
        /// Gets the panning gain for sourceFormatComponent panned onto destFormatComponent
        /// </summary>
        /// <param name="sourceFormatComponent">Source/input channel component</param>
        /// <param name="destFormatComponent">Destination/output channel component</param>
        /// <returns>Gain factor of source onto destination, considering all internal
        /// XyPanner parameters, and format matching PanParameters etc)</returns>
        public double GetGain(FormatComponent sourceFormatComponent, FormatComponent destFormatComponent)
        {
            return m_defaultXyPannerLogic.GetGain(sourceFormatComponent, destFormatComponent);
        }
    }
}
