using System;
using System.Collections.Generic;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Helpers for determining which product family an AssignerRegularity describes (In an incomplete way, it's not enough to pack
    /// all this stuff into enums so there's no guarantee something doesn't mix-and match, and indeed AssignerRegularity
    /// isn't used for this so doesn't touch this arguably misguided scheme.  This is simpler for now.
    /// </summary>
    public static class RegularityProductFamilyHelpers
    {
        /// <summary>
        /// Membership set that decides whether a regularity belongs to the Prirora12 family.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> s_prirora12Regularities = new HashSet<AssignerRegularity>
        {
            AssignerRegularity.PerPrirora12Unit,
            AssignerRegularity.PerPrirora12AnalogueInput,
            AssignerRegularity.PerPrirora12DigitalInput,
            AssignerRegularity.PerPrirora12PlaybackReturn,
            AssignerRegularity.PerPrirora12TalkbackChan,
            AssignerRegularity.PerPrirora12MonitorOut,
            AssignerRegularity.PerPrirora12LineOut,
            AssignerRegularity.PerPrirora12HeadphoneOut,
            AssignerRegularity.PerPrirora12AflBus,
        };

        /// <summary>
        /// Any regularity not listed in the set returns false.
        /// </summary>
        public static bool IsPrirora12Regularity(this AssignerRegularity regularity)
        {
            return s_prirora12Regularities.Contains(regularity);
        }
    }
}
