/*
 * Holds two fixed, ordered lists of enum values, one of AssignerRegularity and one of AutoSection,
 * for other code to read. Both are public static fields initialised once when the type is first
 * used. The readonly modifier fixes only the list reference, so the contents can still be changed,
 * and any change affects every reader.
 */
using PRIRORA.NetworkTypes;
using System.Collections.Generic;

namespace ViewModel
{
    internal class DriveScopeMemoryResolver
    {
        /// <summary>
        /// Holds 62 entries, mixing named members with cast integers, and the order is not numeric.
        /// A loop over the list sees this sequence, and IndexOf returns a position in the list
        /// rather than the enum's underlying value.
        /// </summary>
        public static readonly List<AssignerRegularity> previousKeywords = new List<AssignerRegularity>
        {
            (AssignerRegularity)6,
            (AssignerRegularity)7,
            (AssignerRegularity)10,
            (AssignerRegularity)11,
            AssignerRegularity.MicA,
            (AssignerRegularity)9,
            (AssignerRegularity)12,
            (AssignerRegularity)13,
            (AssignerRegularity)49,
            (AssignerRegularity)50,
            (AssignerRegularity)51,
            (AssignerRegularity)52,
            (AssignerRegularity)14,
            (AssignerRegularity)15,
            (AssignerRegularity)18,
            (AssignerRegularity)19,
            AssignerRegularity.Ch1A,
            (AssignerRegularity)17,
            (AssignerRegularity)20,
            (AssignerRegularity)21,
            (AssignerRegularity)30,
            (AssignerRegularity)38,
            (AssignerRegularity)39,
            (AssignerRegularity)35,
            (AssignerRegularity)36,
            (AssignerRegularity)37,
            (AssignerRegularity)54,
            (AssignerRegularity)55,
            (AssignerRegularity)56,
            (AssignerRegularity)57,
            (AssignerRegularity)31,
            (AssignerRegularity)32,
            (AssignerRegularity)58,
            (AssignerRegularity)59,
            (AssignerRegularity)60,
            (AssignerRegularity)61,
            (AssignerRegularity)75,
            (AssignerRegularity)27,
            (AssignerRegularity)24,
            (AssignerRegularity)25,
            (AssignerRegularity)26,
            (AssignerRegularity)3,
            (AssignerRegularity)5,
            AssignerRegularity.NotSet,
            (AssignerRegularity)1,
            (AssignerRegularity)2,
            (AssignerRegularity)4,
            (AssignerRegularity)22,
            (AssignerRegularity)23,
            (AssignerRegularity)28,
            (AssignerRegularity)29,
            (AssignerRegularity)33,
            (AssignerRegularity)34,
            (AssignerRegularity)40,
            (AssignerRegularity)41,
            (AssignerRegularity)42,
            (AssignerRegularity)43,
            (AssignerRegularity)44,
            (AssignerRegularity)45,
            (AssignerRegularity)53,
            (AssignerRegularity)70,
            (AssignerRegularity)71
        };

        /// <summary>
        /// Contains each underlying value from 0 through 46 exactly once, so the list is a
        /// reordering of that range. A position found by IndexOf therefore differs from the value
        /// itself. For example, (AutoSection)0 sits at index 32, and (AutoSection)4 sits at index
        /// 0.
        /// </summary>
        public static readonly List<AutoSection> urlInstance = new List<AutoSection>
        {
            (AutoSection)4,
            (AutoSection)5,
            (AutoSection)15,
            (AutoSection)46,
            (AutoSection)39,
            (AutoSection)17,
            (AutoSection)12,
            (AutoSection)7,
            (AutoSection)9,
            (AutoSection)40,
            (AutoSection)41,
            (AutoSection)11,
            (AutoSection)10,
            (AutoSection)8,
            (AutoSection)6,
            (AutoSection)28,
            (AutoSection)34,
            (AutoSection)35,
            (AutoSection)33,
            (AutoSection)37,
            (AutoSection)38,
            (AutoSection)36,
            (AutoSection)42,
            (AutoSection)43,
            (AutoSection)30,
            (AutoSection)29,
            (AutoSection)20,
            (AutoSection)31,
            (AutoSection)23,
            (AutoSection)32,
            (AutoSection)16,
            (AutoSection)27,
            (AutoSection)0,
            (AutoSection)1,
            (AutoSection)2,
            (AutoSection)3,
            (AutoSection)13,
            (AutoSection)14,
            (AutoSection)18,
            (AutoSection)19,
            (AutoSection)21,
            (AutoSection)22,
            (AutoSection)24,
            (AutoSection)25,
            (AutoSection)26,
            (AutoSection)44,
            (AutoSection)45
        };
    }


} // ViewModel
