using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.Common.AudioUtils;
using Options;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Ranges;

namespace PRIRORA.AudioServer.Common.AudioUtils
{
    /// <summary>
    /// An X-Y panner that implements pan with options for width, divergence, LFE gain, centre gain and also handles folddown
    /// </summary>
    public class XyPanner : XyBasedPanner
    {
        #region definitions
        /// <summary>
        /// Verbose tracing in CalculatePanGain is built only when this switch allows it, because it
        /// is evaluated for every source and destination pair.
        /// </summary>
        private static readonly SeverityTraceSource s_tracer = new SeverityTraceSource("XyPanner");
        private static readonly XyPannerFolddownParams s_defaultPannerFolddownParams = new XyPannerFolddownParams();
        #endregion

        #region public static properties
        public static XyPannerFolddownParams DefaultPannerFolddownParams { get; } = s_defaultPannerFolddownParams;

        /// <summary>
        /// The default left/right pan (centre)
        /// </summary>
        public const double DefaultLeftRightPan = 0d;

        /// <summary>
        /// The default width (full width)
        /// </summary>
        public const double DefaultWidth = 100d;

        /// <summary>
        /// The default front/rear pan (front)
        /// </summary>
        public const double DefaultFrontRearPan = 0d;

        /// <summary>
        /// The default depth (full depth)
        /// </summary>
        public const double DefaultDepth = 100d;

        /// <summary>
        /// The default bottom/top pan (bottom)
        /// </summary>
        public const double DefaultBottomTopPan = 0d;

        /// <summary>
        /// The default height (full height)
        /// </summary>
        public const double DefaultHeight = 100d;

        /// <summary>
        /// The default divergence equivalent to a minimum, which may be the setting for big dials etc (zero divergence @ 0% pan)
        /// </summary>
        public const double DefaultDivergence = 0d;

        /// <summary>
        /// The default front/rear divergence equivalent to a minimum, which may be the setting for big dials etc (zero divergence @ 0% depth)
        /// </summary>
        public const double DefaultFrontRearDivergence = 0d;

        /// <summary>
        /// The default LFE gain factor equivalent to a minimum, which may be the setting for big dials etc (zero gain factor)
        /// </summary>
        public const double DefaultLfeGainFactor = 0d;

        /// <summary>
        /// The default feed LFE gain only flag. True means that LFE will be fed only
        /// </summary>
        public const bool DefaultFeedLfeOnly = false;
        #endregion

        #region private parameters
        private double m_leftRightPanValue;
        private double m_widthValue;
        private double m_frontRearPanValue;
        private double m_depthValue;
        private double m_bottomTopPanValue;
        private double m_heightValue;
        private double m_divergenceValue;
        private double m_frontRearDivergenceValue;
        private double m_lfeGainFactorValue;
        private bool m_feedLfeOnlyValue;
        #endregion

        #region public methods
        /// <summary>
        /// Constructor
        /// </summary>
        public XyPanner()
        {
            // Every instance starts with the shared default fold-down parameters.
            SetPannerFolddownParams(DefaultPannerFolddownParams);
            m_leftRightPanValue = DefaultLeftRightPan;
            m_widthValue = DefaultWidth;
            m_frontRearPanValue = DefaultFrontRearPan;
            m_depthValue = DefaultDepth;
            m_bottomTopPanValue = DefaultBottomTopPan;
            m_heightValue = DefaultHeight;
            m_divergenceValue = DefaultDivergence;
            m_frontRearDivergenceValue = DefaultFrontRearDivergence;
            m_lfeGainFactorValue = DefaultLfeGainFactor;
            m_feedLfeOnlyValue = DefaultFeedLfeOnly;
        }

