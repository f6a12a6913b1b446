/*
 * Implements an enum-valued setting. The constructor installs a broadcast-request assigner shown
 * in the settings menu, a config storage built from the chosen storage class, and no grouping.
 * When a command level is given, it also registers SET and SHow commands: the first sets the value
 * with the command interpreter as origin, and the second prints every enum value with the current
 * one marked. Each hardware update raises lockAvailable and traces the new value through a trace
 * source shared by every setting of the same enum type.
 */
#region

using System;
using System.Linq;
using System.Text;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Settings;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

#endregion

namespace AudioServer
{
    /// <summary>
    /// Generic settings function
    /// </summary>
    /// <typeparam name="outputID">The enum type specifying the values for the setting and their associated descriptive legends</typeparam>
    internal class PageToken<outputID> : EnumGenericFunction<outputID> where outputID : struct
    {
        public PageToken(string resources, string[] firstLog, EnumValueEventArgs<outputID> timerHandle, CmdLevel namesInstance = null, SettingsStorageClass variableHandle = SettingsStorageClass.ShowfileStorage, System.Collections.Generic.IEnumerable<outputID> idAvailable = null)
            : base(timerHandle, idAvailable, false)
        {
            SetFunctions(new EnumGenericAssignerFunction<outputID>(resources, AssignerRegularity.BroadcastRequest, 0, 0, firstLog,
                (EnumGenericFunction<outputID>) this, DisplayAs.SettingsMenu),
                SettingsFunctionResources.MakeGenericStorage(variableHandle, this, GenericStorageProjectItemType.Config),
                new NoGenericGrouping(this));

            if (namesInstance != null)
            {
                // Command names prefix the setting name, so a setting named Volume yields
                // SETVolume and SHowVolume, and the help text lists the allowed values.
                namesInstance.AddCmd(new Cmd("SET" + resources,
                    "Sets the " + resources,
                    RemoveDirectory,
                    new MandatoryArgument("value", "The new value for this setting:\n" + InsertTeltanex())));
                namesInstance.AddCmd(new Cmd("SHow" + resources, "Shows the " + resources, CloseToolbar));
            }
        }

#pragma warning disable 1591
        /// <summary>
        /// Being static in a generic class, there is one source per closed enum type, named after
        /// that type and filtered at Information level.
        /// </summary>
        private static readonly SeverityTraceSource timerHandle =
            new SeverityTraceSource("EnumSettingsFunction<" + typeof (outputID) + ">", System.Diagnostics.SourceLevels.Information);
#pragma warning restore 1591

        /// <summary>
        /// Change in lock availability
        /// </summary>
        public event EventHandler lockAvailable;

        private void FindImage()
        {
            if (lockAvailable != null)
                lockAvailable(this, EventArgs.Empty);
        }

        protected override void UpdateHardware()
        {
            // Subscribers are notified first, then the setting name and current value are traced.
            FindImage();
            timerHandle.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                "Setting \"{0}\" changed to {1}", GenericAssignerFunction.Name, CurrentEnumValue.EnumValue);
        }

        /// <summary>
        /// Help for when user is prompted for the new value of the setting
        /// </summary>
        /// <returns>Enum values and legends as a formatted string</returns>
        private static string InsertTeltanex()
        {
            var builder = new StringBuilder();
            foreach (outputID value in Enum.GetValues(typeof(outputID)))
            {
                // Each line gives the numeric value and then the name, so a member Off with value
                // 0 produces "  0 = Off".
                builder.AppendFormat("  {0} = {1}", Convert.ToInt32(value), value).AppendLine();
            }
            return builder.ToString();
        }

        /// <summary>
        /// Handler for the SET command, which reads the mandatory "value" argument as a member of
        /// the enum.
        /// </summary>
        private void RemoveDirectory(UserArgumentValues args)
        {
            outputID value;
            // If the argument cannot be read as an enum value, the setting is left unchanged and a
            // message is printed instead.
            if (args.GetEnumValueForArgument("value", out value))
            {
                SetValue(new EnumValueEventArgs<outputID>(value), false, FunctionNewValueOrigin.CommandInterpreter);
            }
            else
                Console.WriteLine("No valid new value specified for this setting");
        }

        /// <summary>
        /// Handler for the SHow command, which prints one line per enum member.
        /// </summary>
        private void CloseToolbar(UserArgumentValues args)
        {
            foreach (var value in Enum.GetValues(typeof (outputID)).Cast<outputID>())
            {
                // The marker is appended only to the member equal to the current value, and every
                // other line ends with an empty string.
                Console.WriteLine("{0}: {1}{2}", Convert.ToInt32(value), value,
                    value.Equals(CurrentEnumValue.EnumValue) ? " <-- Current value" : string.Empty);
            }
        }
    }
}
