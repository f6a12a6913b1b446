using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.CmdInterp;
using PRIRORA.AudioServer.Settings;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    /// <summary>
    /// Implementation of an EnumGenericFunction to display a settings block - controllable over the network - that allows one enum value to be selected at a time.
    /// </summary>
    /// <typeparam name="T">The enum used to select options</typeparam>
    internal class MenuItemStack<T> : EnumGenericFunction<T>
        where T : struct
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("EnumSettingsFunction<" + typeof(T) + ">", System.Diagnostics.SourceLevels.Information);

        /// <summary>
        /// A constructor with a "standard" setting space.
        /// </summary>
        /// <param name="name">The setting name.</param>
        /// <param name="legends">The function legends - see the Function class for more information on the use of legends.</param>
        /// <param name="defaultOption">The initial value of this setting.</param>
        /// <param name="commandInterpreter">The command level to add the SET and SHow commands to.  If null, no commands are added.</param>
        /// <param name="settingsStorageClass">The kind of storage used for this setting.</param>
        /// <param name="controllerBus">The set of valid options for this function.  If null, all enum values are used.</param>
        public MenuItemStack(string name, string[] legends, EnumValueEventArgs<T> defaultOption, CmdLevel commandInterpreter = null, SettingsStorageClass settingsStorageClass = SettingsStorageClass.ShowfileStorage, IEnumerable<T> controllerBus = null)
            :
            base(defaultOption, controllerBus, false)
        {
            // generic enum assigner function, storage for the given storage class, no grouping
            SetFunctions(new EnumGenericAssignerFunction<T>(name, PRIRORA.NetworkTypes.AssignerRegularity.Node, 0, 0, legends, this, PRIRORA.NetworkTypes.DisplayAs.Indexed), SettingsFunctionResources.MakeGenericStorage(settingsStorageClass, this, GenericStorageProjectItemType.Independent), new NoGenericGrouping(this));

            if (commandInterpreter != null)
            {
                // Only added when a command level is given, so a setting built without one has no
                // SET or SHow command. The help text lists every enum value, even when
                // controllerBus restricts the valid options.
                commandInterpreter.AddCmd(new Cmd("SET" + name, "Sets the " + name, ViewControl,
                    new MandatoryArgument("value", "The new value for this setting:\n" + CleanDevice())));

                // SHow prints every enum value with its integer, marking the one equal to the
                // current value.
                commandInterpreter.AddCmd(new Cmd("SHow" + name, "Shows the " + name, EditNetwork));
            }
        }

        public event EventHandler uriEnabled;

        /// <summary>
        /// Copies nothing before the null check, so a handler removed between the check and the
        /// call can still be hit.
        /// </summary>
        private void RemoveSymbol()
        {
            if (uriEnabled != null) uriEnabled(this, EventArgs.Empty);
        }

        /// <summary>
        /// Override of EnumGenericFunction, fires the uriEnabled event and traces the new value when the value changes.
        /// </summary>
        protected override void UpdateHardware()
        {
            // The event fires before the trace, so subscribers see the change even if tracing is
            // switched off.
            RemoveSymbol();
            traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Setting \"{0}\" changed to {1}", GenericAssignerFunction.Name, CurrentEnumValue.EnumValue);
        }

        /// <summary>
        /// Builds one indented "number = name" line per enum value, e.g. "  2 = Stereo".
        /// Convert.ToInt32 throws for enums whose values do not fit in an int.
        /// </summary>
        private static string CleanDevice()
        {
            StringBuilder nrValue = new StringBuilder();

            foreach (T value in Enum.GetValues(typeof(T)))
            {
                nrValue.AppendFormat("  {0} = {1}", Convert.ToInt32(value), value).AppendLine();
            }

            return nrValue.ToString();
        }

        private void ViewControl(UserArgumentValues args)
        {
            T value;

            // Only a value the argument parser accepts as T reaches SetValue. Anything else only
            // prints a message and leaves the setting unchanged.
            if (args.GetEnumValueForArgument("value", out value))
                SetValue(new EnumValueEventArgs<T>(value));
            else Console.WriteLine("No valid new value specified for this setting");
        }

        private void EditNetwork(UserArgumentValues args)
        {
            // Lists all enum values, not only the options in controllerBus.
            foreach (T value in Enum.GetValues(typeof(T)).Cast<T>())
                Console.WriteLine("{0}: {1}{2}", Convert.ToInt32(value), value, value.Equals(CurrentEnumValue.EnumValue) ? " <-- Current value" : string.Empty);
        }
    }
}
