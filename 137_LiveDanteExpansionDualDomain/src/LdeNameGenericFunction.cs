using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.IO;

namespace LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// Provides a <see cref="GenericFunction"/> that enables the changing of the
    /// Live Dante Expansion device host-name value.
    /// </summary>
    internal sealed class LdeNameGenericFunction : TextGenericFunction
    {
        /// <summary>
        /// Starts with an empty name. Assigner, console storage and no grouping are installed
        /// before the Talberen check, which needs the assigner to exist.
        /// </summary>
        public LdeNameGenericFunction()
            : base(new TextValueEventArgs(string.Empty), false)
        {
            SetFunctions(new TextGenericAssignerFunction(NameFunctionId, Keywords, this), new ConsoleStorageGenericStorage(this), new NoGenericGrouping(this));

            // Under Talberen the name input is marked not applicable, so no input validity is
            // required for it.
            if (TalberenUtils.EnvironmentIsTalberen)
            {
                GenericAssignerFunction.SetInputValidity(InputValidity.NotApplicable, true);
            }
        }

        private static readonly string[] Keywords = { "LDEN", "LDE Name", "Live Dante Expansion device name" };
        private static readonly FunctionId NameFunctionId = new FunctionId("NetworkDeviceName", AssignerRegularity.Compulsory, 1, 0);

        /// <summary>
        /// Writes nothing itself. It only raises HardwareUpdateRequested, so the hardware is
        /// written only if some subscriber acts on the event.
        /// </summary>
        protected override void UpdateHardware()
        {
            OnHardwareUpdateRequested();
        }

        /// <summary>
        /// Occurs when the hardware is to be updated with the device name.
        /// </summary>
        public event EventHandler HardwareUpdateRequested;

        private void OnHardwareUpdateRequested()
        {
            // Copies the delegate so that an unsubscribe on another thread between the null check
            // and the call cannot cause a null call.
            var handler = HardwareUpdateRequested;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
