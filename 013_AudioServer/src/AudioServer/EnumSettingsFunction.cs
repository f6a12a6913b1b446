namespace AudioServer
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;

    using PRIRORA.AssignerLib;

    using PRIRORA.CmdInterp;

    using PRIRORA.GenericFunctionLib;

    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Enums;

    using PRIRORA.Severity;

    /// <summary>
    /// Function to set the device list sorting type.
    /// </summary>
    internal class PageDictionary : MenuItemAttribute<DeviceListSortingType>
    {
        public PageDictionary(
            string name,
            string[] legends,
            EnumValueEventArgs<DeviceListSortingType> initialValue,
            IEnumerable<DeviceListSortingType> sortingTypes = null)
            : base(name, legends, initialValue, null, GenericFunctionStorageClass.ConsoleStorage, sortingTypes)
        {
        }
    }

    /// <summary>Assignable function that expects a setting from a combo box (which we query to get the legends), int or string, and applies the setting.</summary>
    /// <remarks>This class has been written not to care what kind of selection items we're dealing with.  It could be clock source types, input format types, etc.</remarks>
    /// <typeparam name="T">The enum type of the setting.</typeparam>
    internal class MenuItemAttribute<T> : EnumGenericFunction<T> where T : struct, System.Enum
    {
        /// <summary>The severity trace source</summary>
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource(
            "EnumSettingsFunction<" + typeof(T) + ">",
            SourceLevels.Information);

        /// <summary>The enum value has changed event.</summary>
        public event EventHandler EnumValueChanged;

        /// <summary>Called to report a setting change.</summary>
        private void SendTrigger()
        {
            this.EnumValueChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The regularity with which the function(s) represented by this object appear within the surface mapping.</summary>
        private static readonly AssignerRegularity regularity = AssignerRegularity.PerConsole;

        private static readonly int regular = 0;

        /// <summary>Initialises a new instance of the <see cref="MenuItemAttribute{T}"/> class.</summary>
        /// <param name="name">The name.</param>
        /// <param name="legends">The legends.</param>
        /// <param name="initialValue">The initial value.</param>
        /// <param name="cmdLevel">The command level the console commands are added to.</param>
        /// <param name="storageClass">The storage class of the setting.</param>
        /// <param name="validValues">The valid values.</param>
        public MenuItemAttribute(string name, string[] legends, EnumValueEventArgs<T> initialValue, CmdLevel cmdLevel = null, GenericFunctionStorageClass storageClass = default(GenericFunctionStorageClass), IEnumerable<T> validValues = null)
            : base(initialValue, validValues)
        {
            // Every instance uses the Input regularity with regular 0 and index 0.
            this.SetFunctions(new EnumGenericAssignerFunction<T>(name, regularity, regular, 0, legends, this, DisplayAs.DisplayAsEnum), GenericFunctionResources.MakeGenericStorage(storageClass, this, regularity), new NoGenericGrouping(this));

            // Without a command level the setting gets no console commands.
            if (cmdLevel == null)
            {
                return;
            }

            cmdLevel.AddCmd(
                new Cmd(
                    "SET" + name,
                    "Sets the " + name,
                    this.SetValueFromCommand,
                    new MandatoryArgument("value", "The new value for this setting:\n" + DescribeValues())));

            cmdLevel.AddCmd(
                new Cmd("SHow" + name, "Shows the " + name, this.ShowValues));
        }

        /// <summary>Updates the processing engine following the setting change.</summary>
        protected override void UpdateHardware()
        {
            // Listeners are notified before the change is traced.
            this.SendTrigger();

            TraceSource.TraceEvent(
                TraceEventType.Information,
                0,
                "Setting \"{0}\" changed to {1}",
                this.GenericAssignerFunction.Name,
                this.CurrentEnumValue.EnumValue);
        }

        /// <summary>Forms the string listing of all the possible values for the type.</summary>
        /// <returns>A string describing all legal values for the type.</returns>
        private static string DescribeValues()
        {
            var stringBuilder = new StringBuilder();
            foreach (T setting in Enum.GetValues(typeof(T)))
            {
                // Each line has the form "  1 = Name", using the member's integer value.
                stringBuilder.AppendFormat("  {0} = {1}", Convert.ToInt32(setting), setting).AppendLine();
            }

            return stringBuilder.ToString();
        }

        /// <summary>Sets the value given to the console command.</summary>
        /// <param name="userArgumentValues">The user argument values.</param>
        private void SetValueFromCommand(UserArgumentValues userArgumentValues)
        {
            T newValue;
            // The value is set only when the argument parses as a T; otherwise a message is
            // printed and nothing changes.
            if (userArgumentValues.GetEnumValueForArgument("value", out newValue))
            {
                this.SetValue(EnumValueEventArgs<T>.GetEnumValueEventArgs(newValue), false);
            }
            else
            {
                Console.WriteLine("No valid new value specified for this setting");
            }
        }

        /// <summary>Lists all values on the console and marks the current one.</summary>
        /// <param name="userArgumentValues">The user argument values.</param>
        private void ShowValues(UserArgumentValues userArgumentValues)
        {
            foreach (var setting in Enum.GetValues(typeof(T)).Cast<T>())
            {
                Console.WriteLine(
                    "{0}: {1}{2}",
                    Convert.ToInt32(setting),
                    setting,
                    setting.Equals(this.CurrentEnumValue.EnumValue) ? " <-- Current value" : string.Empty);
            }
        }
    }
}
