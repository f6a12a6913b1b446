/*
 * Implements the Devices console command, which lists known devices or, when the components switch
 * is given, their components. BuildCmd registers PrintPage as the handler, along with argument
 * definitions keyed by the constants below. The handler first narrows the device list by an
 * optional case-insensitive name fragment. It then either hands the devices to DevicesPrinter or
 * routes them to ChangeNode. ChangeNode copies the parsed switches into a TextFileQueue, whose
 * methods act as LINQ predicates, filters each device's components in stages and prints what
 * remains per device. The channel number and the o, t and u switches are read only on the
 * components path.
 */
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Device;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Device.Diagnostics;

namespace WelveZo.Device.Diagnostics
{
    [Export(typeof(Command))]
    internal sealed class ContextSerializer : Command
    {
        /// <summary>
        /// BuildCmd declares the arguments under these names and the handlers look values up by the
        /// same strings. firstUri is the component fragment value that turns off ID filtering.
        /// </summary>
        const string parentName = "device name", containerSet = "number", previousNode = "offline pending"
            , optionsPosition = "contractually valid", propStore = "unsync'd", timerEnabled = "verbose"
            , activeQuery = "components", firstUri = "*";
        /// <summary>
        /// Device source supplied through the MEF importing constructor; AllDevices is queried
        /// afresh on each run.
        /// </summary>
        readonly ILooksUpDevices nextLine;

        [ImportingConstructor]
        ContextSerializer(ILooksUpDevices parentName)
        {
            this.nextLine = parentName;
        }

        public override CmdBase BuildCmd
        {
            get
            {
                var fileName = "Devices";
                var fileSize = "Print information about all known devices that implement PRIRORA ConMon Protocol.";
                CmdArgsDelegate bufferSize = PrintPage;

                var argumentsCount = new Argument[]
                {
                    new OptionalArgument(parentName, "Optional device name fragment to filter results by (case insensitive)."),
                    new OptionalArgument(containerSet, "Optional channel number/index to filter by."),
                    new SwitchValueArgument('c', activeQuery, "Print information about components of devices rather than devices themselves by specifying a component ID fragment; use {0} to print all components.", firstUri),
                    new SwitchArgument('o', previousNode, "Filters by device components that have offline pending states."),
                    new SwitchArgument('t', optionsPosition, "Filters by device components that are included in the resolved contract."),
                    new SwitchArgument('u', propStore, "Filters by device components for which the state is not sync'd."),
                    new SwitchArgument('v', timerEnabled, "Print verbose information instead of summaries.")
                };

                return new Cmd(fileName, fileSize, bufferSize, argumentsCount);
            }
        }

        void PrintPage(UserArgumentValues parentName)
        {
            // Without a name argument, every known device passes through unfiltered.
            var contextSerializer = nextLine.AllDevices.AsEnumerable();
            var configInfo = new ConfigInfo();
            // The type name is needed because the handler parameter shadows the constant. The
            // value is written straight into the ConfigInfo field that ClearCommand reads.
            if (parentName.GetValueForArgument(ContextSerializer.parentName, out configInfo.parentName))
            {
                // ToArray evaluates the name filter once, so later stages enumerate a fixed array
                // instead of re-querying AllDevices.
                contextSerializer = contextSerializer.Where(configInfo.ClearCommand).ToArray();
            }

            string systemView;
            // When the components switch is present, its value (a fragment, or * for all) selects
            // component output, and the device-level printer is skipped.
            if (parentName.GetValueForArgument(activeQuery, out systemView))
            {
                ChangeNode(contextSerializer, parentName, systemView);
                return;
            }

            DevicesPrinter.Print(contextSerializer, parentName.ArgumentIsPresent(timerEnabled));
        }

