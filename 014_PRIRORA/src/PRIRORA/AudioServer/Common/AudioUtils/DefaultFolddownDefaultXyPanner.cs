using PRIRORA.UtilsLib;
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AudioServer.Common.AudioUtils
{
    /// <summary>
    /// Singleton that provides a default/useful XyPanner instance implementing IGainProvider
    /// for use i.e. by AudioChannelInstances: that have no user-configurable pan matrix and
    /// simply wish to use default format folddown and format matching functionality.
    /// Panner is instantiated on first call to pan gain: panner is loaded with params as in
    /// XyPanner.DefaultPannerFolddownParams.
    /// </summary>
    public class DefaultFolddownDefaultXyPanner : Singleton<DefaultFolddownDefaultXyPanner>, IDefaultXyPanner
    {
        /// <summary>
        /// The folddown parameters are shared with XyPanner.DefaultPannerFolddownParams, so changes
        /// to those reach this panner's gains.
        /// </summary>
        private readonly DefaultXyPannerLogic m_defaultXyPannerLogic;

        /// <summary>
        /// Creates instance with all the defaults in place
        /// </summary>
        public DefaultFolddownDefaultXyPanner()
        {
            m_defaultXyPannerLogic = new DefaultXyPannerLogic(XyPanner.DefaultPannerFolddownParams);
        }

        /// <summary>
        /// The event is forwarded, so subscribers are attached to the inner logic object and fire
        /// when the shared folddown parameters are applied.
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
            // Each call goes to a panner cached per source component, which is created on first
            // use.
            return m_defaultXyPannerLogic.GetGain(sourceFormatComponent, destFormatComponent);
        }
    }
}
