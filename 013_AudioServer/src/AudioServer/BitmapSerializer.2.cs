/*
 * Wraps an enum setting so it can be changed and inspected through the generic function framework
 * and, optionally, through console commands. The constructor wires up a console-specific assigner,
 * a storage chosen by the storage class, and no grouping. When a command level is given, it also
 * registers a SET and a SHow command named after the setting. Each value change reaches
 * UpdateHardware, which raises outputSet and then writes an informational trace.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection.Emit;
using System.Text;
using PRIRORA.Severity;
using PRIRORA.CmdInterp;
using PRIRORA.ConsoleRouting.Serialization;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.Functions;
using PRIRORA.Utils;
using PRIRORA.AudioServer.Settings;
namespace AudioServer
{
    internal class BitmapSerializer<EnumType>: EnumGenericFunction<EnumType> where EnumType: struct
    {
        public BitmapSerializer(string name, string[] serialDataInstance, EnumValueEventArgs<EnumType> currentValue,CmdLevel cmdLevel = null, SettingsStorageClass storageType=SettingsStorageClass.ShowfileStorage, IEnumerable<EnumType> legends = null): base(currentValue, legends) 
        {
            SetFunctions (new EnumGenericAssignerFunction<EnumType> (name, AssignerRegularity.ConsoleSpecific, 0, 0, serialDataInstance,  this), SettingsFunctionResources.MakeGenericStorage (storageType, this), new NoGenericGrouping (this));
            if (cmdLevel != null)
            {
                // The help text is built once, here, and lists every enum value with its number;
                // for an enum Off = 0, On = 1 it reads "  0 = Off" and "  1 = On" on separate
                // lines.
                cmdLevel.AddCmd (new Cmd ( "SET" + name, "Sets the " + name, SetSetting, new MandatoryArgument ("value", "The new value for this setting:\n" + EnumSortedValuesAsString ()) ));
                cmdLevel.AddCmd (new Cmd ( "SHow" + name, "Shows the " + name, ShowAvailableValues));
            }
        }

        /// <summary>
        /// This field is static in a generic class, so there is one trace source for each closed
        /// EnumType, shared by every instance of that type.
        /// </summary>
        private static readonly SeverityTraceSource TraceInstance = new SeverityTraceSource ("EnumSettingsFunction<" + typeof (EnumType) + ">", SourceLevels.Information);
        public event EventHandler outputSet;
        private void ReportFunctionChange()
        {
            // Copying the handler to a local means that a subscriber removed between the null
            // check and the call cannot lead to invoking null.
            EventHandler handler = outputSet;
            if (handler != null)
                handler(this, EventArgs.Empty);            
        }

        protected override void UpdateHardware()
        {
            ReportFunctionChange ();
            TraceInstance.TraceEvent(TraceEventType.Information, 0, "Setting \"{0}\" changed to {1}", GenericAssignerFunction.Name, CurrentEnumValue.EnumValue);
        }

        private static string EnumSortedValuesAsString()
        {
            StringBuilder builder = new StringBuilder ();
            //Fill string builder with available enum values
            foreach (EnumType value in Enum.GetValues(typeof (EnumType)))
                builder.AppendFormat ("  {0} = {1}\n", Convert.ToInt32(value), value);
            return builder.ToString ();
        }
        private void SetSetting(UserArgumentValues argumentValues)
        {
            EnumType newValue;
            // If the argument cannot be read as an EnumType, the current value is left unchanged
            // and only a console message is printed.
            if (argumentValues.GetEnumValueForArgument ("value", out newValue))
                SetValue (new EnumValueEventArgs<EnumType>(newValue));
            else
                Console.WriteLine ("No valid new value specified for this setting");
        }
        private void ShowAvailableValues(UserArgumentValues argumentValues)
        {
            foreach (var value in Enum.GetValues (typeof (EnumType)).Cast<EnumType> ())
                Console.WriteLine ("{0}: {1}{2}", Convert.ToInt32 (value), value, value.Equals (CurrentEnumValue.EnumValue) ? " <-- Current value" : string.Empty);
        }

    }
}
