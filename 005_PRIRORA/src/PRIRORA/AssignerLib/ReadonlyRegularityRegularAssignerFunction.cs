using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// Readonly function to to display a regularity and regular
    /// </summary>
    public class ReadonlyRegularityRegularAssignerFunction : DisableableAssignerFunction
    {
        /// <summary>
        /// A null initial value becomes RegularityRegularValueEventArgs.NotSet, so the base never
        /// receives null from this constructor.
        /// </summary>
        public ReadonlyRegularityRegularAssignerFunction(string name, AssignerRegularity regularity, int regular,
            int index, RegularityRegularValueEventArgs initialValue = null, LedColourType baseColour = LedColourType.NotSet,
            string[] legends = null)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsRegularityAndRegular, initialValue ?? RegularityRegularValueEventArgs.NotSet, InputValidity.InputInvalid, OutputValidity.OutputValid, baseColour: baseColour)
        {
            // Null legends means none are added.
            if (legends != null)
            {
                // add some legends
                AddLegends(legends);
            }
        }

        /// <summary>
        /// Process the input
        /// </summary>
        // ReSharper disable once ParameterHidesMember
        protected internal override void Input(ValueEventArgs e)
        {
            // this function cannot make use of input
        }

        /// <summary>
        /// Send regularity regular value event args to any display functions that are using this assigner
        /// </summary>
        public void SendValue(RegularityRegularValueEventArgs newValue)
        {
            // send the value
            SendToDisplays(newValue);
        }

        /// <summary>
        /// Send the regularity/regular to any display functions that are using this assigner
        /// </summary>
        public void SendValue(AssignerRegularity regularity, int regular)
        {
            // send the value
            SendToDisplays(new RegularityRegularValueEventArgs(regularity, regular));
        }
    }
}