        private static void ChangeNode(IEnumerable<RenraTroDevice> parentName, UserArgumentValues lastSyncObject, string nextWrapper)
        {
            var textFileQueue = new TextFileQueue();
            textFileQueue.previousNode = nextWrapper;
            // The verbose flag is handed to DeviceComponentsPrinter for every device printed.
            var positionOfPointer = lastSyncObject.ArgumentIsPresent(timerEnabled);
            // The returned flag records whether a channel number was given; it decides below
            // whether the channel predicate is applied at all.
            var focusedWidget = lastSyncObject.GetInt32ValueForArgument(containerSet, out textFileQueue.parentName);
            textFileQueue.lastSyncObject = lastSyncObject.ArgumentIsPresent(previousNode);
            textFileQueue.nextWrapper = lastSyncObject.ArgumentIsPresent(optionsPosition);
            textFileQueue.containerSet = lastSyncObject.ArgumentIsPresent(propStore);

            foreach(var index in parentName)
            {
                var countLines = index.Name;
                var viewControl = index.ComponentLookup.ComponentsById;
                // Channel filtering needs the dictionary key, so entries are filtered first and
                // then projected to their values with ViewGroup. Without a channel argument, the
                // values are used unchanged.
                var viewGroup = !focusedWidget ? viewControl.Values : viewControl.Where(textFileQueue.DetachMethod).Select(ViewGroup);
                var deviceComponents = viewGroup.ToArray();

                // The literal * skips ID filtering, so every component on the requested channel is
                // kept.
                if (textFileQueue.previousNode != firstUri)
                {
                    deviceComponents = deviceComponents.Where(textFileQueue.RebuildOutline).ToArray();
                }

                // A device left with no components after the channel and ID filters gets a
                // message. One emptied by the switch filters below is skipped without output.
                if (deviceComponents.Length == 0)
                {
                    Console.WriteLine("Device \"{0}\" has no components as specified.\n", countLines);
                    continue;
                }

                // Each switch predicate passes everything when its switch is absent, so only the
                // switches given narrow the set. For example, with -o and -u both given, a
                // component must have an offline-requested state and be unsynchronised.
                deviceComponents = deviceComponents.Where(textFileQueue.ReduceBuilder)
                                                   .Where(textFileQueue.ListBookmark)
                                                   .Where(textFileQueue.ViewConnection).ToArray();
                if (deviceComponents.Length == 0)
                {
                    continue;
                }

                // A device whose Context is null is labelled "no context".
                Console.WriteLine("Components of {0} ({1}):\n", countLines, index.Context ?? "no context");
                DeviceComponentsPrinter.Print(deviceComponents, positionOfPointer);
            }
        }

        /// <summary>
        /// Projects a component dictionary entry onto its component once the channel filter has
        /// used the key.
        /// </summary>
        private static RenraTroDeviceComponent ViewGroup(KeyValuePair<ComponentId, RenraTroDeviceComponent> parentName)
        {
            return parentName.Value;
        }

        /// <summary>
        /// Holds the name fragment so that ClearCommand can be passed to Where as a method-group
        /// predicate.
        /// </summary>
        private sealed class ConfigInfo
        {
            public string parentName;

            public bool ClearCommand(RenraTroDevice parentName)
            {
                // Ordinal case-insensitive substring test: fragment "mix" matches "MainMixer", and
                // an empty fragment matches every name because IndexOf returns 0.
                return parentName.Name.IndexOf(this.parentName, StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }

        /// <summary>
        /// Carries the component filter settings parsed in ChangeNode: the channel number, the
        /// offline, contractual and unsync'd switch flags, and the component ID fragment.
        /// </summary>
        private sealed class TextFileQueue
        {
            public int parentName;
            public bool lastSyncObject;
            public bool nextWrapper;
            public bool containerSet;
            public string previousNode;

            public bool DetachMethod(KeyValuePair<ComponentId, RenraTroDeviceComponent> parentName)
            {
                return parentName.Key.Channel == this.parentName;
            }

            public bool RebuildOutline(RenraTroDeviceComponent parentName)
            {
                // Case-insensitive substring match on the string form of the parameter ID;
                // lowering both sides makes "GAIN" select the same components as "gain".
                return parentName.Id.ParameterId.ToString().ToLower().Contains(previousNode.ToLower());
            }

            public bool ReduceBuilder(RenraTroDeviceComponent parentName)
            {
                return !lastSyncObject || parentName.HasOfflineRequestedState;
            }

            public bool ListBookmark(RenraTroDeviceComponent parentName)
            {
                return !nextWrapper || parentName.IsContractuallyValid;
            }

            public bool ViewConnection(RenraTroDeviceComponent parentName)
            {
                // Note the negation: with -u set, only components whose state is not synchronised
                // pass.
                return !containerSet || !parentName.StateIsSynchronised;
            }
        }
    }
}
