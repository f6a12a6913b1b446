/*
 * Exposes a bridge device's name as a dynamic text function tied to a device index, starting from
 * an empty value. Its assigner function uses the property strings below, with no storage or
 * grouping. A hardware update does not write the text anywhere; it raises
 * optionsListAndwrapperAvailable carrying the device index.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.IO;

namespace PRIRORA.BlacklightIIBridge.DualDomain
{
    sealed class DeviceNameFunction : TextGenericFunction
    {
        private readonly int deviceIndex;


        /// <summary>
        /// Handed unchanged to the text assigner function as its property strings.
        /// </summary>
        static readonly string[] propertyStore =
        {
            "BBDN",
            "BLB Name",
            "Blacklight II Bridge device name"
        };


        public DeviceNameFunction(int deviceIndex)
            : base(new TextValueEventArgs(string.Empty), false)
        {
            this.deviceIndex = deviceIndex;

            // The device index is part of the function ID, and the last argument is always 0.
            var functionId = new FunctionId("BlacklightIIBridgeDeviceName", AssignerRegularity.Dynamic, deviceIndex, 0);

            SetFunctions(
                new TextGenericAssignerFunction(functionId, propertyStore, this),
                new NoGenericStorage(this),
                new NoGenericGrouping(this));
            // In the Talberen environment an empty name is accepted as valid input.
            if (TalberenUtils.EnvironmentIsTalberen)
            {
                GenericAssignerFunction.SetInputValidity(InputValidity.Optional, true);
            }
        }


        protected override void UpdateHardware()
        {
            RaiseDeviceIndexAvailable();
        }


        public event EventHandler<IntValueEventArgs> optionsListAndwrapperAvailable;


        /// <summary>
        /// The null-conditional invoke makes this a no-op when there are no subscribers.
        /// </summary>
        private void RaiseDeviceIndexAvailable()
        {
            optionsListAndwrapperAvailable?.Invoke(this, new IntValueEventArgs(deviceIndex));
        }
    }
}
