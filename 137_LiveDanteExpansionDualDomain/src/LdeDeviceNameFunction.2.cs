/*
 * A text generic function for the device name. It starts empty and has an assigner, console
 * storage and no grouping. When the base class asks it to update hardware, it only raises
 * HardwareUpdateRequested and leaves the actual write to subscribers.
 */
using System;

using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.IO;

namespace LiveDanteExpansion.DualDomain
{
    sealed class LdeDeviceNameFunction : TextGenericFunction
    {
        #region Construction and Destruction

        public LdeDeviceNameFunction()
            : base(new TextValueEventArgs(string.Empty), false)
        {
            // The assigner, storage and grouping each receive this instance, so they act on this
            // function's value.
            SetFunctions(new TextGenericAssignerFunction(DeviceNameFunctionId, DeviceNameFunctionNames, this),
                new ConsoleStorageGenericStorage(this), new NoGenericGrouping(this));

            // Under Talberen the assigner also accepts test-mode input.
            if (TalberenUtils.EnvironmentIsTalberen)
                this.GenericAssignerFunction.SetInputValidity(InputValidity.TestMode, true);
        }

        #endregion

        static readonly string[] DeviceNameFunctionNames = { "LDEN", "LDE Name", "Live Dante Expansion device name" };
        static readonly FunctionId DeviceNameFunctionId = new FunctionId("NetworkDeviceName", AssignerRegularity.Device, 1, 0);

        #region Methods

        protected override void UpdateHardware()
        {
            // Without any subscriber a hardware update request does nothing.
            OnHardwareUpdateRequested();
        }

        #endregion

        #region Events

        public event EventHandler HardwareUpdateRequested;

        private void OnHardwareUpdateRequested()
        {
            EventHandler h;
            // Copying the delegate to a local first means an unsubscribe between the null check
            // and the call cannot cause a null invocation.
            if ((h = HardwareUpdateRequested) != null)
                h(this, EventArgs.Empty);
        }

        #endregion
    }
}
