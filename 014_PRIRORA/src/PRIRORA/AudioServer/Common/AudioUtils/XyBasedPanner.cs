/*
 * Builds and caches, per format component, a description of where it sits among the other
 * components of its parent format: its nearest neighbours left/right, front/back and below/above,
 * and which pan axes are active. A lookup that misses the cache computes entries for every
 * component of that format at once, so later lookups for siblings are cache hits. All components
 * of one format share a single FormatInfo whose wide, deep, high and sub flags are combined from
 * all of them. CalculateFolddownTrim compares source and destination entries to build a
 * multiplicative gain correction for folding one layout down onto another.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.Common.AudioUtils
{
    /// <summary>
    /// Utility implementation of a panner that uses an X,Y,Z representation of the source and listening (destination) positions.
    /// </summary>
    /// <remarks>
    /// Note XyBasedPanner does not implement PanValueDescription or PanValueDisplayName
    /// </remarks>
    public abstract class XyBasedPanner : Panner
    {
        protected XyBasedPanner()
        {
        }

        #region private properties and methods
        /// <summary>
        /// Static cache shared by all panner instances, keyed by component and filled one whole
        /// format at a time by CalculateAndStoreComponentInfo.
        /// </summary>
        private static readonly Dictionary<FormatComponent, ComponentInfo> s_componentInfos = new Dictionary<FormatComponent, ComponentInfo>();
        /// <summary>
        /// Guards every read and write of s_componentInfos.
        /// </summary>
        private static readonly object s_componentInfosLock = new object();
        #endregion

        #region protected properties

        /// <summary>
        /// Look up ComponentInfo for the given component
        /// </summary>
        /// <param name="component">the component</param>
        /// <returns>ComponentInfo for this component</returns>
        protected static ComponentInfo GetComponentInfo(FormatComponent component)
        {
            // CalculateAndStoreComponentInfo takes this same lock again; C# lock is re-entrant on
            // the same thread, so the nested acquire does not block.
            lock (s_componentInfosLock)
            {
                if (!s_componentInfos.TryGetValue(component, out ComponentInfo ret))
                {
                    // A miss computes and stores entries for all components of the component's
                    // parent format, not just this one.
                    ret = CalculateAndStoreComponentInfo(component);
                }
                return ret;
            }
        }

        /// <summary>
        /// Work out the ComponentInfo for the given component based on position relative to others in the layout of the format. Updates s_componentInfos and returns the specific ComponentInfo for component.
        /// </summary>
        private static ComponentInfo CalculateAndStoreComponentInfo(FormatComponent component)
        {
            ComponentInfo ret = null;

            lock (s_componentInfosLock)
            {
                Format format = component.ParentFormat;
                // One FormatInfo object is shared by every ComponentInfo of this format, so flags
                // set while visiting later components are also seen through earlier ones.
                FormatInfo format_info = new FormatInfo()
                {
                    FormatIsWide = false,
                    FormatIsDeep = false,
                    FormatIsHigh = false,
                    FormatContainsSub = false,
                };
                // Every component is added to the cache with Dictionary.Add, which throws on a
                // duplicate key, so no component of this format may already be cached when this
                // runs.
                foreach (FormatComponent keyword in format.FormatComponents)
                {
                    ComponentInfo componentInfo = new ComponentInfo()
                    {
                        FormatInfo = format_info,
                        LeftX = null,
                        RightX = null,
                        ForwardY = null,
                        BackwardY = null,
                        HigherZ = null,
                        LowerZ = null,
                        BottomTopActive = false,
                        LeftRightActive = false,
                        FrontRearActive = false,
                        DivergenceActive = false,
                        FrontRearDivergenceActive = false,
                        MidToBeTreatedAsFrontAndRear = false,
                    };
                    // Sub components keep the default entry: no neighbours and every axis flag
                    // false; they only mark the format as containing a sub.
                    if (keyword.ComponentType == FormatComponentType.Sub)
                    {
                        format_info.FormatContainsSub = true;
                    }
                    else if (keyword.ComponentType == FormatComponentType.Xyz)
                    {
                        // Starts at 1 to count this component itself, so a value of 1 means it is
                        // alone on its row.
                        int other_keywords_count = 1;
                        // Seeded with this component's own Y so the count is the number of
                        // distinct depths at this height.
                        HashSet<double> diff_y_vals = new HashSet<double> { keyword.YPos };
                        bool non_horizontal = false;
                        foreach (FormatComponent other_keyword in format.FormatComponents)
                        {
                            if (other_keyword != keyword && other_keyword.ComponentType == FormatComponentType.Xyz)
                            {
                                // Same row means equal Y and Z; LeftX ends as the largest X below
                                // this one and RightX as the smallest X above it. For a row at X
                                // -1, 0 and 1, the component at 0 gets LeftX -1, RightX 1 and a
                                // count of 3.
                                if (other_keyword.YPos == keyword.YPos && other_keyword.ZPos == keyword.ZPos)
                                {
                                    other_keywords_count++;
                                    if (other_keyword.XPos < keyword.XPos && (!componentInfo.LeftX.HasValue || other_keyword.XPos > componentInfo.LeftX.Value))
                                    {
                                        componentInfo.LeftX = other_keyword.XPos;
                                    }
                                    if (other_keyword.XPos > keyword.XPos && (!componentInfo.RightX.HasValue || other_keyword.XPos < componentInfo.RightX.Value))
                                    {
                                        componentInfo.RightX = other_keyword.XPos;
                                    }
                                }
                                // Any other component at the same height but a different depth
                                // counts, whatever its X; ForwardY is the nearest smaller Y and
                                // BackwardY the nearest larger Y.
                                if (other_keyword.YPos != keyword.YPos && other_keyword.ZPos == keyword.ZPos)
                                {
                                    diff_y_vals.Add(other_keyword.YPos);
                                    if (other_keyword.YPos < keyword.YPos && (!componentInfo.ForwardY.HasValue || other_keyword.YPos > componentInfo.ForwardY.Value))
                                    {
                                        componentInfo.ForwardY = other_keyword.YPos;
                                    }
                                    if (other_keyword.YPos > keyword.YPos && (!componentInfo.BackwardY.HasValue || other_keyword.YPos < componentInfo.BackwardY.Value))
                                    {
                                        componentInfo.BackwardY = other_keyword.YPos;
                                    }
                                }

                                // Height neighbours are gathered only when top speakers are
                                // supported; otherwise Z differences are ignored and
                                // BottomTopActive stays false.
                                if (Options.Options.SupportsTopSpeakers && other_keyword.ZPos != keyword.ZPos)
                                {
                                    non_horizontal = true;
                                    if (other_keyword.ZPos < keyword.ZPos && (!componentInfo.LowerZ.HasValue || other_keyword.ZPos > componentInfo.LowerZ.Value))
                                    {
                                        componentInfo.LowerZ = other_keyword.ZPos;
                                    }
                                    if (other_keyword.ZPos > keyword.ZPos && (!componentInfo.HigherZ.HasValue || other_keyword.ZPos < componentInfo.HigherZ.Value))
                                    {
                                        componentInfo.HigherZ = other_keyword.ZPos;
                                    }
                                }
                            }
                        }
                        // Two or more on the row enable left/right panning, three or more enable
                        // divergence; the same 2 and 3 thresholds apply to distinct depths. Depths
                        // 0, 0.5 and 1 give FrontRearActive and FrontRearDivergenceActive.
                        componentInfo.LeftRightActive = other_keywords_count > 1;
                        componentInfo.DivergenceActive = other_keywords_count > 2;
                        componentInfo.FrontRearActive = diff_y_vals.Count > 1;
                        componentInfo.FrontRearDivergenceActive = diff_y_vals.Count > 2;
                        componentInfo.BottomTopActive = non_horizontal;
                        // Set only for a component at exactly Y 0.5 with no other depth at its
                        // height.
                        componentInfo.MidToBeTreatedAsFrontAndRear = keyword.YPos == 0.5 && !componentInfo.FrontRearActive;

                        // Format flags are only ever set to true here, so a format is wide, deep
                        // or high if any of its components is.
                        if (componentInfo.LeftRightActive)
                        {
                            format_info.FormatIsWide = true;
                        }
                        if (componentInfo.FrontRearActive)
                        {
                            format_info.FormatIsDeep = true;
                        }
                        if (componentInfo.BottomTopActive)
                        {
                            format_info.FormatIsHigh = true;
                        }
                    }

                    s_componentInfos.Add(keyword, componentInfo);
                    if (keyword == component)
                    {
                        ret = componentInfo;
                    }
                }
            }
            // ret stays null only if the component is absent from its own parent format's
            // component list.
            PriroraAssert.Assert(ret != null, "CalculateAndStoreComponentInfo failed to generate ComponentInfo for " + component);
            return ret;
        }

        /// <summary>
        /// Calculate amount to change gains due to folddown from one format to another
        /// </summary>
        /// <param name="sourceComponent">input component</param>
        /// <param name="destComponent">output component</param>
        protected double CalculateFolddownTrim(FormatComponent sourceComponent, FormatComponent destComponent, double? sourceComponentVirtualYPosition = null)
        {
            // The virtual Y replaces the source's Y only in the surround and side-surround tests
            // below; the destination's own YPos is always used.
            double sourceComponentYPosition = sourceComponentVirtualYPosition ?? sourceComponent.YPos;
            ComponentInfo destInfo = GetComponentInfo(destComponent);
            ComponentInfo sourceInfo = GetComponentInfo(sourceComponent);
            // Starts at unity and each independent block below multiplies in its factor, so
            // several corrections can combine; the result stays 1.0 when no block applies.
            double ret = 1.0;

            // folding centre stereo down onto non-divergent system, split
            if (sourceInfo.DivergenceActive && sourceComponent.XPos == 0)
            {
                // Applies to the centre component (X 0) of a source row that has divergence.
                if (!destInfo.DivergenceActive)
                {
                    ret *= XyPannerFolddownParams.CentreGain * s_nominalPlus3dB;
                }
                if (!destInfo.LeftRightActive)
                {
                    ret *= s_nominalPlus3dB;
                }
            }

            // folding surround down onto non-deep system (overall gain plus extra if rear)
            if (sourceInfo.FormatInfo.FormatIsDeep && !destInfo.FormatInfo.FormatIsDeep)
            {
                // Only a source at exactly Y 1 gets the extra surround gain; every source in a
                // deep-to-non-deep fold gets the overall gain.
                if (sourceComponentYPosition == 1)
                {
                    ret *= XyPannerFolddownParams.SurroundGain;
                }
                ret *= XyPannerFolddownParams.SurroundFolddownOverallGain;
            }

            // folding divergent side surrounds onto non-divergent system
            if (sourceInfo.FrontRearDivergenceActive && sourceComponentYPosition == 0.5 && !destInfo.FrontRearDivergenceActive)
            {
                // A destination with depth takes the side-surround share on its front (Y 0) or
                // rear (Y 1) component; any other destination Y gets no factor here.
                if (destInfo.FrontRearActive)
                {
                    if (destComponent.YPos == 0)
                    {
                        ret *= XyPannerFolddownParams.SideToFrontGain * s_nominalPlus3dB;
                    }
                    else if (destComponent.YPos == 1)
                    {
                        ret *= XyPannerFolddownParams.SideToRearGain * s_nominalPlus3dB;
                    }
                }
                else
                {
                    // With no depth in the destination, the side-to-front share and the
                    // side-to-rear share, scaled by the surround gain, are added into one factor.
                    ret *= XyPannerFolddownParams.SideToFrontGain + XyPannerFolddownParams.SideToRearGain * XyPannerFolddownParams.SurroundGain;
                }
            }

            // folding height down onto non-height system (overall gain plus extra if up)
            if (sourceInfo.FormatInfo.FormatIsHigh && !destInfo.FormatInfo.FormatIsHigh)
            {
                // Only a source above Z 0 gets the extra top gain; every source in a
                // high-to-non-high fold gets the overall gain.
                if (sourceComponent.ZPos > 0)
                {
                    ret *= XyPannerFolddownParams.TopGain;
                }
                ret *= XyPannerFolddownParams.SurroundFolddownOverallGain;
            }

            // folding front/rear source to non-deep order makes it louder because there's only one output rather than two spaced out
            if (sourceInfo.FrontRearActive && destInfo.FormatInfo.FormatIsDeep && !destInfo.FrontRearActive)
            {
                // Applies when the destination format has depth but this destination component has
                // no other depth at its height.
                ret *= s_nominalMinus3dB;
            }

            // folding stereo source to non-stereo
            if (sourceInfo.FormatInfo.FormatIsWide && !destInfo.FormatInfo.FormatIsWide)
            {
                ret *= XyPannerFolddownParams.StereoFolddownOverallGain;
            }

            return ret;
        }

        #endregion

        #region helper classes

        /// <summary>
        /// ComponentInfo reflects the relative position of a format component from the centre of the speaker layout.
        /// </summary>
        protected class ComponentInfo
        {
            /// <summary>
            /// LeftX, RightX, ForwardY, BackwardY, HigherZ and LowerZ are null when no component of
            /// the same format lies in that direction.
            /// </summary>
            public double? LeftX { get; set; }
            public double? RightX { get; set; }
            public bool LeftRightActive { get; set; }
            public double? ForwardY { get; set; }
            public double? BackwardY { get; set; }
            public bool FrontRearActive { get; set; }
            public double? HigherZ { get; set; }
            public double? LowerZ { get; set; }
            public bool BottomTopActive { get; set; }
            public bool DivergenceActive { get; set; }
            public bool FrontRearDivergenceActive { get; set; }
            public bool MidToBeTreatedAsFrontAndRear { get; set; }
            public FormatInfo FormatInfo { get; set; }
        };

        /// <summary>
        /// Flags for a whole format, filled in as its components are visited and shared by
        /// reference across all their ComponentInfo entries.
        /// </summary>
        protected class FormatInfo
        {
            public bool FormatContainsSub { get; set; }
            public bool FormatIsWide { get; set; }
            public bool FormatIsDeep { get; set; }
            public bool FormatIsHigh { get; set; }
        };
        #endregion
    }
}
