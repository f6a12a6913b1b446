/*
 * Holds the LDE device name as a text generic function that starts empty. It raises ValueUpdated
 * whenever the base asks it to update hardware. LiveDanteExpansionDeviceNameProvider creates one
 * and listens to that event.
 */
using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.IO;

namespace LiveDanteExpansion.DualDomain
{
    internal sealed class LiveDanteExpansionDeviceNameFunction : TextGenericFunction
    {
        public LiveDanteExpansionDeviceNameFunction()
            : base(new TextValueEventArgs(string.Empty), false)
        {
            // FunctionNames and DeviceNameFunctionId are used here. They are static readonly
            // fields, so they are set before any instance constructor runs, even though they are
            // declared below it.
            SetFunctions(
                new TextGenericAssignerFunction(
                    DeviceNameFunctionId,
                    FunctionNames,
                    this),
                new ConsoleStorageGenericStorage(
                    this),
                new NoGenericGrouping(
                    this));
            // On TALBEREN the assigner input is marked as Variable.
            if (TalberenUtils.EnvironmentIsTalberen)
            {
                GenericAssignerFunction.SetInputValidity(InputValidity.InputValid, true);
            }
        }

        private static readonly string[] FunctionNames = new[]
        {
            "LDEN",
            "LDE Name",
            "Live Dante Expansion device name"
        };

        /// <summary>
        /// Names the function NetworkDeviceName and assigns it per network IO card.
        /// </summary>
        private static readonly FunctionId DeviceNameFunctionId =
            new FunctionId(
                "NetworkDeviceName",
                AssignerRegularity.PerNetworkIOCard,
                1,
                0);

        /// <summary>
        /// Updating hardware here only notifies listeners; this class writes nothing to a device.
        /// </summary>
        protected override void UpdateHardware()
        {
            OnValueUpdated();
        }
        public event EventHandler ValueUpdated;

        private void OnValueUpdated()
        {
            // The event is raised only when at least one handler is attached.
            if (ValueUpdated != null)
            {
                ValueUpdated(this, EventArgs.Empty);
            }
        }
    }
}
