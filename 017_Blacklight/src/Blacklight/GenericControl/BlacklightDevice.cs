/*
 * Exposes Blacklight port state and configuration to the operator. DetectedBlacklightDeviceType
 * pushes a port driver's detected device type to displays: once when it is built, and again on
 * each change event. The three command classes register console commands on a CmdInterp.CmdLevel
 * when they are constructed. The commands list the valid port modes, list each controller's
 * configured mode, and set one controller's configured mode by its position in the controller
 * sequence. Each command handler wraps its work in a try/catch, so a failure prints one console
 * line and does not propagate into the command interpreter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using CmdInterp = PRIRORA.CmdInterp;


namespace Blacklight.GenericControl
{
    /// <summary>
    /// An output-only function that mirrors the driver's detected device type. It keeps no value of
    /// its own and forwards the current value on every update.
    /// </summary>
    internal class DetectedBlacklightDeviceType : OutputOnlyAssignerFunction
    {
        private readonly BlacklightPortDriver portDriver;

        public DetectedBlacklightDeviceType(FunctionId functionId, BlacklightPortDriver portDriver)
            : base(functionId, DisplayAs.Enum, null)
        {
            this.portDriver = portDriver;
            // The driver now holds a reference to this object through the event handler, so the
            // function receives updates for as long as the driver raises the event.
            portDriver.DetectedDeviceTypeChanged += OnDetectedDeviceTypeChanged;
            // Sends the current value right away, so displays show the detected type before any
            // change event has fired.
            UpdateAssigners();
        }

        private void OnDetectedDeviceTypeChanged(object sender, EventArgs e)
        {
            UpdateAssigners();
        }

        private void UpdateAssigners()
        {
            // The enum is sent as its integer value, which the base turns back into an enum
            // display because it was built with DisplayAs.Enum.
            var values = new IntValueEventArgs((int) portDriver.DetectedDeviceType);
            SendToDisplays(values);
        }
    }

    internal class ListBlacklightPortModesCommand
    {
        public ListBlacklightPortModesCommand(CmdInterp.CmdLevel parent)
        {
            // The command takes no arguments, so its handler ignores the argument values it
            // receives.
            parent.AddCmd(new CmdInterp.Cmd("LiSt Modes", "List all entries of enum BlacklightPortMode.",
                OnListBlacklightPortModeEnums));
        }

        private static void OnListBlacklightPortModeEnums(CmdInterp.UserArgumentValues activeArguments)
        {
            try {
                ListBlacklightPortModeEnums(activeArguments);
            }
            catch (Exception ex) {
                Console.WriteLine("Encountered an error listing all entries of enum BlacklightPortMode.: {0}", ex.Message);
            }
        }

        public static void ListBlacklightPortModeEnums(CmdInterp.UserArgumentValues userArgumentValues)
        {
            DisplayBlacklightPortModeEnums();
        }

        public static void DisplayBlacklightPortModeEnums()
        {
            // The text comes from the helper's list of valid configured modes, which is the same
            // source SetBlacklightPortModeCommand validates against, so the listed modes match
            // what "Set" accepts.
            Console.WriteLine(string.Format("BlacklightPortMode enum entries: {0}", BlacklightPortModeHelper.DisplayValidConfiguredModes()));
        }
    }

    internal class ListBlacklightPortConfigurationCommand
    {
        /// <summary>
        /// Index positions in this sequence are the port indices shown by "LiSt" and expected by
        /// "Set". Both commands enumerate it in the same order.
        /// </summary>
        private readonly IEnumerable<BlacklightPortControllerBase> portControllers;

        public ListBlacklightPortConfigurationCommand(CmdInterp.CmdLevel parent, IEnumerable<BlacklightPortControllerBase> portControllers)
        {
            this.portControllers = portControllers;
            parent.AddCmd(new CmdInterp.Cmd("LiSt", "List the Configured BlacklightPortMode for all blacklight ports.",
                OnListConfiguration));
        }

        private void OnListConfiguration(CmdInterp.UserArgumentValues activeArguments)
        {
            try {
                ListConfiguration(activeArguments);
            }
            catch (Exception ex) {
                Console.WriteLine("Encountered an error listing configuration of blacklight drivers' configured BlacklightPortMode.: {0}", ex.Message);
            }
        }

        public void ListConfiguration(CmdInterp.UserArgumentValues userArgumentValues)
        {
            // Indices are assigned in enumeration order starting at 0. For example, three
            // controllers give keys 0, 1 and 2.
            int index = 0;
            Dictionary<int, BlacklightPortMode> portIndexToConfiguredMode = new Dictionary<int, BlacklightPortMode>();
            foreach (BlacklightPortControllerBase portController in portControllers) {
                BlacklightPortMode candidateMode = portController.BlacklightPortDriver.ConfiguredBlacklightPortModeProvider.BlacklightPortMode;
                // Add cannot meet a duplicate key here, because index grows by one per controller.
                portIndexToConfiguredMode.Add(index++, candidateMode);
            }
            ListConfiguration(portIndexToConfiguredMode);
        }

        /// <summary>
        /// Prints one line per entry. An empty dictionary prints nothing.
        /// </summary>
        public void ListConfiguration(Dictionary<int, BlacklightPortMode> blacklightPortModeEntryList) {
            foreach (int blacklightPortIndex in blacklightPortModeEntryList.Keys) {
                BlacklightPortMode candidateMode = blacklightPortModeEntryList[blacklightPortIndex];
                Console.WriteLine(string.Format("BlacklightPortController at index {0} has Configured BlacklightPortMode: {1}", blacklightPortIndex, candidateMode));
            }
        }
    }

    internal class SetBlacklightPortModeCommand
    {
        private readonly IEnumerable<BlacklightPortControllerBase> portControllers;

        public SetBlacklightPortModeCommand(CmdInterp.CmdLevel parent, IEnumerable<BlacklightPortControllerBase> portControllers)
        {
            this.portControllers = portControllers;
            // The valid-mode text is captured once, at construction, into the argument help. Later
            // changes to the valid set do not change the help text.
            string availableModes = BlacklightPortModeHelper.DisplayValidConfiguredModes();

            var arguments = new CmdInterp.Argument[]
            {
                new CmdInterp.MandatoryArgument("index", "BlacklightPortController index in collection of all available BlacklightPortControllers."),
                new CmdInterp.MandatoryArgument("mode", string.Format("Configured BlacklightPortMode to set from one of the following valid BlacklightPortModes: {0}.", availableModes))
            };
            parent.AddCmd(new CmdInterp.Cmd("Set", "Set the Configured BlacklightPortMode for the BlacklightPortController at specified index.", OnSetConfiguredBlacklightPortMode, arguments));
        }

        private void OnSetConfiguredBlacklightPortMode(CmdInterp.UserArgumentValues activeArguments)
        {
            try {
                SetConfiguredBlacklightPortMode(activeArguments);
            }
            catch (Exception ex) {
                Console.WriteLine("Encountered an error setting Configured BlacklightPortMode: {0}", ex.Message);
            }
        }

        public void SetConfiguredBlacklightPortMode(CmdInterp.UserArgumentValues userArgumentValues)
        {
            int index;
            // The return values of these lookups are not checked. The arguments are declared
            // mandatory, and any exception raised here is caught and printed by
            // OnSetConfiguredBlacklightPortMode.
            userArgumentValues.GetInt32ValueForArgument("index", out index);
            BlacklightPortMode desiredMode;
            userArgumentValues.GetEnumValueForArgument("mode", out desiredMode);
            // The controller is resolved before the mode is checked, so a bad index is reported
            // even when the mode is also invalid.
            BlacklightPortControllerBase portController = GetBlacklightPortController(index);
            if (portController == null) {
                return;
            }

            if (!BlacklightPortModeHelper.ValidConfiguredModes().Contains(desiredMode)) {
                Console.WriteLine(string.Format("BlacklightPortMode: {0} is not currently valid.", desiredMode));
                return;
            }

            // Assigning the provider's property is the only state change this command makes. The
            // confirmation line prints only after the assignment succeeds.
            portController.BlacklightPortDriver.ConfiguredBlacklightPortModeProvider.BlacklightPortMode = desiredMode;
            Console.WriteLine(string.Format("Updating BlacklightPortController at index {0} to BlacklightPortMode.{1}", index, desiredMode));
        }

        private BlacklightPortControllerBase GetBlacklightPortController(int index)
        {
            BlacklightPortControllerBase candidateBlacklightPortController;
            try {
                // ElementAt walks the sequence up to the position and throws
                // ArgumentOutOfRangeException when the index is negative or at least the element
                // count. For example, index 2 with two controllers lands in the catch below.
                candidateBlacklightPortController = portControllers.ElementAt(index);
            }
            catch (ArgumentOutOfRangeException) {
                candidateBlacklightPortController = null;
                Console.WriteLine(string.Format("BlacklightPortController at index {0} does not exist.", index));
            }

            return candidateBlacklightPortController;
        }
    }
}
