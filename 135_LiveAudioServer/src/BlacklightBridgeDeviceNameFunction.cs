/*
 * Holds a text name for one bridge port, starting as an empty string and registered under a
 * function id built from the port number with dual-domain port regularity. The assigner, console
 * storage and no-grouping helpers are all bound to this instance through SetFunctions. When the
 * base class asks for a hardware update, the request is passed on as the HardwareUpdateRequested
 * event carrying only the port number.
 */
namespace LiveAudioServer
{
    using System;
    using PRIRORA.NetworkTypes;

    sealed class BlacklightBridgeDeviceNameFunction : PRIRORA.GenericFunctionLib.TextGenericFunction {
        /// <summary>
        /// The three names given to the assigner function for this parameter.
        /// </summary>
        private static readonly string[] names = new string[]{
            "BBDN",
            "BLB Name",
            "Blacklight II Bridge device name"
        };

        /// <summary>
        /// Kept only so the update event can say which port it concerns.
        /// </summary>
        private readonly int portNumber;
        
        public BlacklightBridgeDeviceNameFunction(int portNumber) : base (new PRIRORA.NetworkTypes.TextValueEventArgs(string.Empty))
        {
            this.portNumber = portNumber;
            var functionId = new FunctionId("BlacklightIIBridgeDeviceName", AssignerRegularity.DualDomainPort, portNumber, 0);
            SetFunctions(new PRIRORA.GenericFunctionLib.TextGenericAssignerFunction(functionId, names, this),
                new PRIRORA.GenericFunctionLib.ConsoleStorageGenericStorage(this),
                new PRIRORA.GenericFunctionLib.NoGenericGrouping(this)
            );
            if (WindowTokenConditionInfo.DisconnectNetwork)
            {
                // Mark as writable, just so we don't have to create another device with same functionId.
                GenericAssignerFunction.SetInputValidity(PRIRORA.NetworkTypes.InputValidity.Configured, true);
            }
        }

        protected override void UpdateHardware ()
        {
            // Nothing is written to hardware here; a subscriber to HardwareUpdateRequested must do
            // it.
            OnHardwareUpdateRequested();
        }

        public event EventHandler<PRIRORA.NetworkTypes.IntValueEventArgs> HardwareUpdateRequested;

        void OnHardwareUpdateRequested()
        {
            // The event args carry the port number, not the name, so handlers read the text from
            // this instance.
            HardwareUpdateRequested?.Invoke(this, new PRIRORA.NetworkTypes.IntValueEventArgs(portNumber));
        }
    }
}
