using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    /// <summary>
    /// Shows the selected path on the displays.
    /// </summary>
    public class PartitionService : AssignerFunction
    {
        /// <summary>
        /// Initializes a new instance of the PartitionService class.
        /// </summary>
        /// <param name="name">The assignment name.</param>
        /// <param name="regularity">The path type.</param>
        /// <param name="regular">The path number.</param>
        /// <param name="index">The assignment index.</param>
        public PartitionService(string name,
                                AssignerRegularity regularity = AssignerRegularity.PerMaster,
                                int regular = 0,
                                int index = 0)
            : base(
                name,
                regularity,
                regular,
                index,
                DisplayAs.DisplayAsRegularityAndRegular,
                noPath,
                InputValidity.InputValid,
                OutputValidity.OutputValid,
                DisplayUnits.DisplayUnitsUnknown,
                LedColourType.Blue,
                true
                )
        {
            // The legend is added once, at construction, for every instance.
            AddLegend("Sel");
        }

        /// <summary>
        /// Value used when no path is selected.
        /// </summary>
        private static readonly RegularityRegularValueEventArgs noPath =
            new RegularityRegularValueEventArgs(AssignerRegularity.NotSet, 0);

        /// <summary>
        /// Displays the incoming path.
        /// </summary>
        /// <param name="e">Event arguments containing the value.</param>
        protected override void Input(ValueEventArgs e)
        {
            var eventArgs = e as RegularityRegularValueEventArgs;

            if (eventArgs != null)
            {
                // Values that are not path values are dropped, leaving the last displayed path in
                // place.
                SendToDisplays(eventArgs);
            }
        }
    }
}
