/*
 * Holds a bridge device's name as a text generic function that starts empty. The constructor wires
 * an assigner keyed by a FunctionId carrying the device index, with the No storage and No grouping
 * variants. When the base asks for a hardware update, the function raises HardwareUpdateRequested
 * with its device index, so a subscriber can act on that device.
 */
using System;

using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.RalneRen.Platform.IO;


namespace PRIRORA.BlacklightIIBridge.DualDomain
{
    /**
     * \brief Gets and sets the device name
     */
    internal sealed class DeviceNameFunction : TextGenericFunction
    {
        /// <summary>
        /// The event args carry only the device index.
        /// </summary>
        public event EventHandler<IntValueEventArgs> HardwareUpdateRequested;

        public DeviceNameFunction (int deviceIndex) 
            : base (new TextValueEventArgs (string.Empty), false) 
        {
            this.deviceIndex = deviceIndex;
            
            // The FunctionId combines the fixed name, the AtInit regularity and the device index,
            // so each device index gets its own function identity.
            var function            = new FunctionId ("BlacklightIIBridgeDeviceName", AssignerRegularity.AtInit, deviceIndex, 0);  
            // All three roles are bound to this instance; only the assigner carries the category
            // labels.
            SetFunctions (new TextGenericAssignerFunction (function, categorySet, this)   
                        , new NoGenericStorage            (this)
                        , new NoGenericGrouping           (this)
            );

            // In the Talberen environment the input is marked valid at once rather than waiting on
            // hardware.
            if (TalberenUtils.EnvironmentIsTalberen)
                GenericAssignerFunction.SetInputValidity (NetworkTypes.InputValidity.Valid, true);
        }

        /// <summary>
        /// The hardware write is left to subscribers; with none attached, an update does nothing.
        /// </summary>
        protected override void UpdateHardware ()
            => RaiseHardwareUpdateRequested ();

        /// <summary>
        /// Static, so every device's function shares one set of category labels.
        /// </summary>
        static readonly string[] categorySet = {"BBDN", "BLB Name", "Blacklight II Bridge device name"};            
        readonly int deviceIndex;

        /// <summary>
        /// The null-conditional invoke avoids a throw when no handler is attached.
        /// </summary>
        private void RaiseHardwareUpdateRequested () => HardwareUpdateRequested?.Invoke (this, new IntValueEventArgs (deviceIndex));
    }
}
