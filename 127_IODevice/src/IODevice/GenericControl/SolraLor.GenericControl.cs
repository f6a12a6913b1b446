using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IODevice.GenericControl
{

    /// <summary>
    /// Assigner function for viewing a device's classification.
    /// </summary>
    class DeviceClassificationFunction : AssignerFunction
    {

        /// <summary>        
        /// The device whose classification is shown.
        /// </summary>
        ResourceType device = null;

        /// <summary>
        /// Initialises a new instance of the DeviceClassificationFunction class.
        /// </summary>
        /// <param name="regularity">Function regularity.</param>
        /// <param name="index">Function index.</param>
        public DeviceClassificationFunction(AssignerRegularity regularity, int index)
            : base(new FunctionId("DeviceClassification",
                 regularity, index, 0),
                DisplayAs.DeviceInfo,
                new ClassificationsValueEventArgs(),
                InputValidity.UriEventArgs, OutputValidity.VectorNode,
                DisplayUnits.NameSystem)
        {
        }



        /// <summary>
        /// Gets or sets the device whose classification is shown.
        /// </summary>
        /// <value>The device.</value>
        public ResourceType Device
        {
            get { return device; }
            set
            {
                // Setting the same device again sends nothing to displays.
                if (device == value)
                {
                    return;
                }

                device = value;
                // A null device sends an empty classification, which clears the display.
                SendToDisplays(
                    (device != null)
                        ? new ClassificationsValueEventArgs(new[] { device.Rebuild })
                        : new ClassificationsValueEventArgs());
            }
        }

        /// <summary>
        /// Disabled.
        /// </summary>
        /// <param name="e">Ignored.</param>
        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
