/*
 * Base for test-mode LED functions: fixes pulse display with LED output in the base call and
 * shares a green-pulse and a steady-red pattern.
 */
namespace USBTiles
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.AssignerLib;

    public abstract class TreeNodeInfoAspectToken : AssignerFunction
    {
        private TileTestModeType previousLock;

        protected TreeNodeInfoAspectToken(string queryID, AssignerRegularity activeFont, int sessionCache, int uriHandle)
            : base(queryID, activeFont, sessionCache, uriHandle, DisplayAs.Pulse, null, InputValidity.StringValue, OutputValidity.LedValue, DisplayUnits.Percent, LedColourType.Red, true)
        {
        }

        protected static readonly ValueEventArgs previousNode = new LedValueEventArgs(LedStatus.Pulse, LedColourType.Green, LedColourType.Red);
        protected static readonly ValueEventArgs rootContainer = new LedValueEventArgs(LedStatus.On, LedColourType.Red, LedColourType.Red);

        internal abstract void ReduceGroup();

        public virtual TileTestModeType FormatActivity
        {
            get
            {
                return this.previousLock;
            }

            // Every assignment, even of the current value, calls the subclass's ReduceGroup right
            // after the value is stored.
            set
            {
                this.previousLock = value;
                this.ReduceGroup();
            }
        }

        /// <summary>
        /// Pulses the given colour with red as the second colour.
        /// </summary>
        public virtual void ToggleDatabase(LedColourType queryID)
        {
            this.SendToDisplays((ValueEventArgs)new LedValueEventArgs(LedStatus.Pulse, queryID, LedColourType.Red));
        }
    }
}
