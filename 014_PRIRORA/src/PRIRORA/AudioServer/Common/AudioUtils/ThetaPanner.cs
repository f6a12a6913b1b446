/*
 * Computes the gain from each source format component to each destination format component by
 * panning sources around a circle of horizontal angles and between height layers. CalculatePanGain
 * picks a base gain from the component types, ApplyAngularParamsAndCalculatePanGain applies the
 * width, rotation and height parameters, and CalculateGainForAngle turns the result into a cosine
 * crossfade between neighbouring speakers with optional spread, vertical crossfade and folddown
 * factors. Pan parameters are instance state changed through SetPanParameters under m_lock.
 * Per-component geometry lives in a static cache shared by all instances and is filled one whole
 * format at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Maths;
using PRIRORA.UtilsLib.Ranges;

namespace PRIRORA.AudioServer.Common.AudioUtils
{
    public class ThetaPanner : Panner
    {
        public ThetaPanner()
        {
            // Folddown factors are taken from the XyPanner defaults, so both panners start from
            // the same folddown gains.
            SetPannerFolddownParams(XyPanner.DefaultPannerFolddownParams);
            m_theta = DefaultThetaAngle;
            m_thetaSpread = DefaultThetaSpread;
            m_thetaWidth = DefaultThetaWidth;
            m_bottomTopPan = DefaultBottomTopPan;
            m_height = DefaultHeight;
            m_lfeGainFactor = DefaultLfeGainFactor;
        }

        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("ThetaPanner");

        /// <summary>
        /// Current pan parameters: angle in degrees, spread in degrees, width and height as
        /// percentages (100 means unscaled), bottom/top as an offset to the 0..1 height factor, and
        /// the linear LFE gain for subs.
        /// </summary>
        private double m_theta;
        private double m_thetaSpread;
        private double m_thetaWidth;
        private double m_bottomTopPan;
        private double m_height;
        private double m_lfeGainFactor;

        /// <summary>
        /// Derived geometry of one format component. Angles are in degrees as produced by
        /// ViewControl, and the nullable values stay null when no qualifying other speaker exists.
        /// </summary>
        private class AddinSettings
        {
            public double Angle { get; set; }
            public double? NextClockwiseAngle { get; set; }
            public double? NextAnticlockwiseAngle { get; set; }
            public double? MinAngleInZPlane { get; set; }
            public double? MaxAngleInZPlane { get; set; }
            public bool AngleActive { get; set; }
            public bool FrontRearThetaActive { get; set; }
            public double? HigherZ { get; set; }
            public double? LowerZ { get; set; }
            public bool BottomTopActive { get; set; }
            public bool MidToBeTreatedAsFrontAndRear { get; set; }
            public ConditionScope FormatInfo { get; set; }
        }

        /// <summary>
        /// Flags for a whole format. One instance is shared by every AddinSettings of that format,
        /// so a flag set while one component is processed shows in all of them.
        /// </summary>
        private class ConditionScope
        {
            public bool FormatIsWide { get; set; }
            public bool FormatContainsSub { get; set; }
            public bool FormatIsDeep { get; set; }
            public bool FormatIsHigh { get; set; }
        }

        /// <summary>
        /// Cache from component to derived geometry, shared by all instances, and only read or
        /// written under s_componentInfoLock.
        /// </summary>
        private static readonly Dictionary<FormatComponent, AddinSettings> s_componentInfo =
            new Dictionary<FormatComponent, AddinSettings>();
        private static readonly object s_componentInfoLock = new object();

        /// <summary>
        /// Arguments left null keep their current value. Returns true only if at least one supplied
        /// value differs from the stored one, so repeating the same values does not invalidate
        /// gains.
        /// </summary>
        public bool SetPanParameters(double? angle = null,
                                     double? spread = null,
                                     double? width = null,
                                     double? bottomTopPan = null,
                                     double? height = null,
                                     double? lfeGainFactor = null)
        {
            bool changed = false;
            lock (m_lock)
            {
                if (angle.HasValue && m_theta != angle.Value)
                {
                    m_theta = angle.Value;
                    changed = true;
                }
                if (spread.HasValue && m_thetaSpread != spread.Value)
                {
                    m_thetaSpread = spread.Value;
                    changed = true;
                }
                if (width.HasValue && m_thetaWidth != width.Value)
                {
                    m_thetaWidth = width.Value;
                    changed = true;
                }
                if (bottomTopPan.HasValue && m_bottomTopPan != bottomTopPan.Value)
                {
                    m_bottomTopPan = bottomTopPan.Value;
                    changed = true;
                }
                if (height.HasValue && m_height != height.Value)
                {
                    m_height = height.Value;
                    changed = true;
                }
                if (lfeGainFactor.HasValue && m_lfeGainFactor != lfeGainFactor.Value)
                {
                    m_lfeGainFactor = lfeGainFactor.Value;
                    changed = true;
                }
            }
            // Invalidation runs after the lock is released and only when a value actually changed.
            if (changed)
                InvalidateAllGains(false);
            return changed;
        }

        /// <summary>
        /// Reports whether a parameter can affect this source/destination pair, using the cached
        /// geometry of both sides; a null component makes every parameter inactive.
        /// </summary>
        protected override bool ParameterIsActive(PanParameter panParameter,
                                                  FormatComponent sourceComponent,
                                                  FormatComponent destComponent)
        {
            if (sourceComponent == null || destComponent == null) return false;
            AddinSettings sourceAddin = GetCachedComponentInfo(sourceComponent);
            AddinSettings destAddin = GetCachedComponentInfo(destComponent);

            switch (panParameter)
            {
                case PanParameter.ThetaAngle:
                    return (sourceComponent.ComponentType == FormatComponentType.Xyz) &&
                           destAddin.AngleActive;
                case PanParameter.ThetaSpread:
                    // Spread is ignored for wide sources in CalculateGainForAngle, so it is
                    // reported inactive for them too.
                    return sourceComponent.ComponentType == FormatComponentType.Xyz &&
                           destAddin.AngleActive &&
                           !sourceAddin.FormatInfo.FormatIsWide;
                case PanParameter.ThetaWidth:
                    return sourceAddin.AngleActive && destAddin.AngleActive;
                case PanParameter.BottomTop:
                    return (sourceComponent.ComponentType == FormatComponentType.Xyz) &&
                           destAddin.BottomTopActive;
                case PanParameter.Height:
                    return sourceAddin.BottomTopActive && destAddin.BottomTopActive;
                case PanParameter.LfeGain:
                    // LFE gain only matters when the source format has no sub of its own and the
                    // destination is a sub, which matches the branch in CalculatePanGain that uses
                    // m_lfeGainFactor.
                    return (!sourceAddin.FormatInfo.FormatContainsSub) &&
                           (destComponent.ComponentType == FormatComponentType.Sub);
                default:
                    return false;
            }
        }

        /// <summary>
        /// True as soon as any source component lies in a plane whose speakers differ in front/rear
        /// position; false when there are no source components.
        /// </summary>
        public bool SourceFrontRearAware()
        {
            bool result = false;
            IReadOnlyList<FormatComponent> sourceComponents = SourceFormatComponents;
            if (sourceComponents != null)
                foreach (FormatComponent sourceComponent in sourceComponents)
                {
                    AddinSettings sourceAddin = GetCachedComponentInfo(sourceComponent);
                    result |= sourceAddin.FrontRearThetaActive;
                    if (result)
                        break;
                }
            return result;
        }

        /// <summary>
        /// Gain of a point source at sourceAngle on one destination speaker, crossfaded by a
        /// quarter cosine towards its nearest neighbours in the same plane. All offsets are
        /// measured in increasing-angle direction from the destination and wrapped into 0..360.
        /// Example: dest at 0 with neighbours at 90 and 270, source at 30 gives offset 30 &lt; 90
        /// and cos(30/90 * Pi/2) = cos(30 degrees) = 0.87; source at 180 lies beyond both
        /// neighbours and gets 0.
        /// </summary>
        private double CalculatePointSourceGainForAngleInPlane(double sourceAngle, AddinSettings destSettings)
        {
            double sourceGain;
            // A speaker with no other speaker in its plane has no neighbours, so it cannot take
            // part in an angular crossfade and gets 0.
            if (!destSettings.NextClockwiseAngle.HasValue || !destSettings.NextAnticlockwiseAngle.HasValue)
            {
                Trace.TraceEvent(TraceEventType.Error, 0,
                                 "CalculatePointSourceGainForAngleInPlane can't get next/previous angle for dest at {0}.",
                                 destSettings.Angle);
                sourceGain = 0;
            }
            else
            {
                double destAngle = destSettings.Angle;
                if (sourceAngle == destAngle)
                    sourceGain = 1;
                else
                {
                    double clockwiseMidPoint = ModMathsUtils.PositiveMod(sourceAngle - destAngle, 360);
                    double clockwiseAngle = ModMathsUtils.PositiveMod(destSettings.NextClockwiseAngle.Value - destAngle, 360);
                    double anticlockwiseAngle = ModMathsUtils.PositiveMod(destSettings.NextAnticlockwiseAngle.Value - destAngle, 360);

                    if (clockwiseMidPoint < clockwiseAngle)
                        // e.g source @ 45, source is at 90 and 0: (45 - 0) / (90 - 0) * Pi/2 = 22.5 degrees = Pi/8 : cos(Pi/8) = 0.92
                        sourceGain = Math.Cos(clockwiseMidPoint / clockwiseAngle * Math.PI / 2);
                    else if (clockwiseMidPoint > anticlockwiseAngle)
                        // e.g source @ 315, source is at 0 and 270: (360 - 315)/ (360 - 270) * Pi/2 : Cos(Pi/4) = 0.7
                        sourceGain = Math.Cos((360 - clockwiseMidPoint) / (360 - anticlockwiseAngle) * Math.PI / 2);
                    else
                        sourceGain = 0;
                }
            }
            return sourceGain;
        }

        /// <summary>
        /// Combines the horizontal pan gain, the vertical crossfade and the folddown factors for
        /// one Xyz destination by multiplying them together.
        /// </summary>
        private double CalculateGainForAngle(double hAngle,
                                             double vAngle,
                                             FormatComponent sourceComponent,
                                             AddinSettings sourceSettings,
                                             FormatComponent destComponent,
                                             AddinSettings destSettings,
                                             double? dimensionalIntendedAngle)
        {
            if (destComponent.ComponentType != FormatComponentType.Xyz)
            {
                Trace.TraceEvent(TraceEventType.Error, 0,
                                 "CalculateGainForAngle called with non-xyz destComponent {0}",
                                 destComponent);
                return 0;
            }

            double angleGain = 1;

            // A wide source already has several speakers across the plane, so only narrow sources
            // get spread.
            double spread = sourceSettings.FormatInfo.FormatIsWide ? 0 : m_thetaSpread; // no spread for wide sources

            double panAngleGain;
            // A destination that is alone in its plane takes the full horizontal gain, since there
            // is nothing to pan between.
            if (!destSettings.AngleActive)
                panAngleGain = 1;
            else if (spread == 0)
                panAngleGain = CalculatePointSourceGainForAngleInPlane(hAngle, destSettings);
            else
            {
                // Out-of-range spread is logged and treated as 0 for the rest of this branch.
                if (spread < 0 || spread > 360)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "CalculateGainForAngle got invalid spread {0}.", spread);
                    spread = 0;
                }

                // The spread is a window of width spread centred on hAngle; speakers inside it get
                // full gain, those outside get the better of the point-source gains at the two
                // window edges.
                double anticlockwiseSpreadHalf = spread / 2;
                double clockwiseSpreadHalf = -anticlockwiseSpreadHalf;
                double anticlockwiseSpread = anticlockwiseSpreadHalf;
                double clockwiseSpread = clockwiseSpreadHalf;

                double destSideAngleGain = 0;
                double spreadGainSumSquared = 0;
                // Every Xyz speaker in the destination's plane is scored so the destination's gain
                // can be power-normalised against the whole plane.
                foreach (FormatComponent otherDestComponent in destComponent.ParentFormat.FormatComponents)
                {
                    if ((otherDestComponent.ComponentType == FormatComponentType.Xyz) &&
                        (otherDestComponent.ZPos == destComponent.ZPos))
                    {
                        AddinSettings otherDestSettings = GetCachedComponentInfo(otherDestComponent);
                        double otherDestAngleGain;

                        // Signed difference from the source angle to this speaker, wrapped into
                        // -180..180. Example: speaker at 170, source at -170 gives
                        // PositiveMod(520, 360) - 180 = -20.
                        double deltaAnticlockwise = ModMathsUtils.PositiveMod(180 + (otherDestSettings.Angle - hAngle), 360) - 180;

                        if ((deltaAnticlockwise >= clockwiseSpread) && (deltaAnticlockwise <= anticlockwiseSpread))
                            otherDestAngleGain = 1;
                        else
                        {
                            double clockwiseAngle = hAngle - anticlockwiseSpreadHalf;
                            double anticlockwiseAngle = hAngle + anticlockwiseSpreadHalf;
                            otherDestAngleGain = Math.Max(CalculatePointSourceGainForAngleInPlane(clockwiseAngle, otherDestSettings),
                                                             CalculatePointSourceGainForAngleInPlane(anticlockwiseAngle, otherDestSettings));
                        }

                        if (otherDestComponent == destComponent)
                            destSideAngleGain = otherDestAngleGain;

                        spreadGainSumSquared += otherDestAngleGain * otherDestAngleGain;
                    }
                }
                // Dividing by the root of the summed squares makes the squared gains across the
                // plane add up to 1. Example: spread 90 at 0 with only speakers at -30 and 30
                // inside the window and the rest at 0 gives 1 / sqrt(2) = 0.71 for each.
                panAngleGain = destSideAngleGain / Math.Sqrt(spreadGainSumSquared);
            }
            angleGain *= panAngleGain;

            // vAngle is the 0..1 height factor from the caller; a layer that matches it exactly
            // gets full gain, otherwise PanCrossFadeGain uses the nearest layer below or above
            // this speaker depending on the side vAngle is on.
            double verticalGain = (vAngle == destComponent.ZPos) ? 1 : PanCrossFadeGain(vAngle, destComponent.ZPos, vAngle < destComponent.ZPos ? destSettings.LowerZ : destSettings.HigherZ);
            angleGain *= verticalGain;

            // The folddown factors below apply when the source format has a dimension the
            // destination format lacks: depth, height, front/rear in a plane, or width.
            if ((sourceSettings.FormatInfo.FormatIsDeep) &&
                !destSettings.FormatInfo.FormatIsDeep)
                angleGain *= XyPannerFolddownParams.SurroundFolddownOverallGain;

            if ((sourceSettings.FormatInfo.FormatIsHigh) &&
                !destSettings.FormatInfo.FormatIsHigh)
            {
                // Only source components above z = 0 get the top gain; all components of a high
                // source still get the overall surround factor.
                if (sourceComponent.ZPos > 0)
                    angleGain *= XyPannerFolddownParams.TopGain;
                angleGain *= XyPannerFolddownParams.SurroundFolddownOverallGain;
            }

            if ((sourceSettings.FrontRearThetaActive) &&
                destSettings.FormatInfo.FormatIsDeep &&
                !destSettings.FrontRearThetaActive)
                angleGain *= s_nominalMinus3dB;

            if ((sourceSettings.FormatInfo.FormatIsWide) &&
                !destSettings.FormatInfo.FormatIsWide)
                angleGain *= XyPannerFolddownParams.StereoFolddownOverallGain;

            return angleGain;
        }

        /// <summary>
        /// Prepares the source angle and height factor for one destination and hands them to
        /// CalculateGainForAngle. dimensionalIntendedAngle, when given, replaces the source's
        /// front/rear position so a mid speaker can be rendered as if at the front (0) or the rear
        /// (1).
        /// </summary>
        private double ApplyAngularParamsAndCalculatePanGain(FormatComponent sourceComponent,
                                                             AddinSettings sourceSettings,
                                                             FormatComponent destComponent,
                                                             double? dimensionalIntendedAngle = null)
        {
            // mono actually uses the FL speaker gains
            FormatComponent destComponentToUse = (destComponent.ComponentType == FormatComponentType.Sub) ?
                StandardFormats.MonoFormat.FormatComponents[0] : destComponent;
            // For a sub destination, the geometry and gains of the first mono format component are
            // used instead of the sub's own.
            AddinSettings destSettingsToUse = GetCachedComponentInfo(destComponentToUse);

            double angleToUse;
            double? elevationToUse;
            if (dimensionalIntendedAngle.HasValue)
            {
                // The intended value is used as the front/rear position passed to ViewControl, so
                // 0 gives a front angle and 1 a rear angle for the same x.
                angleToUse = ViewControl(sourceComponent.XPos, dimensionalIntendedAngle.Value);
                elevationToUse = dimensionalIntendedAngle.Value;
            }
            else
            {
                angleToUse = sourceSettings.Angle;
                elevationToUse = sourceComponent.YPos;
            }

            double verticalAngle = sourceComponent.ZPos;

            // Width scales the source angle as a percentage and is clamped to a half circle before
            // theta rotates it; the sum is then wrapped back into -180..180. Example: angle 30,
            // width 50, theta 170 gives 15 + 170 = 185, wrapped to -175.
            double gainAngle = RangeLimitHelper.RangeLimit(angleToUse * (m_thetaWidth / 100d), -180, 180) + m_theta;
            gainAngle = ModMathsUtils.PositiveMod(gainAngle + 180, 360) - 180;

            double effectiveGainAngle;
            // A destination plane that has front/rear positions, or a single speaker, takes the
            // rotated angle as it is. Otherwise the full circle is squeezed onto the arc the
            // plane's speakers actually cover.
            if (destSettingsToUse.FrontRearThetaActive || !destSettingsToUse.AngleActive)
                effectiveGainAngle = gainAngle;
            else
            {
                if (!destSettingsToUse.MinAngleInZPlane.HasValue || !destSettingsToUse.MaxAngleInZPlane.HasValue)
                {
                    effectiveGainAngle = 0;
                    PriroraAssert.Assert(false, "ApplyAngularParamsAndCalculatePanGain: mapping source angle but no min/max angles stored");
                }
                else
                {
                    double minAngle = destSettingsToUse.MinAngleInZPlane.Value;
                    double maxAngle = destSettingsToUse.MaxAngleInZPlane.Value;

                    // All speakers of the plane sharing one angle leaves no arc to map onto, so
                    // the angle collapses to 0.
                    if (minAngle == maxAngle)
                        effectiveGainAngle = 0;
                    else
                    {
                        // Piecewise mapping: -45..45 maps linearly onto min..max, 45..135 holds at
                        // max, -135..-45 holds at min, and the last 45 degrees on each side run
                        // from the edge speaker out to plus or minus 180. Example with min -30 and
                        // max 30: 20 maps to -30 + 65 * 60 / 90 = 13.3, and 150 maps to 30 + 15 *
                        // (150 / 45) = 80.
                        if (gainAngle > 180 - 45)
                            effectiveGainAngle = maxAngle + (gainAngle - (180 - 45)) * ((180 - maxAngle) / 45);
                        else if (gainAngle >= 45)
                            effectiveGainAngle = maxAngle;
                        else if (gainAngle > -45)
                            effectiveGainAngle = minAngle + (gainAngle + 45) * (maxAngle - minAngle) / 90;
                        else if (gainAngle >= -180 + 45)
                            effectiveGainAngle = minAngle;
                        else
                            effectiveGainAngle = minAngle + (gainAngle - (-180 + 45)) * ((-180 - minAngle) / -45);
                    }

                    if (Trace.Switch.ShouldTrace(TraceEventType.Verbose))
                        Trace.TraceEvent(TraceEventType.Verbose, 0,
                                         "Mapped panned source angle {0} onto {1} for {2} onto {3} ({4}).",
                                         gainAngle, effectiveGainAngle,
                                         sourceComponent, destComponent, destComponentToUse);
                }
            }

            // Height factor is the source z scaled by the height percentage plus the bottom/top
            // offset, clamped to 0..1. Example: z 1, height 50, bottom/top 0.2 gives 0.7.
            double heightGainFactor;
            if (Options.Options.SupportsTopSpeakers)
            {
                heightGainFactor = (verticalAngle * (m_height / 100d)) + m_bottomTopPan;
                heightGainFactor = RangeLimitHelper.RangeLimit(heightGainFactor, 0, 1);
            }
            else
                heightGainFactor = 0; // no top speakers to play anything on!

            return CalculateGainForAngle(effectiveGainAngle, heightGainFactor,
                                         sourceComponent, sourceSettings,
                                         destComponentToUse, destSettingsToUse, elevationToUse);
        }

        /// <summary>
        /// Entry point for one source/destination gain. The base gain is 1 for Xyz onto Xyz and for
        /// sub onto sub, the LFE factor for Xyz onto a sub when the source format has no sub, and 0
        /// for every other pairing or a null component.
        /// </summary>
        protected override double CalculatePanGain(FormatComponent sourceComponent, FormatComponent destComponent)
        {
            double gain;
            if ((sourceComponent == null) || (destComponent == null))
                gain = 0;
            else
            {
                FormatComponentType sourceComponentType = sourceComponent.ComponentType;
                FormatComponentType destComponentType = destComponent.ComponentType;
                AddinSettings sourceSettings = GetCachedComponentInfo(sourceComponent);
                if (sourceComponentType == FormatComponentType.Xyz)
                {
                    if (destComponentType == FormatComponentType.Xyz)
                        gain = 1;
                    else if (destComponentType == FormatComponentType.Sub)
                    {
                        if (sourceSettings.FormatInfo.FormatContainsSub)
                            gain = 0;
                        else
                            gain = m_lfeGainFactor;
                    }
                    else
                        gain = 0;

                    // Zero base gains skip the angular work entirely.
                    if (gain != 0)
                    {
                        // A mid source in a format without front/rear, played on a destination
                        // that is not such a mid itself, is rendered as the sum of a front and a
                        // rear image, each taken at -3 dB.
                        if ((sourceSettings.MidToBeTreatedAsFrontAndRear) &&
                            (!GetCachedComponentInfo(destComponent).MidToBeTreatedAsFrontAndRear))
                        {
                            gain *= s_nominalMinus3dB;
                            double compositeFrontRearGain = 0;

                            foreach (double intendedZOffset in new[] {0.0, 1.0})
                                compositeFrontRearGain += ApplyAngularParamsAndCalculatePanGain(sourceComponent, sourceSettings,
                                                                                               destComponent,
                                                                                               intendedZOffset);
                            gain *= compositeFrontRearGain;
                        }
                        else
                            gain *= ApplyAngularParamsAndCalculatePanGain(sourceComponent, sourceSettings, destComponent);
                    }
                }
                else if ((sourceComponentType == FormatComponentType.Sub) &&
                         (destComponentType == FormatComponentType.Sub))
                    gain = 1;
                else
                    gain = 0;
            }

            // Logs the pair, all pan parameters and the resulting gain, including when either
            // component is null.
            if (Trace.Switch.ShouldTrace(TraceEventType.Information))
                Trace.TraceEvent(TraceEventType.Information, 0,
                                 "PanGain for {0} onto {1}, angle {2} spread {3} width {4} bottom/top {5} height {6} gives gain {7}",
                                 sourceComponent != null ? sourceComponent.ToString() : "NULL",
                                 destComponent != null ? destComponent.ToString() : "NULL",
                                 m_theta, m_thetaSpread, m_thetaWidth,
                                 m_bottomTopPan, m_height, gain);
            return gain;
        }

        /// <summary>
        /// Returns cached geometry, computing and caching the whole parent format on the first
        /// request for any of its components.
        /// </summary>
        private static AddinSettings GetCachedComponentInfo(FormatComponent component)
        {
            AddinSettings componentSettings;
            lock (s_componentInfoLock)
            {
                if (!s_componentInfo.TryGetValue(component, out componentSettings))
                    componentSettings = CalculateAndStoreComponentInfo(component);
            }
            return componentSettings;
        }

        /// <summary>
        /// Builds and stores geometry for every component of the component's parent format in one
        /// pass, then returns the entry for the requested component. Format flags are set on one
        /// shared ConditionScope as components are visited, so they are only complete once the
        /// outer loop finishes.
        /// </summary>
        private static AddinSettings CalculateAndStoreComponentInfo(FormatComponent componentToSearchFor)
        {
            AddinSettings settingsToUse = null;
            lock (s_componentInfoLock)
            {
                Format format = componentToSearchFor.ParentFormat;
                ConditionScope formatSettings = new ConditionScope {FormatContainsSub = false, FormatIsDeep = false, FormatIsHigh = false, FormatIsWide = false};
                foreach (FormatComponent formatComponent in format.FormatComponents)
                {
                    AddinSettings fcgs = new AddinSettings {FormatInfo = formatSettings};
                    double fcAngle = ViewControl(formatComponent.XPos, formatComponent.YPos);
                    fcgs.Angle = fcAngle;
                    // Defaults for components that are not Xyz, or Xyz speakers that find no
                    // partner: no neighbours, no layers, nothing active, and a zero-width arc at
                    // the component's own angle.
                    fcgs.NextClockwiseAngle = fcgs.NextAnticlockwiseAngle = fcgs.LowerZ = fcgs.HigherZ = null;
                    fcgs.AngleActive = fcgs.FrontRearThetaActive = fcgs.BottomTopActive = false;
                    fcgs.MaxAngleInZPlane = fcgs.MinAngleInZPlane = fcAngle;

                    if (formatComponent.ComponentType == FormatComponentType.Sub)
                        formatSettings.FormatContainsSub = true;
                    else if (formatComponent.ComponentType == FormatComponentType.Xyz)
                    {
                        int speakersInPlane = 1;
                        bool frontRearThetaActive = false;
                        bool bottomTopActive = false;
                        double clockwiseMinAngle = double.NaN;
                        double anticlockwiseMinAngle = double.NaN;

                        // Compares this Xyz speaker with every other Xyz speaker of the format,
                        // gathering neighbours and arc extent from its own plane and the nearest
                        // layers from the others.
                        foreach (FormatComponent otherDestComponent in format.FormatComponents)
                        {
                            if ((otherDestComponent != formatComponent) &&
                                (otherDestComponent.ComponentType == FormatComponentType.Xyz))
                            {
                                double otherAngle = ViewControl(otherDestComponent.XPos, otherDestComponent.YPos);

                                if (otherDestComponent.ZPos == formatComponent.ZPos)
                                {
                                    speakersInPlane++;
                                    // Any speaker in the same plane with a different front/rear
                                    // position makes the plane front/rear aware.
                                    frontRearThetaActive |= otherDestComponent.YPos != formatComponent.YPos;

                                    // Smallest wrapped offset in each direction picks the nearest
                                    // neighbour. Example: self at 0 with others at 30 and -30
                                    // gives offsets 30 and 330 one way and 330 and 30 the other,
                                    // so the neighbours are 30 and -30.
                                    double clockWiseAngleMin = ModMathsUtils.PositiveMod(otherAngle - fcAngle, 360);
                                    double anticlockWiseAngleMin = ModMathsUtils.PositiveMod(fcAngle - otherAngle, 360);

                                    if (double.IsNaN(clockwiseMinAngle) || (clockWiseAngleMin < clockwiseMinAngle))
                                    {
                                        clockwiseMinAngle = clockWiseAngleMin;
                                        fcgs.NextClockwiseAngle = otherAngle;
                                    }
                                    if (double.IsNaN(anticlockwiseMinAngle) || (anticlockWiseAngleMin < anticlockwiseMinAngle))
                                    {
                                        anticlockwiseMinAngle = anticlockWiseAngleMin;
                                        fcgs.NextAnticlockwiseAngle = otherAngle;
                                    }

                                    if (otherAngle < fcgs.MinAngleInZPlane)
                                        fcgs.MinAngleInZPlane = otherAngle;
                                    if (otherAngle > fcgs.MaxAngleInZPlane)
                                        fcgs.MaxAngleInZPlane = otherAngle;
                                }
                                // Layers only count when top speakers are supported; LowerZ keeps
                                // the highest z below this speaker and HigherZ the lowest z above
                                // it.
                                if (Options.Options.SupportsTopSpeakers && otherDestComponent.ZPos != formatComponent.ZPos)
                                {
                                    bottomTopActive = true;
                                    if (otherDestComponent.ZPos < formatComponent.ZPos)
                                    {
                                        if ((fcgs.LowerZ == null) || (otherDestComponent.ZPos > fcgs.LowerZ))
                                            fcgs.LowerZ = otherDestComponent.ZPos;
                                    }
                                    else
                                    {
                                        if ((fcgs.HigherZ == null) || (otherDestComponent.ZPos < fcgs.HigherZ))
                                            fcgs.HigherZ = otherDestComponent.ZPos;
                                    }
                                }
                            }
                        }
                        fcgs.AngleActive = speakersInPlane > 1;
                        fcgs.FrontRearThetaActive = frontRearThetaActive;
                        fcgs.BottomTopActive = bottomTopActive;
                        // Only a component at exactly y = 0.5 in a plane without front/rear
                        // differences counts as a mid that can be split into front and rear.
                        fcgs.MidToBeTreatedAsFrontAndRear = (formatComponent.YPos == 0.5) && (!fcgs.FrontRearThetaActive);
                        if (fcgs.AngleActive)
                            formatSettings.FormatIsWide = true;
                        if (fcgs.FrontRearThetaActive)
                            formatSettings.FormatIsDeep = true;
                        if (fcgs.BottomTopActive)
                            formatSettings.FormatIsHigh = true;
                    }

                    // Add is used rather than assignment, so a component that already has an entry
                    // is not silently replaced.
                    s_componentInfo.Add(formatComponent, fcgs);

                    if (formatComponent == componentToSearchFor)
                        settingsToUse = fcgs;
                }
            }

            PriroraAssert.Assert(settingsToUse != null, "CalculateAndStoreComponentInfo failed to generate ComponentInfo for " + componentToSearchFor);
            return settingsToUse;
        }

        /// <summary>
        /// Converts a position to degrees: x is the horizontal offset and the second argument is
        /// the front/rear position, mapped from 0..1 onto +1..-1. Examples: (0, 0) gives 0, (1,
        /// 0.5) gives 90, (-1, 0) gives -45, and (0, 1) gives 180.
        /// </summary>
        private static double ViewControl(double x, double z)
        {
            double h = x;
            double f = 1 - (2 * (z - 0) / (1 - 0));
            return Math.Atan2(h, f) * 180 / Math.PI;
        }

        /// <summary>
        /// Defaults leave sources unrotated, unspread, unscaled in width and height, with no
        /// bottom/top offset and no LFE feed.
        /// </summary>
        public const double DefaultThetaAngle = 0;
        public const double DefaultThetaSpread = 0;
        public const double DefaultThetaWidth = 100;
        public const double DefaultBottomTopPan = 0;
        public const double DefaultHeight = 100;
        public const double DefaultLfeGainFactor = 0;
    }
}
