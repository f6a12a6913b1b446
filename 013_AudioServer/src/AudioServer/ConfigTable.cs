using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using System.Text;

namespace AudioServer
{
    /// <summary>
    /// Describes an enumeration setting that can optionally be shown and set from the command line
    /// </summary>
    /// <typeparam name="T">The enumeration to control</typeparam>
    class ConfigTable<T> : EnumGenericFunction<T> where T : struct
    {
        /// <summary>
        /// One trace source exists per closed generic type, named after T, so each enumeration
        /// setting logs under its own name.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource(
            "EnumSettingsFunction<" + typeof(T) + ">", System.Diagnostics.SourceLevels.Information);

        private static readonly AssignerRegularity regularity = AssignerRegularity.HorizontalColourBox;
        private static readonly Int32 assignerIndex = 0;

        /// <param name="name">The name of the setting</param>
        /// <param name="legends">Optional auxiliary strings that describe the colour of a setting; typically its value expressed as a colour name when the setting has a colour value</param>
        /// <param name="initialValue">The initial setting value</param>
        /// <param name="commands">Optional cmd set containing commands to show and set the enumeration setting</param>
        /// <param name="storageClass">Implements physical storage for this type of function</param>
        /// <param name="validValues">Explicit list of enumeration values valid for this enumeration.</param>
        public ConfigTable(String name,
                               String[] legends,
                               EnumValueEventArgs<T> initialValue,
                               CmdLevel commands = null,
                               GenericFunctionStorageClass storageClass = GenericFunctionStorageClass.Legacy,
                               IEnumerable<T> validValues = null)
            : base(initialValue, validValues, false)
        {
            // Every enum setting shares the same regularity and assigner index 0, with storage
            // chosen by storageClass.
            SetFunctions(new EnumGenericAssignerFunction<T>(
                            name, regularity, assignerIndex, 0,
                            legends, this,
                            DisplayAs.ColourEnum),
                         GenericFunctionResources.MakeGenericStorage(storageClass, this, regularity, GenericStorageProjectItemType.Generic, FileStorageCategory.Generic),
                         new NoGenericGrouping(this));

            // Command line support is optional; with no command set the setting is only reachable
            // from assigners.
            if(commands != null)
            {
                // Commands are named from the setting name, so a setting called Rate gives SETRate
                // and SHowRate. The help text lists every enum member with its number.
                commands.AddCmd(new Cmd("SET" + name,
                                        "Sets the " + name,
                                        SetCommand,
                                        new MandatoryArgument("value", "The new value for this setting:\n" + DescribeValues())));
                commands.AddCmd(new Cmd("SHow" + name,
                                        "Shows the " + name,
                                        ShowCommand));
            }
        }

        /// <summary>
        /// Occurs when the value of the setting changes.
        /// </summary>
        public event EventHandler messageHandle;

        private void OnValueChanged()
        {
            EventHandler tmp = messageHandle;
            if(tmp != null)
            {
                tmp(this, EventArgs.Empty);
            }
        }
     
        /// <see cref="EnumGenericFunction{T}.UpdateHardware"/>
        protected override void UpdateHardware()
        {
            // Listeners are told before the trace is written, on every applied value.
            OnValueChanged();

            trace.TraceEvent(System.Diagnostics.TraceEventType.Information,
                                          0,
                                          "Setting \"{0}\" changed to {1}",
                                          GenericAssignerFunction.Name,
                                          CurrentEnumValue.EnumValue);
        }

        //
        // Command line interface support
        //
        private static String DescribeValues()
        {
            StringBuilder sb = new StringBuilder();
            // Every value of T is listed, including ones outside validValues, as "number = name"
            // lines.
            foreach(T enumVal in Enum.GetValues(typeof(T)))
            {
                sb.AppendFormat("  {0} = {1}", Convert.ToInt32(enumVal), enumVal).AppendLine();
            }
            return sb.ToString();
        }

        //
        // Command line interface set
        //

        private void SetCommand(UserArgumentValues d)
        {
            T newVal;
            // An argument that cannot be read as a value of T leaves the setting as it is and
            // prints a message.
            if(d.GetEnumValueForArgument("value", out newVal))
            {
                SetValue(new EnumValueEventArgs<T>(newVal));
            }
            else
            {
                Console.WriteLine("No valid new value specified for this setting");
            }
        }

        //
        // Command line interface show
        //
        private void ShowCommand(UserArgumentValues d)
        {
            // Lists every value of T and marks the current one.
            foreach(var enumVal in Enum.GetValues(typeof(T)).Cast<T>())
            {
                Console.WriteLine("{0}: {1}{2}", Convert.ToInt32(enumVal), enumVal, enumVal.Equals(CurrentEnumValue.EnumValue) ? " <-- Current value" : String.Empty);
            }
        }
    }
}
