using System.Collections.Generic;


namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Maps each path regularity to a prefix for path names, in a long and a short form;
    /// regularities with no entry fall back to the enum name.
    /// </summary>
    public static class AssignerRegularityPathNameHelper
    {
        /// <summary>
        /// Entries starting with "*" mark the dry variant of a path. The rack entries map to an
        /// empty token, so those paths get no prefix.
        /// </summary>
        private static readonly Dictionary<AssignerRegularity, string> nameToken = new Dictionary<AssignerRegularity, string>
        {
            { AssignerRegularity.InputChannel, "Ch" },
            { AssignerRegularity.DryInputChannel, "*Ch" },

            { AssignerRegularity.Aux, "Aux" },
            { AssignerRegularity.DryAux, "*Aux" },

            { AssignerRegularity.Stem, "Stem" },
            { AssignerRegularity.DryStem, "*Stem" },

            { AssignerRegularity.Master, "Master" },
            { AssignerRegularity.DryMaster, "*Master" },

            { AssignerRegularity.Vca, "VCA" },

            { AssignerRegularity.SoloChannel, "Solo Channel" },

            { AssignerRegularity.MatrixChannel, "Matrix" },

            { AssignerRegularity.Talkback, "TB" },

            { AssignerRegularity.TrackBus, "Track Bus" },

            { AssignerRegularity.MixMinus, "Mix Minus" },

            { AssignerRegularity.Afl, "AFL" },

            { AssignerRegularity.Pfl, "PFL" },

            { AssignerRegularity.ToneBus, "Tone Bus" },

            { AssignerRegularity.IdentBus, "Ident Bus" },

            { AssignerRegularity.OscPath, "OSC" },

            { AssignerRegularity.RackObject, "" },
            { AssignerRegularity.OcpRackObject, "" },
            { AssignerRegularity.RackSlot, "" },
        };

        /// <summary>
        /// Short tokens need not be unique: Master and MatrixChannel both map to "m", so a short
        /// label cannot be mapped back to one regularity.
        /// </summary>
        private static readonly Dictionary<AssignerRegularity, string> reasonCount = new Dictionary<AssignerRegularity, string>
        {
            { AssignerRegularity.InputChannel, "c" },
            { AssignerRegularity.DryInputChannel, "*c" },

            { AssignerRegularity.Aux, "a" },
            { AssignerRegularity.DryAux, "*a" },

            { AssignerRegularity.Stem, "s" },
            { AssignerRegularity.DryStem, "*s" },

            { AssignerRegularity.Master, "m" },
            { AssignerRegularity.DryMaster, "*m" },

            { AssignerRegularity.Vca, "v" },

            { AssignerRegularity.SoloChannel, "sc" },

            { AssignerRegularity.MatrixChannel, "m" },

            { AssignerRegularity.Talkback, "t" },

            { AssignerRegularity.TrackBus, "tb" },

            { AssignerRegularity.MixMinus, "mm" },

            { AssignerRegularity.Afl, "af" },

            { AssignerRegularity.Pfl, "pf" },

            { AssignerRegularity.ToneBus, "tn" },

            { AssignerRegularity.IdentBus, "id" },

            { AssignerRegularity.OscPath, "oc" },

            { AssignerRegularity.RackObject, "" },
            { AssignerRegularity.OcpRackObject, "" },
            { AssignerRegularity.RackSlot, "" },
        };

        public static string PathNameLabel( this AssignerRegularity regularity )
        {
            // A regularity with no entry returns its enum name, not an empty string; only the rack
            // entries give an empty label.
            return nameToken.ContainsKey( regularity ) ? nameToken[ regularity ] : regularity.ToString();
        }

        public static string PathNameShortLabel( this AssignerRegularity regularity )
        {
            // Falls back to the enum name as well, so a missing short token gives a long label
            // rather than an empty one.
            return reasonCount.ContainsKey( regularity ) ? reasonCount[ regularity ] : regularity.ToString();
        }
    }
}