        /// <summary>
        /// Set pan parameters (for subset of members) 
        /// </summary>
        /// <remarks>
        /// If no parameters are passed then no parameters are changed
        /// </remarks>
        public bool SetPanParameters(double? leftRightPan = null, double? width = null, double? frontRearPan = null, double? depth = null, double? bottomTopPan = null, double? height = null, double? divergence = null, double? frontRearDivergence = null, double? lfeGainFactor = null, bool? feedLfeOnly = null)
        {
            bool changed = false;

            // Parameters are compared and written under the panner lock. Gains are invalidated
            // after the lock is released, and only when at least one value actually changed.
            lock (m_lock)
            {
                if (leftRightPan != null && m_leftRightPanValue != leftRightPan.Value)
                {
                    m_leftRightPanValue = leftRightPan.Value;
                    changed = true;
                }
                if (width != null && m_widthValue != width.Value)
                {
                    m_widthValue = width.Value;
                    changed = true;
                }
                if (frontRearPan != null && m_frontRearPanValue != frontRearPan.Value)
                {
                    m_frontRearPanValue = frontRearPan.Value;
                    changed = true;
                }
                if (depth != null && m_depthValue != depth.Value)
                {
                    m_depthValue = depth.Value;
                    changed = true;
                }
                if (bottomTopPan != null && m_bottomTopPanValue != bottomTopPan.Value)
                {
                    m_bottomTopPanValue = bottomTopPan.Value;
                    changed = true;
                }
                if (height != null && m_heightValue != height.Value)
                {
                    m_heightValue = height.Value;
                    changed = true;
                }
                if (divergence != null && m_divergenceValue != divergence.Value)
                {
                    m_divergenceValue = divergence.Value;
                    changed = true;
                }
                if (frontRearDivergence != null && m_frontRearDivergenceValue != frontRearDivergence.Value)
                {
                    m_frontRearDivergenceValue = frontRearDivergence.Value;
                    changed = true;
                }
                if (lfeGainFactor != null && m_lfeGainFactorValue != lfeGainFactor.Value)
                {
                    m_lfeGainFactorValue = lfeGainFactor.Value;
                    changed = true;
                }
                if (feedLfeOnly != null && m_feedLfeOnlyValue != feedLfeOnly.Value)
                {
                    m_feedLfeOnlyValue = feedLfeOnly.Value;
                    changed = true;
                }
            }

            if (changed)
            {
                // Cached gains depend on all of these values, so any change must invalidate them.
                InvalidateAllGains(invalidateSources: false);
            }

            return changed;
        }
        #endregion

        #region overridden base class methods
        /// <inheritdoc/>
        protected override bool ParameterIsActive(PanParameter panParameter, FormatComponent sourceComponent, FormatComponent destComponent)
        {
            bool ret = false;
            if (sourceComponent != null && destComponent != null)
            {
                ComponentInfo sourceInfo = GetComponentInfo(sourceComponent);
                ComponentInfo destInfo = GetComponentInfo(destComponent);
                switch (panParameter)
                {
                    case PanParameter.LeftRight:
                        // Positional controls apply only to loudspeaker sources, when the
                        // destination has neighbours on that axis, and when the pair is not cut
                        // off by the LFE-only feed.
                        ret = sourceComponent.ComponentType == FormatComponentType.Xyz && destInfo.LeftRightActive && !CloseReference(sourceInfo, destInfo);
                        break;

                    case PanParameter.Width:
                        // Width, depth and height need spread on the matching axis in both the
                        // source and the destination.
                        ret = sourceInfo.LeftRightActive && destInfo.LeftRightActive && !CloseReference(sourceInfo, destInfo);
                        break;

                    case PanParameter.FrontRear:
                        ret = sourceComponent.ComponentType == FormatComponentType.Xyz && destInfo.FrontRearActive && !CloseReference(sourceInfo, destInfo);
                        break;

                    case PanParameter.Depth:
                        ret = sourceInfo.FrontRearActive && destInfo.FrontRearActive && !CloseReference(sourceInfo, destInfo);
                        break;

                    case PanParameter.BottomTop:
                        ret = sourceComponent.ComponentType == FormatComponentType.Xyz && destInfo.BottomTopActive && !CloseReference(sourceInfo, destInfo);
                        break;

                    case PanParameter.Height:
                        ret = sourceInfo.BottomTopActive && destInfo.BottomTopActive && !CloseReference(sourceInfo, destInfo);
                        break;

                    case PanParameter.Divergence:
                        ret = sourceComponent.ComponentType == FormatComponentType.Xyz && destInfo.DivergenceActive && !CloseReference(sourceInfo, destInfo);
                        break;

                    case PanParameter.FrontRearDivergence:
                        ret = sourceComponent.ComponentType == FormatComponentType.Xyz && destInfo.FrontRearDivergenceActive && !CloseReference(sourceInfo, destInfo);
                        break;

                    case PanParameter.LfeGain:
                        // The LFE gain is used only when a source layout with no sub feeds a sub.
                        ret = !sourceInfo.FormatInfo.FormatContainsSub && destComponent.ComponentType == FormatComponentType.Sub;
                        break;

                    case PanParameter.FeedLfeOnly:
                        // The LFE-only option matters only for a sub-less source that goes to a
                        // layout with a sub, and only on that layout's non-sub speakers.
                        ret = !sourceInfo.FormatInfo.FormatContainsSub && destComponent.ComponentType != FormatComponentType.Sub && destInfo.FormatInfo.FormatContainsSub;
                        break;
                }
            }

            return ret;
        }

