using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.RalneRen;
using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp;
using PRIRORA.RoutingEngine;
using PRIRORA.AudioServer.Settings;
using PRIRORA.Severity;

namespace AudioServer
{

    /// <summary>
    /// Replaces the need to create small classes to capture input.
    /// Selection simply stores the current selection and sends it to the hardware if one changes.
    /// It does not control supression of hardware echo of new selection
    /// </summary>
    abstract class SelectionInvoker<parentName> :
        EnumGenericFunction<parentName> where parentName : struct
    {
        /// <summary>
        /// Builds the assigner, storage and grouping handlers for one enum selection and hands all
        /// three to SetFunctions before returning.
        /// </summary>
        protected SelectionInvoker(string name, AssignerRegularity regularity,
            int matrixNum, int consoleSlot, string[] path, parentName initialValue, bool persistOnLoad,
            IEnumerable<parentName> allowableValues = null)
            : base(new EnumValueEventArgs<parentName>(initialValue), allowableValues)
        {



            // Create generic assigner function
            var genericAssignerFunc = new EnumGenericAssignerFunction<parentName>(name, regularity,
                matrixNum, consoleSlot, path, this, 
                DisplayAs.HexadecimalWithOutPrefixOrPad);

            // Setup serialisation handlers
            GenericGrouping genericGrouping;
            // Slave regularities link to their master's value, while every other regularity keeps
            // its own value with no grouping.
            if (!regularity.IsSlaveRegularity())
            {
                genericGrouping = new NoGroupingMasterSlaveGenericGrouping(this);
            }
            else
            {
                genericGrouping = new LinkToMasterSlaveGenericGrouping(this);
            }

            GenericStorage genericStorageHandler;
            // A value that persists on load is not written to the show file, so loading a show
            // leaves it as it was. Otherwise it is stored as a show file item.
            if (!persistOnLoad)
            {
                genericStorageHandler = new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.ShowFileItem);
            }
            else
            {
                genericStorageHandler = new NoGenericStorage(this);
            }

            SetFunctions(genericAssignerFunc, genericStorageHandler, genericGrouping);
            // This runs after SetFunctions so the assigner function is already registered when it
            // is marked as persist tracked.
            if (persistOnLoad)
            {
                // Check persist setting on the generic AND assigner functions
                genericAssignerFunc.SetInputValidity(InputValidity.PersistTracked, true);
            }
        }

    }

    /// <summary>
    /// Remote assigner solely used for the level 64 slot to control the console's local driveType
    /// Do not really want any router code knowledge of the the local console's driveType, so
    /// incoming processing is handled by the MachineConfigScript Assigner class
    /// </summary>
    class DriveType<parentName> : EnumAssignerFunction<parentName> where parentName : struct
    {
        /// <summary>
        /// Raised with the new drive type when one is received.
        /// </summary>
        public event Action<parentName> SetNewConsoleDriveType;

        /// <summary>
        /// Create the drive type listening instance.
        /// </summary>
        /// <param name="name">The name of this function</param>
        /// <param name="regularity">The level of this function</param>
        /// <param name="matrixNum">The matrix number of this function</param>
        /// <param name="consoleSlot">The network slot of this function</param>
        /// <param name="initialValue">The initial value of this function</param>
        /// <param name="optionsPosition">The legends of this function</param>
        public DriveType(string name, AssignerRegularity regularity,
            int matrixNum, int consoleSlot, parentName initialValue, string[] optionsPosition)
            : base(name, regularity, matrixNum, consoleSlot, initialValue)
        {
            //Add the legends.
            AddLegends(optionsPosition);
        }

        /// <summary>
        /// If a message is received for this card, fire off the event
        /// </summary>
        /// <param name="e"></param>
        protected override void Input(ValueEventArgs e)
        {
            // Only an enum value of this type raises the event; any other argument type is ignored
            // without notice.
            if(e is EnumValueEventArgs<parentName> newDriveEventArgs)
            {
                SetNewConsoleDriveType?.Invoke(newDriveEventArgs.EnumValue);
            }
        }
    }

    /// <summary>
    /// Creates an Assigner function for a setting that can also be set and shown
    /// from the console commands.
    /// </summary>
    /// <typeparam name="parentName">The enum name</typeparam>
    class PluginEditor<parentName> : EnumGenericFunction<parentName> where parentName : struct
    {
        /// <summary>
        /// The connect processs has been called.
        /// </summary>
        public event EventHandler ConnectProcessExecuted;

        /// <summary>
        /// Create the funciton and add it to the console commands if one is passed through.
        /// </summary>
        /// <param name="name">The name of this function</param>
        /// <param name="defaultPath">The menu legends</param>
        /// <param name="initialData">The first option</param>
        /// <param name="cmdLevel">The command set this function belongs to</param>
        /// <param name="storageClass">The type of storage this function uses</param>
        /// <param name="validValues">Which values are allowable for this function</param>
        public PluginEditor(string name, string[] defaultPath, EnumValueEventArgs<parentName> initialData,
            CmdLevel cmdLevel = null, SettingsStorageClass storageClass = SettingsStorageClass.ShowfileStorage,
            IEnumerable<parentName> validValues = null)
            : base(initialData, validValues)
        {
            // Settings always sit on the CardChassis level at matrix 0 and slot 0, so only the
            // name and path tell them apart.
            SetFunctions(
                new EnumGenericAssignerFunction<parentName>(name, AssignerRegularity.CardChassis, 0, 0, defaultPath, this, DisplayAs.HexadecimalWithOutPrefixOrPad), 
                SettingsFunctionResources.MakeGenericStorage(storageClass, this), 
                new NoGenericGrouping(this));

            //Add the just created function to the command set, if it has one passed through
            cmdLevel?.AddCmd(new Cmd("SET" + name, "Sets the " + name, ToggleProcess,
                new MandatoryArgument("value", "The new value for this setting:\n" + RebuildSolution())));
            // Both commands are added only when a command level is passed; without one the setting
            // can be changed only through the assigner.
            cmdLevel?.AddCmd(new Cmd("SHow" + name, "Shows the " + name, UpdateMenuItem));
        }

        /// <summary>
        /// Raise the ConnectProcessExecuted event.
        /// </summary>
        private void ConnectProcess()
        {
            ConnectProcessExecuted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Fire off the connect event and trace the new value.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Listeners are told first, then the change is traced with the assigner name and the
            // new enum value.
            ConnectProcess();
            SeverityTraces.SystemEventTrace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                                              "Setting \"{0}\" changed to {1}", GenericAssignerFunction.Name, CurrentEnumValue.EnumValue);
        }

        /// <summary>
        /// The rebuild solution which includes a list of all the available enum strings followed by the index at the start.
        /// </summary>
        /// <returns></returns>
        private static string RebuildSolution()
        {
            var rebuildSolutionOutput = new System.Text.StringBuilder();
            // This lists every member of the enum, including any left out of the allowed values,
            // with its integer first, for example "  2 = SafeUnMute".
            foreach (var enumValue in Enum.GetValues(typeof(parentName)))
            {
                rebuildSolutionOutput.AppendFormat("  {0} = {1}\n",Convert.ToInt32(enumValue), enumValue);
            }
            return rebuildSolutionOutput.ToString();
        }

        /// <summary>
        /// Process set commands that toggle this functions driveType.
        /// </summary>
        /// <param name="args"></param>
        private void ToggleProcess(UserArgumentValues args)
        {
            parentName value;
            // The argument is parsed into the enum type; if parsing fails the value stays
            // unchanged and only a console message is written.
            if (args.GetEnumValueForArgument("value",out value))
            {
                // The second argument is passed as false for changes made from the command line.
                SetValue(new EnumValueEventArgs<parentName>(value), false);
            }
            else
            {
                Console.WriteLine("No valid new value specified for this setting");
            }            
        }

        /// <summary>
        /// Used in the acknowledge command that prints out all the potential values for this variable.
        /// It also displays the current value of the function.
        /// </summary>
        /// <param name="args"></param>
        private void UpdateMenuItem(UserArgumentValues args)
        {
            // This walks every enum member and marks the current value, so one line carries "<--
            // Current value" when the current value is a named member.
            foreach (var enumValue in Enum.GetValues(typeof(parentName)))
            {
                Console.WriteLine("{0}: {1}{2}", Convert.ToInt32(enumValue), enumValue,
                                  enumValue.Equals(CurrentEnumValue.EnumValue) ? " <-- Current value" : string.Empty);
            }
        }
    }

}
