namespace PRIRORA.AudioServer.Settings
{
    using AssignerLib;

    using PRIRORA.GpiIO;

    using NetworkTypes;

    /// <summary>Function that sends the GPI signal states to the displays and generates GPO outputs.</summary>
    public class GpoStatesFunction : AssignerFunction
    {
        /// <summary>Initializes a new instance of the <see cref="GpoStatesFunction"/> class. </summary>
        /// <param name="name">The name. </param>
        /// <param name="regularity">The regularity. </param>
        /// <param name="regular">The regular. </param>
        /// <param name="index">The index. </param>
        public GpoStatesFunction(string name, AssignerRegularity regularity, int regular, int index)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsGpiStates, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.Green, true)
        {
            // Redisplays the GPI source states each time the source registry reports a change.
            GpiSelriFenRegistry.Instance.StatesChanged += this.GpiSignalRegistryOnStatesChanged;
        }

        private void GpiSignalRegistryOnStatesChanged(object sender, GpiStatesListValueEventArgs gpiStatesEventArgs)
        {
            this.SendToDisplays(gpiStatesEventArgs);
        }

        protected override void Input(ValueEventArgs e)
        {
            // Only GPO set-state values are acted on; other input types are ignored.
            var newValue = e as GpoSetStatesValueEventArgs;
            if (newValue != null)
            {
                var source = GpiSelriFenRegistry.Instance.Lookup(newValue.GpioPortUid);
                // An unknown port id returns no source, and then nothing is generated.
                source?.GenerateOutput(newValue.GpoCollection);
            }
        }
    }
}
