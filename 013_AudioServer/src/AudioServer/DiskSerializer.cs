using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Settings;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    /// <summary>
    /// An enumerated parameter with on hardware storage
    /// </summary>
    /// <typeparam name="T">The enumerated type</typeparam>
    internal class DiskSerializer<T> : EnumGenericFunction<T> where T : struct
    {
        #region Private Fields

        /// <summary>
        /// One trace source per closed generic type, so each enum type traces under its own name.
        /// </summary>
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource(
                "EnumSettingsFunction<" + typeof (T) + ">",
                System.Diagnostics.SourceLevels.Information);

        #endregion

        #region Constructor

        /// <summary>
        /// Create an instance of EnumSettingsFunction.
        /// </summary>
        /// <param name="name">The name associated with this Central Management setting</param>
        /// <param name="initialValue">The initial value for this setting.</param>
        /// <param name="optFunctionsToUpdate">
        /// An enumerable containing methods to call when this setting is changed. Use this
        /// parameter when you have a need to do custom processing when the setting value is
        /// changed.
        /// </param>
        /// <param name="cmdLevel">The command level to register commands for this setting class with.</param>
        public DiskSerializer(String name, String[] categories, EnumValueEventArgs<T> initialValue,
            CmdLevel cmdLevel= null, SettingsStorageClass settingsStorageClass = SettingsStorageClass.ShowfileStorage,
            IEnumerable<T> optFunctionsToUpdate = null):base(initialValue, optFunctionsToUpdate, false)
        {
            // The assigner is always Global with track and device zero, so this setting has a
            // single console-wide instance.
            SetFunctions(new EnumGenericAssignerFunction<T>(name, AssignerRegularity.Global, 0, 0, categories, this),
                SettingsFunctionResources.MakeGenericStorage(settingsStorageClass, this), new NoGenericGrouping(this));

            // Without a command level the setting still works on surfaces and in storage but gets
            // no text commands.
            if (cmdLevel != null)
            {
                // The command name is "SET" followed by the setting name; the help text lists
                // every enum value with its number.
                cmdLevel.AddCmd(new Cmd("SET" + name, "Sets the " + name,
                    SetValue, new MandatoryArgument("value", "The new value for this setting:\n" + FormatValues())));

                // "SHow" is mixed case, unlike "SET"; the command name is built from this literal
                // as written.
                cmdLevel.AddCmd(new Cmd("SHow" + name, "Shows the " + name,
                    ShowSetting));
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Raised on every hardware update, before the change is traced, so subscribers can clear a
        /// button error state whatever the new value.
        /// </summary>
        public event EventHandler ClearButtonErrorState;

        private void HandleClearErrorStateRequired()
        {
            // Copying the delegate first keeps a handler removed on another thread from leaving a
            // null between the check and the call.
            EventHandler eventHandler = ClearButtonErrorState;
            if (eventHandler != null) eventHandler(this, EventArgs.Empty);
        }

        #endregion

        protected override void UpdateHardware()
        {
            HandleClearErrorStateRequired();

            traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                "Setting \"{0}\" changed to {1}", GenericAssignerFunction.Name, CurrentEnumValue.EnumValue);
        }

        /// <summary>
        /// Produces one line per enum member, numeric value first, for example "  0 = Off\n  1 =
        /// On\n" for an enum with members Off and On.
        /// </summary>
        static String FormatValues()
        {
            StringBuilder sb = new StringBuilder();
            foreach (T value in Enum.GetValues(typeof (T)))
                sb.AppendFormat("  {0} = {1}\n", Convert.ToInt32(value), value);
            return sb.ToString();
        }

        /// <summary>
        /// An argument that does not parse as a T leaves the setting unchanged and only prints a
        /// message.
        /// </summary>
        void SetValue(UserArgumentValues args)
        {
            T newValue;
            if (args.GetEnumValueForArgument("value", out newValue))
                base.SetValue(new EnumValueEventArgs<T>(newValue), false);
            else
                Console.WriteLine("No valid new value specified for this setting");
        }

        void ShowSetting(UserArgumentValues args)
        {
            // Marks the member equal to the current value; if several members share that number,
            // each one is marked.
            foreach (T value in Enum.GetValues(typeof (T)).Cast<T>())
                Console.WriteLine("{0}: {1}{2}", Convert.ToInt32(value), value,
                    value.Equals(CurrentEnumValue.EnumValue) ? " <-- Current value" : String.Empty);
        }
    }
}
