/*
 * Base for integer settings, built like the real-valued one but on a restricted-input integer
 * generic function with a restricted-input knob assigner. Its SET<name> console command reads the
 * value as a double and refuses any value with a fractional part before calling SetValue.
 * PageManager builds on it for the MTC port.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// An integer setting with a maximum, minimum and default level that can also be set by command.
    /// </summary>
    internal class TemplateStream : RestrictedInputIntRealGenericFunction
    {
        /// <summary>
        /// Every instance is per console with regular 0, and the assigner and the storage receive
        /// the same pair.
        /// </summary>
        private static readonly AssignerRegularity Regularity = AssignerRegularity.PerConsole;
        private static readonly int Regular = 0;

        public TemplateStream(string name, string[] legends, RealValueEventArgs initialValue, double minimum,
            double maximum, DisplayAs displayAs = DisplayAs.DisplayAsInt, CmdLevel cmdLevel = null,
            GenericFunctionStorageClass storageClass = GenericFunctionStorageClass.ShowfileStorage)
            : base(initialValue, minimum, maximum, null, double.NaN, double.NaN)
        {
            SetFunctions(
                new RestrictedInputKnobGenericAssignerFunction(name, Regularity, Regular, 0, displayAs, legends, this,
                    false, ScaleType.Linear, double.NaN, double.NaN, 1, DisplayUnits.DisplayUnitsUnknown,
                    KnobGenericAssignerFunction.LinkBehaviour.Auto),
                GenericFunctionResources.MakeGenericStorage(storageClass, this, Regularity,
                    GenericStorageProjectItemType.Misc, FileStorageCategory.Misc, AutoSection.NotSet),
                new NoGenericGrouping(this));
            // Registered only when a command level is given; the command name is SET followed by
            // the setting name.
            if (cmdLevel != null)
            {
                cmdLevel.AddCmd(new Cmd(
                    $"SET{name}",
                    $"Sets the {name}",
                    SetValueCommand,
                    new MandatoryArgument("value", "The new value for this setting")
                ));
            }
        }

        private void SetValueCommand(UserArgumentValues arguments)
        {
            if (arguments.GetDoubleValueForArgument("value", out var value))
            {
                // Math.Round leaves only whole numbers unchanged, so 3 passes while 3.5 prints the
                // message and returns with the setting untouched. NaN also fails this test, since
                // NaN never equals itself.
                if (value != Math.Round(value))
                {
                    Console.WriteLine("value must be an integer");
                    return;
                }

                SetValue(new RealValueEventArgs(value), false, FunctionNewValueOrigin.Unknown);
            }
            else
            {
                // A missing or unparsable value leaves the setting unchanged.
                Console.WriteLine("No valid new value specified for this setting");
            }
        }
    }
}
