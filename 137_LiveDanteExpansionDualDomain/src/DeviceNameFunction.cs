using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// Text function holding the device name.
    /// </summary>
    internal sealed class DeviceNameFunction : TextGenericFunction
    {
        /// <summary>
        /// Short, medium and long names for the function.
        /// </summary>
        private static readonly string[] names =
            { "LDEN", "LDE Name", "Live Dante Expansion device name" };

        /// <summary>
        /// Uniquely identifies this function.
        /// </summary>
        private static readonly FunctionId functionId =
            new FunctionId("NetworkDeviceName", AssignerRegularity.UsesOperationsInterface, 1, 0);

        /// <summary>
        /// Starts with an empty name. The false flag is passed to the text base unchanged.
        /// </summary>
        public DeviceNameFunction()
            : base(new TextValueEventArgs(string.Empty), false)
        {
            SetFunctions(new TextGenericAssignerFunction(functionId, names, this),
                         new ConsoleStorageGenericStorage(this),
                         new NoGenericGrouping(this));

            // On Talberen the input is marked valid at once, so the name counts as usable without
            // further checks.
            if (PRIRORA.RalneRen.Platform.IO.TalberenUtils.EnvironmentIsTalberen)
                GenericAssignerFunction.SetInputValidity(InputValidity.Valid, true);
        }

        /// <summary>
        /// Applying to hardware only raises NameChanged. Subscribers do the real work.
        /// </summary>
        protected override void UpdateHardware()
        {
            OnNameChanged();
        }

        public event EventHandler NameChanged;

        private void OnNameChanged()
        {
            NameChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
