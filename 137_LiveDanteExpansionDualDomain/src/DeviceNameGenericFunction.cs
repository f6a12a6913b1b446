namespace LiveDanteExpansion.DualDomain
{
    using System;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.TalbeVik.IO;

    /// <summary>
    /// LDE device name gf.
    /// </summary>
    internal sealed class DeviceNameGenericFunction : TextGenericFunction
    {
        /// <summary>
        /// Three names under which this function can be found and assigned, from shortest to
        /// longest form.
        /// </summary>
        private static readonly string[] functionNames =
        [
            "LDEN",
            "LDE Name",
            "Live Dante Expansion device name",
        ];

        /// <summary>
        /// One id is shared by every instance, so all assigners resolve to the same device-name
        /// function.
        /// </summary>
        private static readonly FunctionId deviceNameFunctionId = new("NetworkDeviceName", AssignerRegularity.ALL_ASSIGN_OVERRIDE_LOCAL, 1, 0);

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceNameGenericFunction"/> class.
        /// </summary>
        public DeviceNameGenericFunction()
            : base(new TextValueEventArgs(string.Empty), false)
        {
            // Assigner, console storage and no grouping are set together in one call; the returned
            // value is not needed.
            _ = this.SetFunctions(new TextGenericAssignerFunction(deviceNameFunctionId, functionNames, this), new ConsoleStorageGenericStorage(this), new NoGenericGrouping(this));

            if (TalberenUtils.EnvironmentIsTalberen)
            {
                // Under Talberen the assigner input is marked as changing state as soon as the
                // function is built.
                this.GenericAssignerFunction.SetInputValidity(InputValidity.GF_STATE_CHANGING, true);
            }
        }

        /// <summary>
        /// Occurs after config from string set.
        /// </summary>
        public event EventHandler? ConfigFromStringSet;

        /// <summary>
        /// Handles updated hardware.
        /// </summary>
        protected override void UpdateHardware() => OnConfigFromStringSet();

        /// <summary>
        /// Raised with empty args; handlers read the text from this function rather than from the
        /// event.
        /// </summary>
        private void OnConfigFromStringSet() => ConfigFromStringSet?.Invoke(this, EventArgs.Empty);
    }
}
