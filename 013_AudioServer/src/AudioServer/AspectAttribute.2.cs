using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.Common.Settings;
using PRIRORA.Severity;
using System.Diagnostics;
using System.Text;
using System.Linq;

namespace AudioServer
{
    /// <summary>
    /// Extends the <see cref="EnumGenericFunction{T}"/> class and assigner function with settings storage.
    /// Represents a basic settings function and assigner with an enumerated value.
    /// </summary>
    /// <typeparam name="T">The type of the enumeration.</typeparam>
    class AspectAttribute<T> : EnumGenericFunction<T>
        where T : struct
    {
        /// <summary>
        /// One trace source is shared by every instance with the same enum type, because static
        /// fields of a generic class exist once per closed type.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource($"EnumSettingsFunction<{typeof(T)}>", SourceLevels.Information);
        /// <summary>
        /// Every settings function uses the same regularity, assigner index 0 and sub-index 0, so
        /// they are told apart only by name.
        /// </summary>
        private static readonly AssignerRegularity regularity = (AssignerRegularity)5;
        private static readonly int assignerIndex = 0;

        public AspectAttribute(string name, string[] legends, EnumValueEventArgs<T> defaultValue, CmdLevel cmdRoot = null, SettingsStorageClass storageClass = default(SettingsStorageClass), IEnumerable<T> allowedValues = null)
            : base(defaultValue, allowedValues, false)
        {
            // Configure the assigner function and settings storage
            SetFunctions(
                new EnumGenericAssignerFunction<T>(name, regularity, assignerIndex, 0, legends, this),
                SettingsFunctionResources.MakeGenericStorage(storageClass, this, regularity),
                new NoGenericGrouping(this));

            // Add commands if 'cmdRoot' is not null
            if (cmdRoot != null)
            {
                // The command names are built from the setting name, so a name of "Gain" gives
                // SETGain and SHowGain; two settings with the same name would register the same
                // command text.
                cmdRoot.AddCmd(new Cmd($"SET{name}", $"Sets the {name}", SetCommand,
                    new MandatoryArgument("value", $"The new value for this setting:\n{DescribeValues()}")));
                cmdRoot.AddCmd(new Cmd($"SHow{name}", $"Shows the {name}", ShowCommand));
            }
        }

        /// <summary>
        /// Occurs when the setting is activated.
        /// </summary>
        public event EventHandler lastTimer;

        // Invokes the 'lastTimer' event
        private void OnActivated() => lastTimer?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Updates the hardware based on the new enumerated value.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Listeners are notified before the trace line is written, so an exception thrown by a
            // handler stops the trace for that change.
            OnActivated(); // Trigger the activity
            traceSource.TraceEvent(TraceEventType.Information, 0, "Setting \"{0}\" changed to {1}", GenericAssignerFunction.Name, CurrentEnumValue.EnumValue);
        }

        // Describes every value of the enumeration
        private static string DescribeValues()
        {
            var output = new StringBuilder();
            foreach (T val in Enum.GetValues(typeof(T)))
            {
                // Each line lists the numeric value next to the name, so an enum value of 2 named
                // Fast appears as "  2 = Fast"; Convert.ToInt32 throws for values of a ulong or
                // uint enum beyond Int32 range.
                output.AppendFormat("  {0} = {1}", Convert.ToInt32(val), val).AppendLine();
            }

            return output.ToString();
        }

        // Performs the action in response to the user command
        private void SetCommand(UserArgumentValues currentArgs)
        {
            T val;
            // When the argument cannot be read as a T, the current value is left unchanged and
            // only a console message is printed.
            if (currentArgs.GetEnumValueForArgument<T>("value", out val))
            {
                SetValue(new EnumValueEventArgs<T>(val));
            }
            else
            {
                Console.WriteLine("No valid new value specified for this setting");
            }
        }

        // Shows the current setting
        private void ShowCommand(UserArgumentValues currentArgs)
        {
            foreach (var val in Enum.GetValues(typeof(T)).Cast<T>())
            {
                // The current value is marked by Equals, so if it is not a declared member of the
                // enum, no line is marked.
                Console.WriteLine($"{Convert.ToInt32(val)}: {val}{(val.Equals(CurrentEnumValue.EnumValue) ? " <-- Current value" : string.Empty)}");
            }
        }
    }
}