        /// <inheritdoc/>
        protected override double CalculatePanGain(FormatComponent sourceComponent, FormatComponent destComponent)
        {
            // The sub-to-loudspeaker and loudspeaker-to-other-type cases all leave ret at 0.
            double ret;
            if (sourceComponent == null)
            {
                ret = 0;
            }
            else
            {
                FormatComponentType sourceType = sourceComponent.ComponentType;
                FormatComponentType destType = destComponent.ComponentType;
                ComponentInfo sourceInfo = GetComponentInfo(sourceComponent);

                if (sourceType == FormatComponentType.Xyz)
                {
                    if (destType == FormatComponentType.Xyz)
                    {
                        ComponentInfo destInfo = GetComponentInfo(destComponent);

                        ret = CloseReference(sourceInfo, destInfo) ? 0 : 1;
                    }
                    else if (destType == FormatComponentType.Sub)
                    {
                        // A sub-less source feeds the sub at m_lfeGainFactorValue (default 0). A
                        // source layout that has its own sub sends nothing from its loudspeakers
                        // to the sub.
                        ret = sourceInfo.FormatInfo.FormatContainsSub ? 0 : m_lfeGainFactorValue;
                    }
                    else
                    {
                        ret = 0;
                    }

                    if (ret != 0)
                    {
                        // A mid-only source heading to a destination that is not mid-only is
                        // rendered as virtual front and rear copies summed at -3dB each, so the
                        // total power stays about the same.
                        if (sourceInfo.MidToBeTreatedAsFrontAndRear && !GetComponentInfo(destComponent).MidToBeTreatedAsFrontAndRear)
                        {
                            ret *= s_nominalMinus3dB;

                            double mid_res = 0;
                            foreach (double virtual_source_y_pos in new double[] { 0, 1 })
                            {
                                mid_res += CalculateGainForPan(sourceComponent, destComponent, virtual_source_y_pos);
                            }

                            ret *= mid_res;
                        }
                        else
                        {
                            ret *= CalculateGainForPan(sourceComponent, destComponent);
                        }
                    }
                }
                else if (sourceType == FormatComponentType.Sub && destType == FormatComponentType.Sub)
                {
                    // Sub maps to sub at unity gain; no panning or trims are applied.
                    ret = 1;
                }
                else
                {
                    ret = 0;
                }
            }

            if (s_tracer.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                s_tracer.TraceEvent(TraceEventType.Verbose, 0, "PanGain for {0} onto {1}, pan {2} width {3} div {4} sideDiv {5} bottom/top {6} height {7} gives gain {8}", sourceComponent?.ToString() ?? "NULL",
                                                                                                                                            destComponent, m_leftRightPanValue, m_widthValue, m_divergenceValue,
                                                                                                                                            m_frontRearDivergenceValue, m_bottomTopPanValue, m_heightValue, ret);
            }
            return ret;
        }
        #endregion

