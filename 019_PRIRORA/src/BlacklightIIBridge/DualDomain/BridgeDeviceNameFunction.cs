/*
 * Holds one bridge device name as a text assigner function for one port. The constructor gives the
 * function an ID keyed by port index and wires in console storage with no grouping. When the base
 * calls UpdateHardware, the function raises DeviceNameChanged with only the port number, so
 * listeners must read CurrentTextValue to get the new name.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace BlacklightIIBridge.DualDomain
{
    internal sealed class BridgeDeviceNameFunction : TextGenericFunction
    {
        private readonly int portNumber;

        public BridgeDeviceNameFunction(int portNumber)
                : base(new TextValueEventArgs(string.Empty))
        {
            this.portNumber = portNumber;

            // Putting the port number in the ID gives each port its own assigner entry under the
            // same function name.
            var functionId = new FunctionId("BlacklightIIBridgeDeviceName",
                                            AssignerRegularity.Indices,
                                            portNumber,
                                            0);

            SetFunctions(new TextGenericAssignerFunction(functionId, descriptionTexts, this),
                         new ConsoleStorageGenericStorage(this),
                         new NoGenericGrouping(this));

            // This branch runs only when the code is neither on a console nor pretending to be
            // one.
            if (TalberenUtils.EnvironmentIsTalberen)
            {
                GenericAssignerFunction.SetInputValidity(InputValidity.Text, true);
            }
        }

        /// <summary>
        /// The static initializer runs before any instance constructor, so these texts are ready
        /// when the assigner function is built.
        /// </summary>
        private static readonly string[] descriptionTexts =
        {
            "BBDN", "BLB Name", "Blacklight II Bridge device name"
        };

        /// <summary>
        /// Updating the hardware here only raises the change event.
        /// </summary>
        protected override void UpdateHardware()
        {
            OnDeviceNameChanged();
        }

        #region DeviceNameChanged

        public event EventHandler<IntValueEventArgs> DeviceNameChanged;

        private void OnDeviceNameChanged()
        {
            // The event args carry the port, for example 3, and not the name text.
            DeviceNameChanged?.Invoke(this, new IntValueEventArgs(portNumber));
        }
        #endregion
    }
}
