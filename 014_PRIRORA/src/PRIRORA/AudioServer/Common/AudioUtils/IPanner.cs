/*
 * Declares the panning contracts. One is a source of fold-down gain parameters that raises change
 * notifications. Another is the set of pan parameters. The rest are gain queries that map a source
 * leg onto a destination format component. A full panner is given its source format components and
 * then answers per-leg gains. It also reports whether a pan parameter applies to a given
 * destination, since an inactive parameter's value is ignored.
 */
using System.Collections.Generic;
using PRIRORA.AudioServer.Common.AudioUtils;

namespace PRIRORA.AudioServer.Common.AudioUtils
{
    public interface IProvidesXyPannerFolddownParams
    {
        double CentreGain { get; }
        double SurroundGain { get; }
        double SideToFrontGain { get; }
        double SideToRearGain { get; }
        double TopGain { get; }
        double SurroundFolddownOverallGain { get; }
        double StereoFolddownOverallGain { get; }

        event System.EventHandler FolddownParamsChanged;
        event System.EventHandler FolddownParamsChangedAndApplied;
    }
    
    public enum PanParameter
    {
        LeftRight,
        Width,
        FrontRear,
        Depth,
        BottomTop,
        Height,
        Divergence,
        FrontRearDivergence,
        LfeGain,
        FeedLfeOnly,
        ThetaAngle,
        ThetaWidth,
        ThetaSpread,
        LeftLegLeftRight,
        CentreLegLeftRight,
        RightLegLeftRight,
        Balance
    }
    
    public interface IPannerGains
    {
        /// <summary>
        /// Gain applied from one source leg, picked by index, into one destination format
        /// component.
        /// </summary>
        double GetPanningGain(FormatComponent destComponent, int sourceLegIndex);
        int NumInUseSourceLegs { get; }
    }

    public interface IPanner : IPannerGains
    {
        void SetSourceFormatComponents(IReadOnlyList<FormatComponent> formatComponents);

        /// <summary>
        /// If a pan parameter is inactive, its value is ignored.
        /// </summary>
        bool ParameterIsActive(PanParameter panParameter, FormatComponent destComponent);
    }
}
