/*
 * Provides a device-name text function for one device index, with an assigner but no storage and
 * no grouping. It does not write to hardware itself. When the base calls UpdateHardware, it raises
 * DeviceNameUpdateRequested carrying its device index, and a subscriber does the actual work.
 */
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace BlacklightIIBridge.DualDomain
{
    internal sealed class DeviceNameString : TextGenericFunction
    {
        private readonly int deviceIndex;       
        /// <summary>
        /// These three names are handed to the assigner function for every instance.
        /// </summary>
        private static readonly System.String[] assignerNames = { "BBDN", "BLB Name", "Blacklight II Bridge device name" };

        public DeviceNameString(int deviceIndex)
            : base(new TextValueEventArgs(System.String.Empty), false)
        {
            this.deviceIndex = deviceIndex;


            // The device index is the base value, so each device index gets its own function ID.
            FunctionId id = new FunctionId("BlacklightIIBridgeDeviceName",
                assignerRegularity: AssignerRegularity.BlacklightIIBridgeDeviceName,
                baseValue: deviceIndex, offset: 0);
            SetFunctions(
                new TextGenericAssignerFunction(id, assignerNames, this),
                new NoGenericStorage(this),
                new NoGenericGrouping(this));

            // Only in the Talberen environment is the assigner input marked as able to change.
            if (PRIRORA.RalneRen.Platform.IO.TalberenUtils.EnvironmentIsTalberen)
            {
                // In any other environment the input validity is left as the base set it.
                GenericAssignerFunction.SetInputValidity(InputValidity.MayChange, true);
            }
        }

        protected override void UpdateHardware()
        {
            RaiseDeviceNameUpdateRequested();
        }

        public event System.EventHandler<IntValueEventArgs> DeviceNameUpdateRequested;

        private void RaiseDeviceNameUpdateRequested()
        {
            // Copying the handler to a local keeps a listener that unsubscribes after the null
            // check from causing a null call.
            var handler = this.DeviceNameUpdateRequested;
            if (handler != null)
            {
                handler(this, new IntValueEventArgs(this.deviceIndex));
            }
        }
    }
}
