/*
 * Holds a scroll position and a scrolled item count and describes a linear fader range from 0 to
 * that count. Real input sets the position and is echoed to the displays. CloneSolution changes
 * the count and re-prepares. If the position is now past the new count, it is clamped to the count
 * and the clamped value is sent out.
 */
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Graphics;

namespace GraphicsAssigner
{
    public class ConfigList : AssignerFunction
    {
        public const double activeOutput = 0.0;
        /// <summary>
        /// Numerator of TravelMultiplier. For example, a count of 5 gives a multiplier of 2.0.
        /// </summary>
        public const double parentContainer = 10.0;

        /// <summary>
        /// Last position received as input, or the count it was clamped to by CloneSolution.
        /// </summary>
        private double optionsPosition;
        private double cancelInstance;

        public ConfigList(string childHandler, int sessionPosition, AssignerRegularity idInstance, int userDataAvailable)
            : base(childHandler, idInstance, sessionPosition, userDataAvailable, DisplayAs.Kpad, new RealValueEventArgs(0.0),
                   InputValidity.SingleChannel, OutputValidity.SingleChannel, DisplayUnits.Analogue, LedColourType.None, true)
        {
            this.AddLegend("Scrl");
            this.AddLegend("Scroll");
        }

        public double ScrolledItemCount
        {
            get { return this.cancelInstance; }
            private set { this.cancelInstance = value; }
        }

        protected override void Input(ValueEventArgs e)
        {
            if (e is RealValueEventArgs)
            {
                this.optionsPosition = ((RealValueEventArgs)e).RealValue;
                this.SendToDisplays(e);
            }
        }

        protected override void CollatePrepareData()
        {
            if (this.PrepareData == null)
                this.PrepareData = new RealPrepareEventArgs();
            RealPrepareEventArgs r = (RealPrepareEventArgs)this.PrepareData;
            // A count of 20 gives 10 / 20 = 0.5. A count of 0 gives positive infinity, because
            // this is double division.
            r.TravelMultiplier = parentContainer / ScrolledItemCount;
            r.MappingScale = ScaleType.Linear;
            // Travel and scaled ranges are set equal, so the position maps one-to-one onto the
            // range 0 to the count.
            r.TravelMin = r.ScaledMin = 0.0;
            r.TravelMax = r.ScaledMax = ScrolledItemCount;
            base.CollatePrepareData();
        }

        /// <summary>
        /// If the position is 12 and the new count is 8, the range is re-prepared without a display
        /// update, the position becomes 8, and 8 is sent. If the position is 5 and the count is 8,
        /// a normal re-prepare is done and the position is kept.
        /// </summary>
        public void CloneSolution(double childHandler)
        {
            ScrolledItemCount = childHandler;
            if (this.optionsPosition <= childHandler)
            {
                this.PrepareAgain();
                return;
            }
            this.PrepareAgainNoDisplay();
            this.optionsPosition = ScrolledItemCount;
            this.SendToDisplays(new RealValueEventArgs(optionsPosition));
        }

    }
}
