/*
 * Enum-valued settings built on the generic function library. ConnectionToken wires an assigner
 * function, storage of the chosen class and no grouping, and can also register console commands to
 * set and show the value. Each hardware update raises rootVersion and then traces the new value.
 * DeploymentSet fixes the type to SampleRate with controller storage. It forces a load when the
 * storage is console-backed and then refreshes the hardware, so the stored rate is applied during
 * construction.
 */
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.AudioServer.Common.Settings;
using PRIRORA.Severity;

namespace AudioServer
{
    class ConnectionToken<T> : EnumGenericFunction<T> where T : struct
    {
        private static readonly SeverityTraceSource traceSource
            = new SeverityTraceSource("EnumSettingsFunction<" + typeof(T) + ">", System.Diagnostics.SourceLevels.Information);

        /// <summary>
        /// Every ConnectionToken of any T registers its assigner function with this regularity and
        /// IO style 0.
        /// </summary>
        private static readonly AssignerRegularity regularity = AssignerRegularity.StorageClass;

        private static readonly int ioStyle = 0;

        public ConnectionToken(
            string name,
            string[] categories,
            EnumValueEventArgs<T> defaultValue,
            CmdLevel cmdLevel = null,
            SettingsStorageClass storageClass = SettingsStorageClass.ClientLocal,
            IEnumerable<T> allowedValues = null)
            : base(defaultValue, allowedValues, false)
        {
            this.SetFunctions(
                new EnumGenericAssignerFunction<T>
                    (name,
                    ConnectionToken<T>.regularity,
                    ConnectionToken<T>.ioStyle,
                    0,
                    categories,
                    this,
                    DisplayAs.ModulePath),
                SettingsFunctionResources.MakeGenericStorage(
                    storageClass,
                    this,
                    ConnectionToken<T>.regularity,
                    GenericStorageProjectItemType.Value,
                    FileStorageCategory.ActiveUser,
                    AutoSection.Server),
                new NoGenericGrouping(this));
            // Commands are only added when a command level is supplied; a setting named Foo gets
            // SETFoo and SHowFoo.
            if (cmdLevel != null)
            {
                cmdLevel.AddCmd(
                new Cmd("SET" + name,
                        "Sets the " + name,
                        this.SetValueCommand,
                        new MandatoryArgument(
                            "value",
                            "The new value for this setting:\n"
                            + ConnectionToken<T>.ListValues())));
                cmdLevel.AddCmd(
                new Cmd("SHow" + name,
                        "Shows the " + name,
                        this.ShowValueCommand));
            }
        }

        public event EventHandler rootVersion;

        private void RaiseRootVersion()
        {
            this.rootVersion?.Invoke(this, EventArgs.Empty);
        }

        protected override void UpdateHardware()
        {
            // Subscribers are notified before the trace line is written, so the log follows any
            // work their handlers do.
            this.RaiseRootVersion();
            ConnectionToken<T>.traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information,
                                                      0,
                                                      "Setting \"{0}\" changed to {1}",
                                                      this.GenericAssignerFunction.Name,
                                                      this.CurrentEnumValue.EnumValue);
        }

        /// <summary>
        /// Builds the help text listing each enum member as its integer value and name; an enum
        /// with A = 0 and B = 1 gives the lines "  0 = A" and "  1 = B".
        /// </summary>
        private static string ListValues()
        {
            var res = new StringBuilder();
            foreach (T time in Enum.GetValues(typeof(T)))
            {
                res.AppendFormat("  {0} = {1}", Convert.ToInt32(time), time).AppendLine();
            }

            return res.ToString();
        }

        private void SetValueCommand(UserArgumentValues argValues)
        {
            T newEnumValue;
            // An argument that does not parse as a T leaves the current value untouched and only
            // prints a message.
            if (argValues.GetEnumValueForArgument("value", out newEnumValue))
            {
                this.SetValue(new EnumValueEventArgs<T>(newEnumValue));
            }
            else
            {
                Console.WriteLine("No valid new value specified for this setting");
            }
        }

        private void ShowValueCommand(UserArgumentValues argValues)
        {
            foreach (T current in from T g in Enum.GetValues(typeof(T)) select g)
            {
                string marker;
                // Marks the single member equal to the current value, so the console shows which
                // value is active.
                marker = ((current.Equals(this.CurrentEnumValue.EnumValue)) ? " <-- Current value" : string.Empty);
                Console.WriteLine("{0}: {1}{2}", Convert.ToInt32(current), current, marker);
            }
        }
    }

    class DeploymentSet : ConnectionToken<SampleRate>
    {
        public DeploymentSet(
            string name,
            string[] categories,
            EnumValueEventArgs<SampleRate> defaultValue,
            CmdLevel cmdLevel = null,
            IEnumerable<SampleRate> allowedValues = null)
            : base(name, categories, defaultValue, cmdLevel, SettingsStorageClass.Controller, allowedValues)
        {
            // Only console-backed storage is force-loaded; any other storage type skips the load
            // but still gets the refresh below.
            var fileStorage = this.GenericStorage as ConsoleStorageGenericStorage;

            if (fileStorage != null)
            {
                fileStorage.ForceLoad();
            }

            // Pushes the loaded or default value to the hardware immediately instead of waiting
            // for the first change.
            this.RefreshHardware();
        }

        public event Action currentCategory;

        protected override void NewValueApplied()
        {
            // Raised after a new value has been applied, and separate from the rootVersion event
            // raised by UpdateHardware.
            this.currentCategory?.Invoke();
        }
    }
}
