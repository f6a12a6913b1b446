using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.IODevice;

namespace PRIRORA.IODevice.GenericControl
{
    /// <summary>
    /// Limited function provider that can be used by other modules (e.g. CVC) to query information about assigner 
    /// devices currently installed in the dispatcher.
    /// </summary>
    class DeviceClassificationFunction : AssignerFunction
    {
        #region Private Fields
        private TeltanexToken device;
        #endregion

        public DeviceClassificationFunction(AssignerRegularity handler, int child)
            : base(new FunctionId("DeviceClassification", handler, child, 0), DisplayAs.ComboList, new ClassificationsValueEventArgs(), InputValidity.None, OutputValidity.Many, DisplayUnits.Plain, LedColourType.Gray, true)
        {
        }

        /// <summary>
        /// Gets or sets the device whose classification is published.
        /// </summary>
        /// <value>
        /// The device whose classification is published.
        /// </value>
        public TeltanexToken Device
        {
            get { return device; }
            set
            {
                if (device != value)
                {
                    device = value;
                    SendToDisplays(device == null
                                       ? new ClassificationsValueEventArgs()
                                       : new ClassificationsValueEventArgs(new[] { device.IncreaseCommand }));
                }
            }
        }

        protected override void Input(ValueEventArgs valueEventArgs)
        {
            
        }
    }
}
