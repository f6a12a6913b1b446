namespace PRIRORA.ConnectivityDiscoveryLib
{
    using System;
    using PRIRORA.NetworkTypes;
    using PRIRORA.AssignerLib;

    /// <summary>
    /// Assigner function that invokes an action when a switch value is input.
    /// </summary>
    public class EditorConverter : AssignerFunction
    {
        /// <summary>
        /// The action to perform when a switch value is input
        /// </summary>
        private readonly Action<SwitchValueEventArgs> input;

        /// <summary>
        /// Initializes a new instance of the <see cref="EditorConverter"/> class.
        /// </summary>
        /// <param name="configId">The unique id for this signal.</param>
        /// <param name="configType">Type of the configuration.</param>
        /// <param name="configNode">Name of the configuration.</param>
        /// <param name="filterIndex">Index of the filter.</param>
        /// <param name="input">The action to perform when a switch value is input.</param>
        public EditorConverter(string configId, AssignerRegularity configType, int configNode, int filterIndex, Action<SwitchValueEventArgs> input)
            : base(configId, configType, configNode, filterIndex, DisplayAs.Analog, LedValueEventArgs.Off, InputValidity.InputPlusFunc, OutputValidity.InputPlusFunc, DisplayUnits.InputTextScheme, LedColourType.MonoColour, true)
        {
            // A null action is allowed: it is checked before each call.
            this.input = input;
        }

        /// <summary>
        /// Receives the input value to the assigner when an input value is changed
        /// </summary>
        /// <param name="e">The <see cref="ValueEventArgs"/> containing the event data.</param>
        protected override void Input(ValueEventArgs e)
        {
            // If this is a switch input then invoke the Action
            var switchInput = e as SwitchValueEventArgs;
            // Every input other than a switch value is ignored, so no action runs for it.
            if (switchInput != null)
            {
                // The action runs on the thread that delivered the input, before this method
                // returns.
                this.input?.Invoke(switchInput);
            }
        }
    }
}
