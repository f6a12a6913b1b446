/*
 * Publishes a network device name as a text generic function under the id "NetworkDeviceName" in
 * the DanteSystemSettings regularity. It starts as an empty string, is kept in console storage and
 * has no grouping. When the base class asks for a hardware update, it only raises HardwareUpdated,
 * so subscribers apply the new text themselves.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer {
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DanteExpansionNameTextGenericFunction :
        TextGenericFunction {
        /// <summary>
        /// Display names, ordered from the shortest to the longest.
        /// </summary>
        private static readonly string[] FunctionNames =
        {
            "LDEN",
            "LDE Name",
            "Live Dante Expansion device name"
        };

        private static readonly FunctionId FunctionIdentifier =
            new FunctionId
                ("NetworkDeviceName",
                 AssignerRegularity.DanteSystemSettings, 1, 0);

        public DanteExpansionNameTextGenericFunction()
            : base(new TextValueEventArgs(string.Empty)) {
            SetFunctions
                (
                 new TextGenericAssignerFunction
                     (FunctionIdentifier, FunctionNames, this),
                 new ConsoleStorageGenericStorage(this),
                 new NoGenericGrouping(this)

                );

            // Input is marked Ok only when this flag is true at construction; otherwise the
            // validity keeps the base class default.
            if (TeltanexTreeMemoryResolver.JoinDirectory)
                GenericAssignerFunction.SetInputValidity(InputValidity.Ok, true);
        }

        protected override void UpdateHardware() {
            OnHardwareUpdated();
        }

        public event EventHandler HardwareUpdated;

        /// <summary>
        /// The handler is copied to a local first, so a subscriber removed between the null check
        /// and the call cannot cause a null invocation.
        /// </summary>
        private void OnHardwareUpdated() {
            var handler = HardwareUpdated;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
