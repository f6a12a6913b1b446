namespace PRIRORA.AudioServer.Settings
{
    using AssignerLib;

    using PRIRORA.GpiIO;

    using NetworkTypes;

    /// <summary>Function that sends the GPO signal states to the displays.</summary>
    public class GpiStatesFunction : AssignerFunction
    {
        /// <summary>Initializes a new instance of the <see cref="GpiStatesFunction"/> class. </summary>
        /// <param name="name">The name. </param>
        /// <param name="regularity">The regularity. </param>
        /// <param name="regular">The regular. </param>
        /// <param name="index">The index. </param>
        public GpiStatesFunction(string name, AssignerRegularity regularity, int regular, int index)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsGpoStates, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.Green, true)
        {
            // Redisplays the GPO destination states each time the registry reports a change.
            GpiSignalDestRegistry.Instance.StatesChanged += this.GpiSignalDestRegistryOnStatesChanged;
        }

        private void GpiSignalDestRegistryOnStatesChanged(object sender, GpoStatesListValueEventArgs gpoStatesEventArgs)
        {
            this.SendToDisplays(gpoStatesEventArgs);
        }

        /// <summary>
        /// Display-only: incoming values are ignored.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
