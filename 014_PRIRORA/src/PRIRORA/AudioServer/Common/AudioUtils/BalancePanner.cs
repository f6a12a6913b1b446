using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.Common.AudioUtils
{
    /// <summary>
    /// Balance panner: pans between left/right onto the destination's front row; LFE passes through
    /// </summary>
    public class BalancePanner : Panner
    {
        /// <summary>
        /// Zero balance is centre, so a new panner feeds left and right legs equally.
        /// </summary>
        private const double _DefaultBalance = 0;
        public const double DefaultBalance = _DefaultBalance;

        /// <summary>
        /// Zero means that, by default, a source without a sub feeds nothing onto a sub
        /// destination.
        /// </summary>
        private const double _DefaultLfeGainFactor = 0;
        public const double DefaultLfeGainFactor = _DefaultLfeGainFactor;

        private double m_balance = _DefaultBalance;
        private double m_lfeGainFactor = _DefaultLfeGainFactor;
        private readonly bool m_colorEnabled;
        // If true, Balance control affects pan gain onto mono destination components

        #region Calculated parameters: storage and properties
        /// <summary>
        /// Initializes a new instance of the <see cref="BalancePanner"/> class,
        /// gains calculated based on Balance
        /// </summary>
        /// <param name="allowBalanceControlOntoMonoDests">is true, balance control
        /// is applied to gains onto mono destinations; if false, Balance control
        /// is only applied onto destinations with centre and wide components.
        /// This should be false for regular L/R panners, or true for panners whose
        /// destinations don't include mono components</param>
        public BalancePanner(bool allowBalanceControlOntoMonoDests)
        {
            // When true, Balance also scales gains onto a single centre destination, provided the
            // source row has width.
            m_colorEnabled = allowBalanceControlOntoMonoDests;
            // Folddown trims come from the shared default parameters, so a change to those shared
            // parameters changes this panner's trims too.
            SetPannerFolddownParams(XyPanner.DefaultPannerFolddownParams);
            m_balance = 0;
        }
        #endregion Private data

        #region Helper functions
        private static readonly SeverityTraceSource s_tracer = new SeverityTraceSource("BalancePanner");

        private static readonly Dictionary<FormatComponent, ComponentInfo> s_fmtInfoCache =
            new Dictionary<FormatComponent, ComponentInfo>();
        private static readonly object s_fmtLock = new object();

        /// <summary>
        /// Component info is cached per component, across all panners, under one static lock. The
        /// first lookup of any component fills the cache for every component in its format.
        /// </summary>
        protected static ComponentInfo GetComponentInfo(FormatComponent component)
        {
            ComponentInfo result;
            lock(s_fmtLock)
            {
                // A miss computes and adds entries for the whole parent format. A later miss for a
                // sibling component would therefore not happen, because all siblings are already
                // cached.
                if(!s_fmtInfoCache.TryGetValue(component, out result))
                {
                    result = CalculateAndStoreComponentInfo(component);
                }
            }
            return result;
        }

        /// <summary>
        /// This must be called only for a component whose format has not been cached yet.
        /// Dictionary.Add throws on a key that is already present, so a second pass over the same
        /// format would fail.
        /// </summary>
        private static ComponentInfo CalculateAndStoreComponentInfo(FormatComponent component)
        {
            ComponentInfo result = null;
            lock(s_fmtLock)
            {
                var fmt = component.ParentFormat;
                // One FormatInfo instance is shared by every component of the format. Flags set
                // while visiting later components are therefore seen by the earlier ones.
                var fmtInfo = new FormatInfo { FormatContainsSub = false, FormatIsWide = false };

                // Enumerate the format's components, caching info for each of them
                foreach (var srcComponent in fmt.FormatComponents)
                {
                    var compInfo = new ComponentInfo();
                    compInfo.FormatInfo = fmtInfo;
                    compInfo.RowHasCentreComponent = compInfo.RowHasWidth = false;

                    // Only Low and Normal components get row flags. Components of any other type
                    // keep every row flag false.
                    if (srcComponent.ComponentType == FormatComponentType.Sub)
                    {
                        fmtInfo.FormatContainsSub = true;
                    }
                    else if (srcComponent.ComponentType == FormatComponentType.Xyz)
                    {
                        // Count the number of components on same row
                        var compCount = 1;
                        var hasCentre = false;
                        var rowHasDepth = false;
                        var formatHasHeight = false;

                        foreach (var destFmtComponent in fmt.FormatComponents)
                        {
                            if (destFmtComponent.ComponentType == FormatComponentType.Xyz)
                            {
                                // Equal ZPos and YPos means the same row. Equal ZPos with a
                                // different YPos means another row in depth.
                                if (destFmtComponent.ZPos == srcComponent.ZPos)
                                {
                                    if (destFmtComponent.YPos == srcComponent.YPos)
                                    {
                                        if (destFmtComponent.XPos == 0)
                                        {
                                            hasCentre = true;
                                        }

                                        if (!ReferenceEquals(destFmtComponent, srcComponent))
                                        {
                                            compCount++;
                                        }
                                    }
                                    else
                                    {
                                        rowHasDepth = true;
                                    }
                                }
                                else
                                {
                                    // Another Normal component on a different layer (ZPos) makes
                                    // the format high; a sub does not.
                                    formatHasHeight = true;
                                }
                            }
                        }

                        compInfo.RowHasWidth = (compCount > 1);
                        compInfo.RowHasCentreComponent = hasCentre;

                        if (compInfo.RowHasWidth)
                        {
                            fmtInfo.FormatIsWide = true;
                        }
                        if (rowHasDepth)
                        {
                            fmtInfo.FormatIsDeep = true;
                        }
                        if (formatHasHeight)
                        {
                            fmtInfo.FormatIsHigh = true;
                        }
                    }

                    // This adds every component of the format, not only the one requested.
                    s_fmtInfoCache.Add(srcComponent, compInfo);

                    // Return the info for the component that was passed in to this function
                    if (ReferenceEquals(srcComponent, component))
                    {
                        result = compInfo;
                    }
                }
            }

            // The result is null only if the requested component is not among its parent format's
            // components.
            PriroraAssert.Assert((result != null), "BalancePanner.CalculateAndStoreComponentInfo failed to generate " +
                          "ComponentInfo for " + component?.ToString());

            return result;
        }
        #endregion Helper functions

        #region Parameter setting
        /// <summary>
        /// Sets the panning parameters. These get stored and used to calculate all gains onto
        /// appropriate destination format components.
        /// </summary>
        /// <param name="balance">(value between -1 and 1) Stereo pan position: -1 full left, 0 centre,
        /// 1 full right</param>
        /// <param name="lfeGainFactor">Gain factor applied onto LFE destinations</param>
        /// <returns>True if non-null parameters were passed in, and at least one of those
        /// represents a change in value from what was previously set</returns>
        public bool SetPanParameters(double? balance = null, double? lfeGainFactor = null)
        {
            var changed = false;
            lock(m_lock)
            {
                // Passing null leaves that parameter unchanged. Gains are invalidated only when a
                // value really differs from the stored one.
                if (balance.HasValue && (m_balance != balance.Value))
                {
                    m_balance = balance.Value;
                    changed = true;
                }
                if (lfeGainFactor.HasValue && (m_lfeGainFactor != lfeGainFactor.Value))
                {
                    m_lfeGainFactor = lfeGainFactor.Value;
                    changed = true;
                }
            }

            // Gains are invalidated outside the lock, after both fields have been updated, so a
            // recalculation sees both new values together.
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
        /// Balance is only applicable if dest has > 1 width component, or a destination mono component
        /// with colorEnabled</returns>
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
                    // LFE gain applies only when the source format has no sub, onto a sub destination
                    case PanParameter.LfeGain:
                        // The LFE gain only has an effect when a Normal source with no sub in its
                        // format is being sent to a sub destination.
                        result = (!sourceCompInfo.FormatInfo.FormatContainsSub
                                    && (destComponent.ComponentType == FormatComponentType.Sub));
                        break;
                    case PanParameter.Balance:
                        // Balance control can be used if the destination component is on a row with > 1
                        // normal (non-sub) components; OR if "color panning" (application of balance control
                        // onto single mono output component) is enabled, and the source component is
                        // on a multiple-wide row
                        result = (destCompInfo.RowHasWidth || ((m_colorEnabled) && sourceCompInfo.RowHasWidth));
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
                var sourceCompInfo = GetComponentInfo(sourceComponent);
                var destFormatType = destComponent.ComponentType;
                // A sub feeds a sub at unity gain, and Balance is not applied to it.
                if((sourceCompType == FormatComponentType.Sub) && (destFormatType == FormatComponentType.Sub))
                {
                    gain = 1;
                }
                else if(sourceCompType == FormatComponentType.Xyz)
                {
                    if (destFormatType == FormatComponentType.Xyz)
                    {
                        gain = 1;
                    }
                    else if (destFormatType == FormatComponentType.Sub)
                    {
                        // When the source format has its own sub, Normal sources never also feed
                        // the sub destination.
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
                    // A zero gain skips the balance calculation, which also avoids looking up
                    // component info.
                    if (gain != 0)
                    {
                        gain *= CalculateBalanceGain(sourceComponent, destComponent);
                    }
                }
                else
                {
                    // Do not pass non-sub dry sources to sub speakers etc!
                    gain = 0;
                }
            }
            if (s_tracer.Switch.ShouldTrace(TraceEventType.Information))
            {
                s_tracer.TraceEvent(TraceEventType.Information, 0,
                        "PanGain for {0} onto {1}, balance {2} lfe gain factor {3} gives gain {4}",
                    sourceComponent?.ToString() ?? "NULL", destComponent, m_balance, m_lfeGainFactor, gain);
            }
            return gain;
        }

        private double CalculateBalanceGain(FormatComponent sourceComponent, FormatComponent destComponent)
        {
            double gain;
            FormatComponent dimCompare;

            // A sub destination is balanced as if it were the single component of the mono format,
            // so it counts as a centre with no width.
            switch (destComponent.ComponentType)
            {
                case FormatComponentType.Sub:
                    dimCompare = StandardFormats.MonoFormat.FormatComponents[0];
                    break;
                default:
                    dimCompare = destComponent;
                    break;
            }

            var destCompInfo = GetComponentInfo(dimCompare);

            // Only the front row of the normal layer (Y 0, Z 0) receives any gain. Every other
            // destination row gets 0.
            if ((dimCompare.YPos == 0 && dimCompare.ZPos == 0))
            {
                // With colour off and a single-component destination row, Balance is ignored and
                // the gain stays at unity before the trims.
                if (!m_colorEnabled && !destCompInfo.RowHasWidth)
                {
                    gain = 1;
                }
                else if (sourceComponent.XPos == 0 && dimCompare.XPos == 0)
                {
                    gain = 1;
                }
                else if ((sourceComponent.XPos == 0) && (destCompInfo.RowHasCentreComponent))
                {
                    // Centre source goes only onto the destination's centre component
                    gain = 0;
                }
                else if (sourceComponent.XPos < 0 && dimCompare.XPos > 0 || sourceComponent.XPos > 0 && dimCompare.XPos < 0)
                {
                    // Source and destination on opposite sides: no gain
                    gain = 0;
                }
                else if (sourceComponent.XPos <= 0 && dimCompare.XPos <= 0)
                {
                    // A left or centre source onto a left or centre destination takes the left
                    // balance gain. A centre-to-centre pair was already caught above, so here at
                    // least one of the two is left.
                    gain = StereoBalanceGains.GetLeftBalanceGain(m_balance);
                }
                else if (sourceComponent.XPos >= 0 && dimCompare.XPos >= 0)
                {
                    gain = StereoBalanceGains.GetRightBalanceGain(m_balance);
                }
                else
                {
                    gain = 0;
                }

                // Centre source onto a row without a centre component is reduced by 3dB
                if (sourceComponent.XPos == 0 && (!destCompInfo.RowHasCentreComponent))
                {
                    gain *= s_nominalMinus3dB;
                }

                // Finally apply the folddown trim parameters: sub-functions will do nothing if the
                // given format doesn't have the specific component
                gain *= CalculateFolddownTrim(sourceComponent, dimCompare);
            }
            else
            {
                gain = 0;
            }

            return gain;
        }

        /// <summary>
        /// This returns a product of factors, starting from 1.0. Each condition multiplies in at
        /// most its own trims. For example, a high but not deep source that is wide, folding onto a
        /// non-wide destination, picks up SurroundFolddownOverallGain times
        /// StereoFolddownOverallGain, plus TopGain for a component with Z above 0.
        /// </summary>
        protected double CalculateFolddownTrim(FormatComponent sourceComponent, FormatComponent destComponent)
        {
            var height = sourceComponent.YPos;
            var destCompInfo = GetComponentInfo(destComponent);
            var srcCompInfo = GetComponentInfo(sourceComponent);
            var result = 1.0;
            // This is a centre source on a row that has width. The boosts here can cancel the 3dB
            // cut applied by the caller.
            if (srcCompInfo.RowHasWidth && sourceComponent.XPos == 0)
            {
                // src component is centre on a wide row: if dest has no centre component,
                // apply the centre gain plus 3dB
                if (!destCompInfo.RowHasCentreComponent)
                {
                    result *= XyPannerFolddownParams.CentreGain * s_nominalPlus3dB;
                }

                // If dest doesn't have width, apply a further 3dB
                if (!destCompInfo.RowHasWidth)
                {
                    result *= s_nominalPlus3dB;
                }
            }

            if (srcCompInfo.FormatInfo.FormatIsDeep)
            {
                // Source has more than one row: apply the surround trims
                if (height == 1)
                {
                    result *= XyPannerFolddownParams.SurroundGain;
                }

                result *= XyPannerFolddownParams.SurroundFolddownOverallGain;
            }

            // FormatIsHigh is set only by Normal components on more than one layer; a sub does not
            // set it.
            if (srcCompInfo.FormatInfo.FormatIsHigh)
            {
                // Source has components off the normal layer: trim the top components
                if (sourceComponent.ZPos > 0)
                {
                    result *= XyPannerFolddownParams.TopGain;
                }

                result *= XyPannerFolddownParams.SurroundFolddownOverallGain;
            }

            // The stereo trim applies only when folding a wide source onto a destination that is
            // not wide.
            if (srcCompInfo.FormatInfo.FormatIsWide && !destCompInfo.FormatInfo.FormatIsWide)
            {
                result *= XyPannerFolddownParams.StereoFolddownOverallGain;
            }

            return result;
        }

        /// <summary>
        /// Helper structure to be cached, for each component in a format
        /// </summary>
        protected class ComponentInfo
        {
            public bool RowHasCentreComponent { get; set; }
            public bool RowHasWidth { get; set; }
            public FormatInfo FormatInfo { get; set; }
        }

        /// <summary>
        /// Helper structure for ComponentInfo to be cached, for each component in a format
        /// </summary>
        protected class FormatInfo
        {
            public bool FormatContainsSub { get; set; }
            public bool FormatIsWide { get; set; }
            public bool FormatIsDeep { get; set; }
            public bool FormatIsHigh { get; set; }
        }
        #endregion Overrides
    }
}
