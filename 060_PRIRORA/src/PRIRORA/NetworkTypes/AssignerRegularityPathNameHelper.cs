/*
 * Supplies two labels per AssignerRegularity for path names. PathNameLabel reads nameToken, and
 * PathNameShortLabel reads reasonCount. Each falls back to the enum member name for regularities
 * that its table lacks. Both tables list the same regularities, so a regularity either has both
 * labels from the tables or falls back in both.
 */
using System.Collections.Generic;


namespace PRIRORA.NetworkTypes
{
    public static class AssignerRegularityPathNameHelper
    {
        /// <summary>
        /// Dry variants prefix the plain label with an asterisk, as in "Ch" and "*Ch". The three
        /// rack entries map to empty strings, so for them PathNameLabel returns "" rather than
        /// their member names.
        /// </summary>
        private static readonly Dictionary<AssignerRegularity, string> nameToken = new Dictionary<AssignerRegularity, string>
        {
            { AssignerRegularity.PerChan, "Ch" },
            { AssignerRegularity.PerDryChan, "*Ch" },

            { AssignerRegularity.PerAux, "Aux" },
            { AssignerRegularity.PerDryAux, "*Aux" },

            { AssignerRegularity.PerStem, "Stem" },
            { AssignerRegularity.PerDryStem, "*Stem" },

            { AssignerRegularity.PerMaster, "Master" },
            { AssignerRegularity.PerDryMaster, "*Master" },

            { AssignerRegularity.PerVca, "VCA" },

            { AssignerRegularity.PerSoloChan, "Solo Channel" },

            { AssignerRegularity.PerMatrixChan, "Matrix" },

            { AssignerRegularity.PerTalkbackChan, "TB" },

            { AssignerRegularity.PerTrackBus, "Track Bus" },

            { AssignerRegularity.PerMixMinus, "Mix Minus" },

            { AssignerRegularity.PerAflBus, "AFL" },

            { AssignerRegularity.PerPflBus, "PFL" },

            { AssignerRegularity.PerToneBus, "Tone Bus" },

            { AssignerRegularity.PerIdentBus, "Ident Bus" },

            { AssignerRegularity.PerOscControlPath, "OSC" },

            { AssignerRegularity.PerRackObject, "" },
            { AssignerRegularity.PerDspRackObject, "" },
            { AssignerRegularity.PerRackSlot, "" },
        };

        /// <summary>
        /// Same keys as nameToken with abbreviated values; dry variants again take a leading
        /// asterisk, as in "c" and "*c".
        /// </summary>
        private static readonly Dictionary<AssignerRegularity, string> reasonCount = new Dictionary<AssignerRegularity, string>
        {
            { AssignerRegularity.PerChan, "c" },
            { AssignerRegularity.PerDryChan, "*c" },

            { AssignerRegularity.PerAux, "a" },
            { AssignerRegularity.PerDryAux, "*a" },

            { AssignerRegularity.PerStem, "s" },
            { AssignerRegularity.PerDryStem, "*s" },

            { AssignerRegularity.PerMaster, "m" },
            { AssignerRegularity.PerDryMaster, "*m" },

            { AssignerRegularity.PerVca, "v" },

            { AssignerRegularity.PerSoloChan, "sc" },

            { AssignerRegularity.PerMatrixChan, "m" },

            { AssignerRegularity.PerTalkbackChan, "t" },

            { AssignerRegularity.PerTrackBus, "tb" },

            { AssignerRegularity.PerMixMinus, "mm" },

            { AssignerRegularity.PerAflBus, "af" },

            { AssignerRegularity.PerPflBus, "pf" },

            { AssignerRegularity.PerToneBus, "tn" },

            { AssignerRegularity.PerIdentBus, "id" },

            { AssignerRegularity.PerOscControlPath, "oc" },

            { AssignerRegularity.PerRackObject, "" },
            { AssignerRegularity.PerDspRackObject, "" },
            { AssignerRegularity.PerRackSlot, "" },
        };

        /// <summary>
        /// Example: PerAux gives "Aux", while PerBay, which is absent from nameToken, gives
        /// "PerBay".
        /// </summary>
        public static string PathNameLabel( this AssignerRegularity regularity )
        {
            return nameToken.ContainsKey( regularity ) ? nameToken[ regularity ] : regularity.ToString();
        }

        /// <summary>
        /// Example: PerSoloChan gives "sc", PerRackSlot gives the empty string, and an absent
        /// regularity such as PerConsole gives "PerConsole".
        /// </summary>
        public static string PathNameShortLabel( this AssignerRegularity regularity )
        {
            return reasonCount.ContainsKey( regularity ) ? reasonCount[ regularity ] : regularity.ToString();
        }
    }
}
