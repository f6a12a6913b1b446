using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using PRIRORA.AudioServer.Common.Settings;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.SystemResources
{
    /// <summary>
    /// A function which keeps control of an Setting with a FileGenericStorage that is supposed to be stored in a table.
    /// </summary>
    internal class DiskQueue<TEnum> : EnumGenericFunction<TEnum> where TEnum : struct
    {
        #region #### constructor & finaliser ########################################################################

        /// <summary>
        /// Creates a new DiskQueue instance with the given name and intial value.
        /// </summary>
        /// <param name="name">The name of the function.</param>
        /// <param name="twoStopLabel">The labels for the function.</param>
        /// <param name="value">The value of the parameter.</param>
        /// <param name="registry">If not null, the registry that this will be added to.</param>
        /// <param name="tableToStoreIn">The Storage table to use if off board storage is being used.</param>
        /// <param name="versions">The available versions for this setting.</param>
        public DiskQueue(string name, string[] twoStopLabel, EnumValueEventArgs<TEnum> value, CmdLevel registry = null, SettingsStorageClass tableToStoreIn = 0, IEnumerable<TEnum> versions = null)
            : base(value, versions, false)
        {
            // Create our function.
            GenericAssignerFunction optionsLockdownAssignerFunction =
                       new EnumGenericAssignerFunction<TEnum>(name, dwellTime, comparable, 0, twoStopLabel, this,
                                                              DisplayAs.ModalButton);
            // The storage uses the same dwellTime regularity as the assigner. tableToStoreIn
            // defaults to 0, so MakeGenericStorage decides what an unspecified table gets.
            SetFunctions(optionsLockdownAssignerFunction,
                         SettingsFunctionResources.MakeGenericStorage(tableToStoreIn, this, dwellTime,
                                                                      default(GenericStorageProjectItemType)),
                         new NoGenericGrouping(this));

            if (registry != null)
            {
                // Command names are the prefix plus the function name. For example, name "Rate"
                // gives SETRate and SHowRate, so each setting needs its own name. The help text,
                // which lists every value, is built once here.
                registry.AddCmd(new Cmd("SET" + name, "Sets the " + name, ShowActivity,
                        new MandatoryArgument("value", "The new value for this setting:\n" + PrintSelection())));
                registry.AddCmd(new Cmd("SHow" + name, "Shows the " + name, FindAction));
            }
        }

        #endregion

        /// <summary>
        /// Our trace source.
        /// </summary>
        private static readonly SeverityTraceSource managerID = new SeverityTraceSource("EnumSettingsFunction<" + typeof(TEnum) + ">", SourceLevels.Information);
        /// <summary>
        /// Shared by every instance with the same TEnum, and used for both the assigner and the
        /// storage.
        /// </summary>
        private static readonly AssignerRegularity dwellTime = AssignerRegularity.TwoStop | AssignerRegularity.Discrete;
        private static readonly int comparable = 0;

        /// <summary>
        /// Raised whenever the value is applied to the hardware.
        /// </summary>
        public event EventHandler propStoreAvailable;

        /// <summary>
        /// Fire the storage propagation event.
        /// </summary>
        private void ListContext()
        {
            // Does nothing when no handler is attached.
            propStoreAvailable?.Invoke(this, EventArgs.Empty);
        }

        #region #### updating ###########################################################################

        /// <summary>
        /// Updates the hardware parameters to match the currently stored settings.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Subscribers are told of the new value before the trace line is written.
            ListContext();

            // Write info to debug window.
            managerID.TraceEvent(TraceEventType.Information, 0,
                                 "Setting \"{0}\" changed to {1}", GenericAssignerFunction.Name, CurrentEnumValue.EnumValue);
        }

        /// <summary>
        /// Prints the strings associated with each value in TEnum.
        /// </summary>
        private static string PrintSelection()
        {
            StringBuilder result = new StringBuilder();
            foreach (TEnum value in Enum.GetValues(typeof(TEnum)))
            {
                // Uses Convert.ToInt32, so an enum value outside int range throws
                // OverflowException. For a member Foo = 2 the line reads "  2 = Foo".
                result.AppendFormat("  {0} = {1}", Convert.ToInt32(value), value);
                result.AppendLine();
            }
            return result.ToString();
        }

        /// <summary>
        /// Changes the value to the one given (or leaves unchanged if a new one isn't given).
        /// </summary>
        /// <param name="args"> Args with new values.</param>
        private void ShowActivity(UserArgumentValues args)
        {
            TEnum newValue;
            // Parsing is left to GetEnumValueForArgument. On failure the setting is unchanged and
            // only a message is printed.
            if (args.GetEnumValueForArgument("value", out newValue))
            {
                // Goes through SetValue, the same path as any other change, so hardware and
                // storage follow as usual.
                SetValue(new EnumValueEventArgs<TEnum>(newValue), false);
            }
            else
            {
                Console.WriteLine("No valid new value specified for this setting");
            }
        }

        /// <summary>
        /// Lists the possible values, marking the current one.
        /// </summary>
        private void FindAction(UserArgumentValues args)
        {
            // Uses the same number-and-name layout as the SET help text.
            foreach (var action in Enum.GetValues(typeof(TEnum)).Cast<TEnum>())
            {
                // Marks each entry whose value equals the current one.
                Console.WriteLine("{0}: {1}{2}", Convert.ToInt32(action), action,
                    action.Equals(CurrentEnumValue.EnumValue) ? " <-- Current value" : string.Empty);
            }
        }
        #endregion
    }
}
