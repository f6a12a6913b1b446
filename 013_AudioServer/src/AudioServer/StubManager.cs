using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.CmdInterp;
using PRIRORA.AudioServer.Settings;

namespace AudioServer
{
    /// <summary>
    /// Implements a settings function capable of taking values of type TEnum,
    /// and exposes commands to set and show the value through the Cmd system
    /// </summary>
    /// <typeparam name="TEnum">The enumeration type</typeparam>
    internal class StubManager<TEnum> : EnumGenericFunction<TEnum>
       where TEnum : struct
    {
        /// <summary>
        /// The PRIRORA.Severity.SeverityTraceSource for this class.  Specifies the module name
        /// and the default SourceLevels
        /// </summary>
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("EnumSettingsFunction<" + typeof(TEnum) + ">",
                SourceLevels.Information);

        /// <summary>
        /// Creates and initializes an instance of the 
        /// StubManager<TEnum> class.
        /// </summary>
        /// <param name="name">The name of this setting without "Set"
        /// e.g. "Rensavia11Mode", which does not really fit the description "Set=valueName"
        /// of some of our other settings</param>
        /// <param name="commandPath">The path in the Command Level system.  This
        /// is used for command DisplayAs</param>
        /// <param name="initialValue">The initial value of the setting</param>
        /// <param name="rootLevel">The root outline level (to add the SET command for the setting to)</param>
        /// <param name="storageClass">The storage class to use</param>
        /// <param name="displayValues">If not null, the list of TEnum values to display for the setting instead 
        /// of all of the values of TEnum.</param>
        public StubManager(string name, string[] commandPath,
            EnumValueEventArgs<TEnum> initialValue, CmdLevel rootLevel = null,
            SettingsStorageClass storageClass =
                SettingsStorageClass.ShowfileStorage,
            IEnumerable<TEnum> displayValues = null)
            : base(initialValue, displayValues, false)
        {
            // The assigner is always a stub assigner on port 0 and slot 0; storage follows
            // storageClass and the setting never joins a master/slave group.
            SetFunctions(
                new EnumGenericAssignerFunction<TEnum>(
                    name, AssignerRegularity.StubAssigner,
                    0, 0, commandPath, this, DisplayAs.EnumValue),
                SettingsFunctionResources.MakeGenericStorage(
                    storageClass, this),
                new NoGenericGrouping(this)
                );
            // Without a root level the setting has no SET or SHow command and can only change
            // through assignment, storage or code.
            if (rootLevel != null)
            {
                // The help text for the value argument is built once here, so it lists every value
                // of TEnum, not just displayValues.
                rootLevel.AddCmd(new Cmd("SET" + name,
                    "Sets the " + name,
                    SetValueCommand,
                    new MandatoryArgument("value",
                        "The new value for this setting:\n" + GetValueList())));
                rootLevel.AddCmd(new Cmd("SHow" + name,
                    "Shows the " + name,
                    ShowValuesCommand));
            }
        }


        /// <summary>
        /// Raised when this function performs its output to the hardware
        /// </summary>        
        public event EventHandler nextManager;

        /// <summary>
        /// Fires the nextManager event
        /// </summary>
        private void OnNextManager()
        {
            // Copying the delegate first keeps a handler removed on another thread between the
            // null check and the call from causing a NullReferenceException.
            EventHandler temp = nextManager;

            if (temp != null)
                temp(this, EventArgs.Empty);
        }


        /// <summary>
        /// This is where you perform the actual update to the hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Listeners are told before the trace line is written, so the trace records a change
            // they have already seen.
            OnNextManager();

            traceSource.TraceEvent(TraceEventType.Information, 0,
                "Setting \"{0}\" changed to {1}",
                GenericAssignerFunction.Name,
                CurrentEnumValue.EnumValue);
        }

        /// <summary>
        /// Returns a list of all the enumeration values for this setting,
        /// returned as a nicely formatted string.
        /// </summary>
        /// <returns>The list of settings</returns>
        private static string GetValueList()
        {
            StringBuilder builder = new StringBuilder();

            // Convert.ToInt32 throws for enums whose values do not fit in an int, such as a large
            // ulong-based enum.
            foreach (TEnum value in Enum.GetValues(typeof(TEnum)))
            {
                // Each line reads as number then name, e.g. "  2 = Foo", so a user can pick either
                // form.
                builder.AppendFormat("  {0} = {1}",
                    Convert.ToInt32(value), value).AppendLine();
            }

            return builder.ToString();
        }

        /// <summary>
        /// Sets the value based on the cmd system.
        /// </summary>
        /// <param name="arguments">The arguments dictionary</param>
        private void SetValueCommand(UserArgumentValues arguments)
        {
            TEnum newValue;
            // When the argument is missing or does not map to a TEnum value, only a message is
            // printed and the current value stays.
            if (arguments.GetEnumValueForArgument("value", out newValue))
            {
                // The origin is marked Cmd so the base class can tell console changes apart from
                // other sources.
                SetValue(new EnumValueEventArgs<TEnum>(newValue), false, FunctionNewValueOrigin.Cmd);
            }
            else
                Console.WriteLine("No valid new value specified for this setting");
        }

        /// <summary>
        /// Shows all of the settings for this function and what their current value is.
        /// </summary>
        /// <param name="arguments">the arguments dictionary</param>
        private void ShowValuesCommand(UserArgumentValues arguments)
        {
            // All values of TEnum are listed here too, regardless of displayValues; the current
            // one is marked by Equals on the boxed value.
            foreach (TEnum value in Enum.GetValues(typeof(TEnum)).Cast<TEnum>())
            {
                Console.WriteLine("{0}: {1}{2}",
                    Convert.ToInt32(value), value,
                    (value.Equals(CurrentEnumValue.EnumValue) ?
                        " <-- Current value" : String.Empty));
            }
        }
    }
}