        #region public static methods
        /// <summary>
        /// Utility function for requested width value -100 to 100 leftRightPan value -1 to 1
        /// </summary>
        public static double LimitWidth(double requestedWidthValue, double leftRightPanValue)
        {
            // Utility that, given a pan value, limits the value of a width to that which would be available from a pan of the given value.
            double pan_offset = Math.Abs(leftRightPanValue);
            // Width is capped by how far the pan is from centre. For example, pan 0.3 allows width
            // between -70 and 70, which keeps x*width+pan within -1..1.
            double max_width_value = (1 - pan_offset) * 100;
            return requestedWidthValue.RangeLimit(-max_width_value, max_width_value);
        }

        /// <summary>
        /// Utility function for requested depth value 0 to 100 frontRearPan value 0 to 1
        /// </summary>
        public static double LimitDepth(double requestedDepthValue, double frontRearPanValue)
        {
            // Utility that, given a pan value, limits the value of a depth to that which would be available from a pan of the given value.
            double max_depth_value = (1 - frontRearPanValue) * 100;
            // For example, front/rear pan 0.4 allows depth 0..60.
            return requestedDepthValue.RangeLimit(0, max_depth_value);
        }

        /// <summary>
        /// Utility function for requested height value 0 to 100 bottomTopPan value 0 to 1
        /// </summary>
        public static double LimitHeight(double requestedHeightValue, double bottomTopPanValue)
        {
            // Utility that, given a pan value, limits the value of a height to that which would be available from a pan of the given value.
            double max_height_value = (1 - bottomTopPanValue) * 100;
            return requestedHeightValue.RangeLimit(0, max_height_value);
        }
        #endregion

        #region private methods
        /// <summary>
        /// True if only the LFE is to be fed and the reference belongs to a format with a sub while the source's format has none
        /// </summary>
        /// <param name="sourceInfo">Source component</param>
        /// <param name="referenceInfo">Reference</param>
        private bool CloseReference(ComponentInfo sourceInfo, ComponentInfo referenceInfo)
        {
            // The LFE-only feed mutes a sub-less source on the main speakers of a layout that has
            // a sub, so the source is heard only through the sub.
            return (m_feedLfeOnlyValue && referenceInfo.FormatInfo.FormatContainsSub && !sourceInfo.FormatInfo.FormatContainsSub);
        }
         
        /// <summary>
        /// Helper function giving the crossfade curves for a divergence value.
        /// </summary>
        /// <param name="pan">0..100</param>
        private void CalculateDivergenceCurves(double pan, out double lowerGain, out double upperGain)
        {
            // Squared crossfade curves. At 0 divergence the upper curve is 1 and the lower curve
            // is 0, so the normal pan gain passes through unchanged.
            upperGain = Math.Pow(PanCrossFadeGain(pan, 0, 100), 2);
            lowerGain = Math.Pow(PanCrossFadeGain(pan, 100, 0), 2);
        }

