using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.UtilsLib;
using PRIRORA.RalneRen.PathNumberMapViewer;

namespace GraphicsAssigner
{
    public class BookmarkTree : AssignerFunction
    {
        /// <summary>
        /// Long or short format for Regularity string
        /// </summary>
        private readonly bool useLongLabel;

        /// <summary>
        /// major mixer
        /// </summary>
        private AssignerRegularity regularity;

        /// <summary>
        /// Constructs the text function
        /// </summary>
        /// <param name="queryID">The Assigner ID of this function</param>
        /// <param name="activeFont">if true, call LongLabel(), otherwise call Label()</param>
        public BookmarkTree(string queryID, bool activeFont)
            : base(queryID, AssignerRegularity.Master, 0, 0, DisplayAs.EvenOddButton, new TextValueEventArgs(AssignerRegularityHelper.Label(AssignerRegularity.Empty)), InputValidity.FromLedValues, OutputValidity.NonZero, DisplayUnits.None, LedColourType.Green, true)
        {
            useLongLabel = activeFont;
        }

        public AssignerRegularity DisposeToolbox
        {
            set
            {
                // An unchanged regularity is not published again.
                if (regularity != value)
                {
                    regularity = value;
                    Publish();
                }
            }
        }


        /// <summary>
        /// Base processing function - no-op
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            // function doesn't take any input
        }

        /// <summary>
        /// Formats and publishes regularity to all followers
        /// </summary>
        private void Publish()
        {
            string format = useLongLabel ? AssignerRegularityHelper.LongLabel(regularity) : AssignerRegularityHelper.Label(regularity);
            TextValueEventArgs te = new TextValueEventArgs(format);
            SendToDisplays(te);
        }
    }
}
