namespace PRIRORA.ConnectivityDiscoveryLib
{
    using System;
    using PRIRORA.NetworkTypes;
    using PRIRORA.AssignerLib;

    /// <summary>
    /// Assigner function that invokes an action when connection data is input.
    /// </summary>
    public class FormEditor : AssignerFunction
    {
        /// <summary>
        /// The action to perform when connection data is input
        /// </summary>
        private readonly Action<ConnectionDataValueEventArgs> input;

        /// <summary>
        /// Initializes a new instance of the <see cref="FormEditor"/> class.
        /// </summary>
        /// <param name="configId">The unique id for this signal.</param>
        /// <param name="configType">Type of the configuration.</param>
        /// <param name="configNode">Name of the configuration.</param>
        /// <param name="filterIndex">Index of the filter.</param>
        /// <param name="input">The action to perform when connection data is input.</param>
        public FormEditor(string configId, AssignerRegularity configType, int configNode, int filterIndex, Action<ConnectionDataValueEventArgs> input)
            : base(configId, configType, configNode, filterIndex, DisplayAs.Analog, new ConnectionDataValueEventArgs(), InputValidity.InputPlusFunc, OutputValidity.InputPlusFunc, DisplayUnits.InputTextScheme, LedColourType.MonoColour, true)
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
            // If this is a connection data input then invoke the Action
            var connectionInput = e as ConnectionDataValueEventArgs;
            // Every input other than connection data is ignored, so no action runs for it.
            if (connectionInput != null)
            {
                // The action runs on the thread that delivered the input, before this method
                // returns.
                this.input?.Invoke(connectionInput);
            }
        }
    }
}
