/*
 * A boolean setting built from a switch assigner, a storage made for the given storage class
 * (showfile storage by default) and no grouping. When the value reaches hardware it is only
 * traced. If a command level is given, a console command is added that parses a mandatory "value"
 * argument and applies it through SetValue.
 */
using System;
using System.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using Options;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class ViewLoader : BoolGenericFunction
    {
        private static readonly SeverityTraceSource managerList = new SeverityTraceSource("BoolSettingsFunction", SourceLevels.Information);

        public ViewLoader(string nameToken, string[] reasonCount, BoolValueEventArgs syncObjectLength, CmdLevel activeKeywords = null, GenericFunctionStorageClass activeNames = GenericFunctionStorageClass.ShowfileStorage, AssignerRegularity colorEnabled = AssignerRegularity.PerConsole)
            : base(syncObjectLength, false)
        {
            SetFunctions(new SwitchGenericAssignerFunction(nameToken, colorEnabled, 0, 0, reasonCount, this),
                GenericFunctionResources.MakeGenericStorage(activeNames, this, colorEnabled,
                    GenericStorageProjectItemType.Misc), new NoGenericGrouping(this));

            if (activeKeywords != null)
            {
                // For a name "Foo", the command is "SETFoo" and its help text is "Sets the Foo".
                activeKeywords.AddCmd(new Cmd("SET" + nameToken, "Sets the " + nameToken, BatchBuildClient, new MandatoryArgument("value", "The new value for this setting")));
            }
        }

        protected override void UpdateHardware()
        {
            managerList.TraceEvent(TraceEventType.Information,
                "Setting \"{0}\" changed to {1}", GenericAssignerFunction.Name, CurrentBoolValue.BoolValue);
        }

        private void BatchBuildClient(UserArgumentValues nameToken)
        {
            bool newValue;
            // A missing or unparseable value is reported on the console, and the setting is left
            // unchanged.
            if (nameToken.GetBoolValueForArgument("value", out newValue))
            {
                SetValue(BoolValueEventArgs.GetBoolValueEventArgs(newValue));
            }
            else
            {
                Console.WriteLine("No valid new value specified for this setting");
                return;
            }
        }
    }
}
