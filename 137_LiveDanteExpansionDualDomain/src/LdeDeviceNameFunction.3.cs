/*
 * Defines a text generic function for the LDE device name. The constructor starts it with an empty
 * text value. It wires an assigner with a fixed function id and labels, plus console storage and
 * no grouping, all bound to this instance. When the base class calls UpdateHardware, the function
 * only raises OptionsRebuilt and leaves any further work to its subscribers.
 */
using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.IO;

namespace LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// Defines a function that allows the user to set the LiveDanteExpansion device name.
    /// </summary>
    internal sealed class LdeDeviceNameFunction : TextGenericFunction
    {
        public LdeDeviceNameFunction()
            : base(new TextValueEventArgs(String.Empty), false)
        {
            SetFunctions(
                new TextGenericAssignerFunction(
                    DeviceNameFunctionId,
                    Labels,
                    this),
                new ConsoleStorageGenericStorage(this),
                new NoGenericGrouping(this)
                );

            // On Talberen the assigner also accepts ClearSelection as valid input.
            if (TalberenUtils.EnvironmentIsTalberen)
            {
                GenericAssignerFunction.SetInputValidity(InputValidity.ClearSelection, true);
            }
        }

        private static readonly String[] Labels = new[]
                                                  {
                                                      "LDEN",
                                                      "LDE Name",
                                                      "Live Dante Expansion device name"
                                                  };

        /// <summary>
        /// The assigner receives this id with persistent two-way regularity, so the name is kept
        /// and can be both read and assigned through it.
        /// </summary>
        private static readonly FunctionId DeviceNameFunctionId =
            new FunctionId(
                "NetworkDeviceName",
                AssignerRegularity.PersistentTwoWay,
                1,
                0
                );

        protected override void UpdateHardware()
        {
            RebuildOptions();
        }

        public event EventHandler OptionsRebuilt;

        private void RebuildOptions()
        {
            // The local copy and the null-conditional call make a raise with no subscribers a
            // no-op.
            var h = OptionsRebuilt;
            h?.Invoke(this, EventArgs.Empty);
        }
    }
}
