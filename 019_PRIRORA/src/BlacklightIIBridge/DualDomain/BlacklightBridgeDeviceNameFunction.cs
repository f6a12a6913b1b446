/*
 * Keeps one text-valued device name for one bridge port and exposes it through a generic assigner
 * function with no storage and no grouping. The base text function holds the current value. When
 * it calls UpdateHardware, this class raises NameChanged. The event carries only the port number,
 * so listeners must read the name back from the function. Under Talberen, input is marked invalid
 * at construction, so the name cannot be edited through the assigner.
 */
using PRIRORA.TempestDante.IODevice;
using System;

namespace BlacklightIIBridge.DualDomain
{
    internal sealed class BlacklightBridgeDeviceNameFunction : PRIRORA.GenericFunctionLib.TextGenericFunction
    {
        /// <summary>
        /// Passed unchanged to the assigner function as its set of property strings for this name.
        /// </summary>
        private static readonly string[] devicePropertiesBlacklightBridgeDeviceName = new[] { "BBDN", "BLB Name", "Blacklight II Bridge device name" };
        private readonly int portNumber;

        public BlacklightBridgeDeviceNameFunction(int portNumber)
            : base(new PRIRORA.NetworkTypes.TextValueEventArgs(string.Empty), false)
        {
            this.portNumber = portNumber;

            // The port number becomes the regular within the per-Blacklight-card regularity, so
            // each port gets its own function id.
            PRIRORA.NetworkTypes.FunctionId functionId = new PRIRORA.NetworkTypes.FunctionId("BlacklightIIBridgeDeviceName", PRIRORA.NetworkTypes.AssignerRegularity.PerBlacklightCard, portNumber, 0);

            SetFunctions(new PRIRORA.GenericFunctionLib.TextGenericAssignerFunction(functionId, devicePropertiesBlacklightBridgeDeviceName, this),
                new PRIRORA.GenericFunctionLib.NoGenericStorage(this),
                new PRIRORA.GenericFunctionLib.NoGenericGrouping(this));

            // Under Talberen, input is disabled because names come from TalberenUtils.
            if (PRIRORA.RalneRen.Platform.IO.TalberenUtils.EnvironmentIsTalberen) GenericAssignerFunction.SetInputValidity(PRIRORA.NetworkTypes.InputValidity.InputInvalid, true);
        }

        protected override void UpdateHardware()
        {
            // No device is written here; pushing a value only turns into a change notification.
            RaiseNameChanged();
        }

        public event EventHandler<PRIRORA.NetworkTypes.IntValueEventArgs> NameChanged;

        private void RaiseNameChanged()
        {
            // Sends the port number rather than the new text, which keeps the event type shared
            // with other integer-valued notifications.
            NameChanged?.Invoke(this, new PRIRORA.NetworkTypes.IntValueEventArgs(portNumber));
        }
    }
}
