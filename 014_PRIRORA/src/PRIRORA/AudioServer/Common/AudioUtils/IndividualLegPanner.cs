using System.Diagnostics;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.Common.AudioUtils
{
    /// <summary>
    /// Panner that sets the left/right position of the left, centre and right source legs individually
    /// </summary>
    public class IndividualLegPanner : XyBasedPanner
    {
        private const double _DefaultLeftLegLeftRight = -1;
        public const double DefaultLeftLegLeftRight = _DefaultLeftLegLeftRight;

        private const double _DefaultCentreLegLeftRight = 0;
        public const double DefaultCentreLegLeftRight = _DefaultCentreLegLeftRight;

        private const double _DefaultRightLegLeftRight = 1;
        public const double DefaultRightLegLeftRight = _DefaultRightLegLeftRight;

        private const double _DefaultLfeGainFactor = 0;
        public const double DefaultLfeGainFactor = _DefaultLfeGainFactor;

        private double m_leftLegLeftRight = _DefaultLeftLegLeftRight;
        private double m_centreLegLeftRight = _DefaultCentreLegLeftRight;
        private double m_rightLegLeftRight = _DefaultRightLegLeftRight;
        private double m_lfeGainFactor = _DefaultLfeGainFactor;

        #region Calculated parameters: storage and properties
        /// <summary>
        /// Initializes a new instance of the <see cref="IndividualLegPanner"/> class,
        /// gains calculated based on the individual leg positions
        /// </summary>
        public IndividualLegPanner()
        {
            SetPannerFolddownParams(XyPanner.DefaultPannerFolddownParams);

            // These repeat the field initialisers: the left leg at -1, centre at 0, right at 1,
            // giving identity placement, and no LFE feed.
            m_leftLegLeftRight = -1;
            m_centreLegLeftRight = 0;
            m_rightLegLeftRight = 1;
            m_lfeGainFactor = 0;
        }
        #endregion Private data

        #region Helper functions
        private static readonly SeverityTraceSource s_tracer = new SeverityTraceSource("IndividualLegPanner");
        #endregion Helper functions

        #region Parameter setting
        /// <summary>
        /// Sets the panning parameters. These get stored and used to calculate all gains onto
        /// appropriate destination format components.
        /// </summary>
        /// <param name="leftLegLeftRight">- value between -1 and 1) Stereo left pan position</param>
        /// <param name="centreLegLeftRight">(value between -1 and 1) Stereo centre pan position</param>
        /// <param name="rightLegLeftRight">(value between -1 and 1) Stereo right pan position</param>
        /// <param name="lfeGainFactor">Gain factor applied onto LFE destinations</param>
        /// <returns>True if non-null parameters were passed in, and at least one of those
        /// represents a change in value from what was previously set</returns>
        public bool SetPanParameters(double? leftLegLeftRight = null, double? centreLegLeftRight = null,
            double? rightLegLeftRight = null, double? lfeGainFactor = null)
        {
        
            var changed = false;
            lock(m_lock)
            {
                // Null leaves a leg unchanged. The values are stored unclamped, even though -1 to
                // 1 is the documented range.
                if (leftLegLeftRight.HasValue && (m_leftLegLeftRight != leftLegLeftRight.Value))
                {
                    m_leftLegLeftRight= leftLegLeftRight.Value;
                    changed = true;
                }
                if (centreLegLeftRight.HasValue && (m_centreLegLeftRight != centreLegLeftRight.Value))
                {
                    m_centreLegLeftRight = centreLegLeftRight.Value;
                    changed = true;
                }
                if (rightLegLeftRight.HasValue && (m_rightLegLeftRight != rightLegLeftRight.Value))
                {
                    m_rightLegLeftRight = rightLegLeftRight.Value;
                    changed = true;
                }
                if (lfeGainFactor.HasValue && (m_lfeGainFactor != lfeGainFactor.Value))
                {
                    m_lfeGainFactor = lfeGainFactor.Value;
                    changed = true;
                }
            }

            if (changed)
            {
                InvalidateAllGains();
            }

            return changed;
        }
        #endregion Parameter setting

        #region Overrides
        /// <summary>
        /// Checks whether the given pan parameter affects pan gains to the given source and dest components
        /// </summary>
        /// <param name="panParameter">Pan parameter to check</param>
        /// <param name="sourceComponent">Source/input format component to check</param>
        /// <param name="destComponent">Destination/output format component to check</param>
        /// <returns>True if the pan parameter is supported for the given source and destination: for example,
        /// a leg's left/right position is only applicable to that source leg, onto a destination
        /// where left/right is active</returns>
        protected override bool ParameterIsActive(
            PanParameter panParameter, FormatComponent sourceComponent, FormatComponent destComponent)
        {
            var result = false;
            if (sourceComponent != null && destComponent != null)
            {
                var sourceCompInfo = GetComponentInfo(sourceComponent);
                var destCompInfo = GetComponentInfo(destComponent);

                switch (panParameter)
                {
                    case PanParameter.LeftLegLeftRight:
                        // Only a source at exactly X -1, 0 or 1 matches one of the three leg
                        // parameters.
                        result = (
                            (sourceComponent.ComponentType == FormatComponentType.Xyz) &&
                            (sourceComponent.XPos == -1) &&
                            destCompInfo.LeftRightActive);
                        break;
                    case PanParameter.CentreLegLeftRight:
                        result = (
                            (sourceComponent.ComponentType == FormatComponentType.Xyz) &&
                            (sourceComponent.XPos == 0) &&
                            destCompInfo.LeftRightActive);
                        break;
                    case PanParameter.RightLegLeftRight:
                        result = (
                            (sourceComponent.ComponentType == FormatComponentType.Xyz) &&
                            (sourceComponent.XPos == 1) &&
                            destCompInfo.LeftRightActive);
                        break;
                    // LFE gain applies only when the source format has no sub, onto a sub destination
                    case PanParameter.LfeGain:
                        result = (
                            !sourceCompInfo.FormatInfo.FormatContainsSub &&
                            (destComponent.ComponentType == FormatComponentType.Sub));
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Base class template function that does most of the work in GetPanGain()
        /// but calls this virtual function to actually calculate the gain
        /// </summary>
        /// <param name="sourceComponent">Source/input component</param>
        /// <param name="destComponent">Destination/output component</param>
        /// <returns>PanGain for sourceComponent panned onto destinationComponent</returns>
        protected override double CalculatePanGain(FormatComponent sourceComponent, FormatComponent destComponent)
        {
            double gain;
            if (sourceComponent == null || destComponent == null)
            {
                gain = 0;
            }
            else
            {
                var sourceCompType = sourceComponent.ComponentType;
                var destCompType = destComponent.ComponentType;
                var sourceCompInfo = GetComponentInfo(sourceComponent);

                if (sourceCompType == FormatComponentType.Xyz)
                {
                    if ((destCompType == FormatComponentType.Xyz))
                    {
                        gain = 1;
                    }
                    else if (destCompType == FormatComponentType.Sub)
                    {
                        if (sourceCompInfo.FormatInfo.FormatContainsSub)
                        {
                            gain = 0;
                        }
                        else
                        {
                            // No subs in source format
                            gain = m_lfeGainFactor;
                        }
                    }
                    else
                    {
                        gain = 0;
                    }

                    if (gain != 0)
                    {
                        double sourceXyB;
                        // Any X that is not -1 or 1 uses the centre leg's position. This includes
                        // off-grid positions such as -0.5.
                        if (sourceComponent.XPos == -1)
                        {
                            sourceXyB = m_leftLegLeftRight;
                        }
                        else if (sourceComponent.XPos == 1)
                        {
                            sourceXyB = m_rightLegLeftRight;
                        }
                        else
                        {
                            sourceXyB = m_centreLegLeftRight;
                        }

                        double gainFactor;
                        // A leg placed exactly on the destination's X gets full gain. Otherwise
                        // the gain crossfades toward the destination's outer left or right edge,
                        // depending on the side.
                        if (sourceXyB == destComponent.XPos)
                        {
                            gainFactor = 1;
                        }
                        else
                        {
                            var destCompInfo = GetComponentInfo(destComponent);
                            var sourceXyA = (sourceXyB < destComponent.XPos)
                                ? destCompInfo.LeftX
                                : destCompInfo.RightX;
                            gainFactor = PanCrossFadeGain(sourceXyB, destComponent.XPos, sourceXyA);
                        }
                        gain *= gainFactor;

                        // Finally apply the folddown trim parameters
                        gain *= CalculateFolddownTrim(sourceComponent, destComponent);
                    }
                }
                else if (sourceCompType == FormatComponentType.Sub && destCompType == FormatComponentType.Sub)
                {
                    // A sub feeds a sub at unity, with no leg position and no trims applied.
                    gain = 1;
                }
                else
                {
                    // Do not pass Dry source to sub speakers etc
                    gain = 0;
                }
            }

            if (s_tracer.Switch.ShouldTrace(TraceEventType.Information))
            {
                s_tracer.TraceEvent(TraceEventType.Information, 0,
                        "PanGain for {0} onto {1}, left leg xy {2}, centre leg xy {3}, right leg xy {4}, lfe {5} " +
                        "gives gain {6}",
                    sourceComponent?.ToString() ?? "NULL", destComponent, m_leftLegLeftRight, m_centreLegLeftRight,
                    m_rightLegLeftRight, m_lfeGainFactor, gain);
            }
            return gain;
        }

        #endregion Overrides
    }
}
