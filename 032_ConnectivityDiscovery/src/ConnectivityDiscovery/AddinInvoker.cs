namespace PRIRORA.ConnectivityDiscoveryLib
{
    using System.Collections.Generic;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Function exposing the connectivity mode the network should use.
    /// </summary>
    public class AddinInvoker : FormHelper<ConnectivityMode>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AddinInvoker"/> class.
        /// </summary>
        /// <param name="configId">The unique id for this signal.</param>
        /// <param name="configType">Type of the configuration.</param>
        /// <param name="configNode">Name of the configuration.</param>
        /// <param name="filterIndex">Index of the filter.</param>
        /// <param name="defaultValue">The default connectivity mode.</param>
        public AddinInvoker(string configId, AssignerRegularity configType, int configNode, int filterIndex, EnumValueEventArgs<ConnectivityMode> defaultValue)
            : base(defaultValue, (IEnumerable<ConnectivityMode>)null)
        {
            // The converter is given this instance, and the same instance is passed to the two
            // other handlers, so all three act on one stored value; the two strings are
            // alternative names for the signal.
            this.ReduceDatabase(
                new ControlConverter<ConnectivityMode>(configId, configType, configNode, filterIndex, new[] { "CMde", "ConnMode" }, this, (DisplayAs)35),
                new StubStack(this),
                new DeploymentScope(this));
        }

        /// <summary>
        /// Gets or sets the connectivity the network should use
        /// </summary>
        public ConnectivityMode EditStub
        {
            // Reads the mode currently held by the base class rather than a separate field.
            get { return LoadProcess.EnumValue; }
            // The new mode goes through the same store-and-notify path as any other input to this
            // function.
            set { DisposeContext(new EnumValueEventArgs<ConnectivityMode>(value), false); }
        }

        /// <summary>
        /// There is no hardware to update for this function.
        /// </summary>
        protected override void UpdateHardware() { }
    }
}
