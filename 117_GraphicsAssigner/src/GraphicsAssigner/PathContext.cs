/*
 * Publishes a bitfield of which pages of a bus regularity have entries in the matching formatted
 * layer. The constructor looks the layer up by name, computes the field once and then recomputes
 * it on every layer change event. If the layer is missing only an error is traced and the initial
 * value 0 stays. Input is accepted but ignored.
 */
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.GraphicsAssignerLib;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;

namespace GraphicsAssigner
{
    /// <summary>
    /// Sends, as an int bitfield, which pages of a bus regularity
    /// hold entries in the formatted layer of that regularity.
    /// </summary>
    public class PathContext : PRIRORA.AssignerLib.AssignerFunction
    {
        /// <summary>
        /// Number of regulars per page; each regular index is divided by it, so it must be
        /// non-zero.
        /// </summary>
        private readonly int regularsPerPage;
        private readonly CommandSettings formattedLayer;
        private readonly AssignerRegularity busRegularity;

        public PathContext(
            string queryID,
            AssignerRegularity activeFont,
            int sessionCache,
            int uriHandle,
            AssignerRegularity pathCache,
            int uriCache,
            LedColourType previousHandler = LedColourType.Off)
            :
            base(
            queryID,
            activeFont, sessionCache, uriHandle,
            DisplayAs.DisplayAs_Hyperlink,
            new IntValueEventArgs(0), InputValidity.Full, OutputValidity.FreeAssignable,
            DisplayUnits.Absolute,
            previousHandler,
            true)
        {
            this.busRegularity = pathCache;
            this.regularsPerPage = uriCache;

            // The layer is looked up by the name "Formatted" followed by the regularity's text.
            this.formattedLayer = PRIRORA.UtilsLib.Singleton<CommandManager>.Instance.FindConnection("Formatted" + pathCache);
            if (this.formattedLayer != null)
            {
                UpdatePicture();
                this.formattedLayer.propStoreSet += new ProcessHelper(this.OnLayerChanged);
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Could not find formatted layer for bus regularity {0}.", pathCache);
            }
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource(@"BusPagesFunction", true);

        // Sets the bit of each page that holds an entry.
        private void UpdatePicture()
        {
            int pages = 0;
            // The bound is exclusive, so regulars 0 through NumRegulars - 1 are all checked.
            for (int regular = 0; regular < AssignerRegularityHelper.NumRegulars(busRegularity); regular++)
            {
                int value;
                AssignerRegularity regularity;
                // Only regulars for which UpdateServer returns true count as holding an entry; the
                // returned value and regularity are not used.
                if (this.formattedLayer.UpdateServer(regular, out value, out regularity))
                {
                    // Example: with 8 regulars per page, regular 17 falls on page 2 and sets bit
                    // 2, adding 4 to the field.
                    int page = regular / this.regularsPerPage;
                    // Pages 32 and up do not fit in a 32-bit int; since C# masks the shift count,
                    // 1 << 32 would set bit 0 again, so these are traced and left out.
                    if (page > 31)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "UpdatePages unable to represent {0} page {1} in an int bitfield", busRegularity, page);
                    }
                    else
                    {
                        pages |= 1 << page;
                    }
                }
            }
            this.SendToDisplays(new IntValueEventArgs(pages));
        }

        /// <summary>
        /// Index and value are ignored; any change triggers a full rescan.
        /// </summary>
        private void OnLayerChanged(int index, int value)
        {
            this.UpdatePicture();
        }

        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
