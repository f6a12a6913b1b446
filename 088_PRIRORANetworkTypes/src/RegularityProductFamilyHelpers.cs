/*
 * Answers whether a regularity belongs to the 12 or the 18 product family. At type initialisation
 * each set is turned into a bool array aligned with AllAssignerRegularities, and each lookup
 * indexes that array by the enum's numeric value. The answer is right only if each element's
 * position in AllAssignerRegularities equals its numeric value.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Static helper for Regularity entities.
    /// </summary>
    public static class RegularityProductFamilyHelpers
    {
        /// <summary>
        /// Static initialisers run in the order they are written. These sets must stay above the
        /// arrays that read them, or Contains would run on null.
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
            AssignerRegularity.PerPrirora12AflBus
        };

        private static readonly HashSet<AssignerRegularity> s_prirora18Regularities = 
            new HashSet<AssignerRegularity>
            {
                AssignerRegularity.PerPrirora18Unit,
                AssignerRegularity.PerPrirora18AnalogueInput,
                AssignerRegularity.PerPrirora18SpdifInput,
                AssignerRegularity.PerPrirora18AdatInput,
                AssignerRegularity.PerPrirora18PlaybackReturn,
                AssignerRegularity.PerPrirora18TalkbackChan,
                AssignerRegularity.PerPrirora18MonitorOut,
                AssignerRegularity.PerPrirora18LineOut,
                AssignerRegularity.PerPrirora18ExtraLineOut,
                AssignerRegularity.PerPrirora18HeadphoneOut,
                AssignerRegularity.PerPrirora18AflBus,
                AssignerRegularity.PerPrirora18UsbSend,
                AssignerRegularity.PerPrirora18SpdifOutput,
                AssignerRegularity.PerPrirora18AdatOutput
            };

        /// <summary>
        /// The array length equals the count of AllAssignerRegularities. A value whose number falls
        /// outside that range throws IndexOutOfRangeException in the lookup.
        /// </summary>
        private static readonly bool[] s_isPrirora12Regularity =
            AssignerRegularityHelper.AllAssignerRegularities
                .Select(curRegularity => s_prirora12Regularities.Contains(curRegularity))
                .ToArray();

        private static readonly bool[] s_isPrirora18Regularity =
            AssignerRegularityHelper.AllAssignerRegularities
                .Select(curRegularity => s_prirora18Regularities.Contains(curRegularity))
                .ToArray();

        /// <summary>
        /// For example, a value that casts to 5 returns element 5, which is the membership flag
        /// computed for the sixth entry of AllAssignerRegularities.
        /// </summary>
        public static bool IsPrirora12Regularity(this AssignerRegularity regularity) => s_isPrirora12Regularity[(int)regularity];
        public static bool IsPrirora18Regularity(this AssignerRegularity regularity) => s_isPrirora18Regularity[(int)regularity];
    }
}
