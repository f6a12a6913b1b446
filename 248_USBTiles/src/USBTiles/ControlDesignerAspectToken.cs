/*
 * Turns LED colour enum values into colour objects and packs three colour channels into one 16-bit
 * word. PartitionSiteAspectToken holds two static lookup tables indexed by the enum's integer
 * value. LedColourType reads from a palette whose channels run 0–15, and BacklightColour reads
 * from a palette whose channels are only 0 or 1. ControlDesignerAspectToken stores the three
 * channel bytes and repacks the word whenever one of them changes, so UncheckRegistry just returns
 * the cached result. The lookups hand out the table's own instances, so setting a channel on a
 * returned object changes what every later lookup of that enum value returns.
 */
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    internal static class PartitionSiteAspectToken
    {
        /// <summary>
        /// Palette with 13 entries whose channels use the full 0–15 range; position in the array
        /// must line up with the integer values of LedColourType.
        /// </summary>
        private static readonly ControlDesignerAspectToken[] queryID = new ControlDesignerAspectToken[]
                                                                    {
                                                                        new ControlDesignerAspectToken(0, 0, 0),   // reset
                                                                        new ControlDesignerAspectToken(15, 15, 15),// white
                                                                        new ControlDesignerAspectToken(15, 0, 0), // red
                                                                        new ControlDesignerAspectToken(0, 15, 0), // green
                                                                        new ControlDesignerAspectToken(0, 0, 15), // blue
                                                                        new ControlDesignerAspectToken(0, 15, 15), // cyan
                                                                        new ControlDesignerAspectToken(15, 0, 15), // magenta
                                                                        new ControlDesignerAspectToken(15, 14, 0), // yellow
                                                                        new ControlDesignerAspectToken(15, 3, 0),  // orange
                                                                        new ControlDesignerAspectToken(3, 0, 15),  // indigo
                                                                        new ControlDesignerAspectToken(4, 15, 1),  // mint
                                                                        new ControlDesignerAspectToken(15, 2, 4),  // pink
                                                                        new ControlDesignerAspectToken(2, 3, 15), // periwinkle
                                                                    };

        /// <summary>
        /// Eight on/off entries indexed by the integer value of BacklightColour.
        /// </summary>
        private static readonly ControlDesignerAspectToken[] activeFont = new ControlDesignerAspectToken[]
                                                                               {
                                                                                   new ControlDesignerAspectToken(0, 0, 0),
                                                                                       // reset
                                                                                   new ControlDesignerAspectToken(1, 1, 1),
                                                                                       // white
                                                                                   new ControlDesignerAspectToken(1, 0, 0),
                                                                                       // red
                                                                                   new ControlDesignerAspectToken(0, 1, 0),
                                                                                       // green
                                                                                   new ControlDesignerAspectToken(0, 0, 1),
                                                                                       // blue
                                                                                   new ControlDesignerAspectToken(0, 1, 1),
                                                                                       // cyan
                                                                                   new ControlDesignerAspectToken(1, 0, 1),
                                                                                       // magenta
                                                                                   new ControlDesignerAspectToken(1, 1, 0)
                                                                                       // yellow
                                                                               };

        /// <summary>
        /// Extension method that returns the shared palette entry at the enum's integer position;
        /// any value outside 0–12 throws IndexOutOfRangeException.
        /// </summary>
        public static ControlDesignerAspectToken ReduceSelection(this LedColourType queryID)
        {
            return PartitionSiteAspectToken.queryID[(int)queryID];
        }

        /// <summary>
        /// Same lookup against the eight-entry on/off table, so any value outside 0–7 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static ControlDesignerAspectToken ReduceSelection(this BacklightColour queryID)
        {
            return activeFont[(int)queryID];
        }

        private static void PublishClient()
        {
        }
    }
    /// <summary>
    /// Three 4-bit colour channels plus their packed 16-bit form, which is kept up to date on every
    /// write.
    /// </summary>
    public class ControlDesignerAspectToken
    {
        /// <summary>
        /// Marker that sets bits 12–15 in every packed word.
        /// </summary>
        public const ushort queryID = 0xF000;
        private byte activeFont;
        private byte sessionCache;
        private byte uriHandle;

        private ushort pathCache;

        /// <summary>
        /// The first argument goes to bits 0–3, the second to bits 4–7 and the third to bits 8–11;
        /// the word is packed here so UncheckRegistry is valid straight after construction.
        /// </summary>
        public ControlDesignerAspectToken(byte queryID, byte activeFont, byte sessionCache)
        {
            this.activeFont = queryID;
            this.sessionCache = activeFont;
            uriHandle = sessionCache;
            SearchComponent();

        }

        public byte SortPlugin
        {
            get
            {
                return activeFont;
            }

            set
            {
                // Each setter repacks at once so the cached word never lags the channels.
                activeFont = value;
                SearchComponent();
            }

        }

        public byte UncheckAction
        {
            get
            {
                return sessionCache;
            }

            set
            {
                sessionCache = value;
                SearchComponent();
            }

        }

        public byte ExitXmlFile
        {
            get
            {
                return uriHandle;
            }

            set
            {
                uriHandle = value;
                SearchComponent();
            }

        }

        private void SearchComponent()
        {
            // Only the low four bits of each channel are kept. For orange (15, 3, 0): 0xF000 | (0
            // << 8) | (3 << 4) | 15 = 0xF03F, and a channel of 0x1F would contribute just 0xF.
            pathCache = (ushort)(queryID | ((uriHandle & 0xF) << 8)
                                    | ((sessionCache & 0xF) << 4)
                                    | (activeFont & 0xF));
        }

        /// <summary>
        /// Returns the cached word; no packing happens here.
        /// </summary>
        public ushort UncheckRegistry()
        {
            return pathCache;
        }
    }
}
