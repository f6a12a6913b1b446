/*
 * Exposes the tiles' backlight colour as an enum-valued generic function kept in console storage,
 * and optionally as a console command. The constructor wires the base with an assigner function
 * that shows the value as a string, console storage and no grouping. The assigner function's
 * legend is "Back" unless others are passed. Only when a parent command level is supplied does it
 * also register BACKlightColour, with an optional value argument. The command handler either
 * stores the colour given in that argument or prints the current one.
 */
using System;
using System.Text;
using PRIRORA.NetworkTypes;

using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using static PRIRORA.NetworkTypes.DisplayAs;

namespace PRIRORA.FrontPanel.Shared.Functions
{
    public class BacklightColourFunction : EnumGenericFunction<BacklightColour>
    {
        public BacklightColourFunction(
            string name,
            AssignerRegularity regularity,
            int regular,
            int index,
            EnumValueEventArgs<BacklightColour> initValue,
            CmdLevel parentCmdLevel = null,
            string[] legends = null)
            : base(initValue)
        {
            // Passing null legends falls back to the single legend "Back"; any array given
            // replaces it entirely.
            SetFunctions(new EnumGenericAssignerFunction<BacklightColour>(
                    name,
                    regularity,
                    regular,
                    index,
                    legends ?? new[] { "Back" },
                    this,
                    DisplayAs.DisplayAsString
                ),
                new ConsoleStorageGenericStorage(this),
                new NoGenericGrouping(this));

            // Null-conditional: with no parent level the function still exists but has no console
            // command.
            parentCmdLevel?.AddCmd(new Cmd(
                    "BACKlightColour",
                    "Reports or Sets the Tiles' Backlight Colour"
                    , BatchBuildClient,
                    new OptionalArgument(
                        "value",
                        "The new colour to use for Backlights:" + ToString(),
                        Array.Empty<object>())
                )
            );
        }

        protected override void UpdateHardware()
        {
        }

        /// <summary>
        /// Builds the help text's option list by prefixing each enum name with a space, so members
        /// A and B give " A B", which follows the colon in the argument description directly.
        /// </summary>
        private static string ToString()
        {
            var options = new StringBuilder();
            foreach (var option in Enum.GetValues(typeof(BacklightColour)))
            {
                options.AppendFormat($" {option}");
            }

            return options.ToString();
        }

        private void BatchBuildClient(UserArgumentValues parameters)
        {
            // When the call returns true the parsed colour is stored and a reboot is requested;
            // when it returns false the handler only reports the current value.
            if (parameters.GetEnumValueForArgument("value", out BacklightColour colour))
            {
                SetValue(EnumValueEventArgs<BacklightColour>.GetEnumValueEventArgs(colour), false,
                    FunctionNewValueOrigin.Unknown);
                Console.WriteLine(@"Reboot to apply new setting to all controls.");
            }
            else
            {
                Console.WriteLine(@"BacklightColour currently set to {0}.", CurrentEnumValue.EnumValue);
            }
        }
    }
}