        /// <summary>
        /// Calculate the pan gain of a given source and destination at a given XYZ position. Doesn't include LFE.
        /// </summary>
        /// <param name="x">Image position -1..+1</param>
        /// <param name="y">Image depth 0..+1</param>
        /// <param name="z">Image height 0..+1</param>
        /// <param name="component">The source component</param>
        /// <param name="destComponent">The destination</param>
        /// <param name="virtualSourceYPosition">if specified, hypothetical position for the source</param>    
        private double CalculateGainForPosition(double x, double y, double z, FormatComponent component, FormatComponent destComponent, double virtualSourceYPosition)
        {
            if (destComponent.ComponentType != FormatComponentType.Xyz)
            {
                s_tracer.TraceEvent(TraceEventType.Error, 0, "CalculateGainForPosition called with non-xyz destComponent {0}", destComponent);
                // A non-loudspeaker destination contributes no gain here.
                return 0;
            }
            ComponentInfo info = GetComponentInfo(destComponent);
            double baseGain = 1.0f;

            // panning LR
            double lrGain;
            if (x == destComponent.XPos)
            {
                lrGain = 1;
            }
            else
            {
                // Crossfades toward the nearest neighbour on the side the image lies. A null
                // neighbour means this speaker is at the end of the row on that side.
                double? ref_lr = x < destComponent.XPos ? info.LeftX : info.RightX;
                lrGain = PanCrossFadeGain(x, destComponent.XPos, ref_lr);
            }
            // divergence
            if (info.DivergenceActive && m_divergenceValue > 0)
            {
                double sideGain = 0;

                // Divergence blends in a crossfade between the two outer speakers (X = -1 and 1).
                // Inner speakers get no side gain, so their share shrinks as divergence rises.
                if (destComponent.XPos == -1)
                {
                    sideGain = PanCrossFadeGain(x, -1, 1);
                }
                else if (destComponent.XPos == 1)
                {
                    sideGain = PanCrossFadeGain(x, 1, -1);
                }
                CalculateDivergenceCurves(m_divergenceValue, out double lowerCurve, out double upperCurve);
                lrGain = (upperCurve * lrGain) + (lowerCurve * sideGain);
            }
            double xyGain = baseGain * lrGain;

            // panning FR
            double frGain;
            if (y == destComponent.YPos)
            {
                frGain = 1;
            }
            else
            {
                double? ref_fr = y < destComponent.YPos ? info.ForwardY : info.BackwardY;
                frGain = PanCrossFadeGain(y, destComponent.YPos, ref_fr);
            }
            // divergence
            if (info.FrontRearDivergenceActive && m_frontRearDivergenceValue > 0)
            {
                double sideGain = 0;

                // The same blend is applied front to rear, between the front (Y=0) and rear (Y=1)
                // speakers.
                if (destComponent.YPos == 0)
                {
                    sideGain = PanCrossFadeGain(y, 0, 1);
                }
                else if (destComponent.YPos == 1)
                {
                    sideGain = PanCrossFadeGain(y, 1, 0);
                }
                CalculateDivergenceCurves(m_frontRearDivergenceValue, out double lowerCurve, out double upperCurve);
                frGain = (upperCurve * frGain) + (lowerCurve * sideGain);
            }
            xyGain *= frGain;

            // panning up/down
            double hGain;
            if (z == destComponent.ZPos)
            {
                hGain = 1;
            }
            else
            {
                double? kref = z < destComponent.ZPos ? info.LowerZ : info.HigherZ;
                hGain = PanCrossFadeGain(z, destComponent.ZPos, kref);
            }

            // The fold-down trim is applied last, and it uses the virtual Y position so a mid
            // speaker is trimmed as front or rear.
            return xyGain * hGain * CalculateFolddownTrim(component, destComponent, virtualSourceYPosition);
        }

        /// <summary>
        /// Calculate the amount a given destComponent would result from the given component being panned by the given X and Y
        /// </summary>
        /// <param name="component">The source component</param>
        /// <param name="destComponent">The destination</param>
        /// <param name="virtualSourceYPosition">if specified, hypothetical position for the source</param>    
        private double CalculateGainForPan(FormatComponent component, FormatComponent destComponent, double? virtualSourceYPosition = null)
        {
            double x = component.XPos;
            double virtual_source_y_pos = virtualSourceYPosition ?? component.YPos;
            double z = component.ZPos;

            // Scales the source position by width and then offsets it by pan. For example, x=-1,
            // width 50 and pan 0.2 gives -0.3, and the result is clamped to -1..1.
            double lrPan = x * (m_widthValue / 100) + m_leftRightPanValue;
            lrPan = lrPan.RangeLimit(-1, 1);

            // For example, Y=1, depth 100 and front/rear pan 0.5 gives 1.5, which is clamped to 1.
            double rrPan = virtual_source_y_pos * (m_depthValue / 100) + m_frontRearPanValue;
            rrPan = rrPan.RangeLimit(0, 1);

            double tbPan;
            if (Options.Options.SupportsTopSpeakers)
            {
                tbPan = z * (m_heightValue / 100) + m_bottomTopPanValue;
                tbPan = tbPan.RangeLimit(0, 1);
            }
            else
            {
                tbPan = 0;
            }

            // A sub destination is positioned by the first component of the mono format, so it
            // gets a loudspeaker position instead of the error path in CalculateGainForPosition.
            return CalculateGainForPosition(lrPan, rrPan, tbPan, component, destComponent.ComponentType != FormatComponentType.Sub ? destComponent : StandardFormats.MonoFormat.FormatComponents[0], virtual_source_y_pos);
        }
        #endregion
    }
}
