/*
 * Base for real-valued settings: the constructor wires a knob assigner, generic storage and no
 * grouping into the generic function, and can register a console command. That command parses a
 * "value" argument as a double and goes through SetValue like any other change. UpdateHardware
 * here only logs the new value, and subclasses such as IconStream replace it with their own
 * reaction.
 */
using System.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    /// <summary>
    /// A real generic function with a maximum, minimum and default level that can also be set by command.
    /// </summary>
    internal class NetworkContext : RealGenericFunction
    {
        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource("RealSettingsFunction", SourceLevels.Information);

        /// <summary>
        /// Every instance uses the per-console regularity with regular 0, and both the assigner and
        /// the storage receive the same pair.
        /// </summary>
        private static readonly AssignerRegularity Regularity = AssignerRegularity.PerConsole;
        private static readonly int Regular = 0;

        protected override void UpdateHardware()
        {
            Log.TraceEvent(TraceEventType.Information, 0,
                "Setting \"{0}\" changed to {1}",
                GenericAssignerFunction.Name, CurrentRealValue.RealValue);
        }

        private void SetValueCommand(UserArgumentValues arguments)
        {
            // A missing or unparsable value is reported on the console and leaves the setting
            // unchanged.
            if (arguments.GetDoubleValueForArgument("value", out var num))
            {
                SetValue(new RealValueEventArgs(num), false, FunctionNewValueOrigin.Unknown);
            }
            else
            {
                System.Console.WriteLine("No valid new value specified for this setting");
            }
        }

        public NetworkContext(string name, string[] legends, RealValueEventArgs initialValue, double minimum, double maximum, DisplayAs displayAs, CmdLevel cmdLevel = null, GenericFunctionStorageClass storageClass = GenericFunctionStorageClass.ShowfileStorage)
            : base(initialValue, minimum, maximum, double.NaN, double.NaN, false)
        {
            SetFunctions(
                new KnobGenericAssignerFunction(name, Regularity, Regular, 0, displayAs, legends, this,
                    false, ScaleType.Linear, double.NaN, double.NaN, 1, DisplayUnits.DisplayUnitsUnknown,
                    KnobGenericAssignerFunction.LinkBehaviour.Auto),
                GenericFunctionResources.MakeGenericStorage(storageClass, this, Regularity,
                    GenericStorageProjectItemType.Misc, FileStorageCategory.Misc, AutoSection.NotSet),
                new NoGenericGrouping(this));
            // Without a command level the setting can only change through its assigner. The
            // command name is SET followed by the setting name, so a name of Level gives SETLevel.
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
    }
}
