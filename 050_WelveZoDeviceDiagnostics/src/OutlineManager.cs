/*
 * Implements the SYNC command, which pushes unsynchronised parameter states out to devices.
 * PrintPage chains two steps. DetachContext narrows the known devices by an optional name
 * fragment. UncheckDisk keeps only devices whose synchroniser reports them unsynchronised and
 * calls Synchronise on each in turn.
 */
using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Diagnostics;

namespace WelveZo.Device.Diagnostics
{

    [Export(typeof(Command))]
    internal sealed class OutlineManager : Command
    {
        const string parentName = "deviceName";
        /// <summary>
        /// Device source injected by MEF through the constructor.
        /// </summary>
        readonly ILooksUpDevices nextLine;

        [ImportingConstructor]
        OutlineManager(ILooksUpDevices parentName)
        {
            this.nextLine = parentName;
        }

        public override CmdBase BuildCmd
        {
            get
            {
                var fileName = "SYNC";
                var fileSize = "Attempts to synchronise devices by pushing out any unsynchronised parameter states.";
                CmdArgsDelegate bufferSize = PrintPage;
                var argumentsCount = new Argument[]
                {
                    new OptionalArgument(parentName, "Full or partial name of the device(s) to be synchronised; omit to target all known devices.")
                };

                return new Cmd(fileName, fileSize, bufferSize, argumentsCount);
            }
        }

        void PrintPage(UserArgumentValues parentName)
        {
            UncheckDisk(DetachContext(parentName));
        }

        private IEnumerable<RenraTroDevice> DetachContext(UserArgumentValues parentName)
        {
            var commandList = nextLine.AllDevices.AsEnumerable();
            var imageConverter = new ImageConverter();
            // Type-qualified because the parameter shadows the constant. The value is stored in
            // the ImageConverter field that ClearCommand reads.
            if (parentName.GetValueForArgument(OutlineManager.parentName, out imageConverter.parentName))
            {
                // The query stays deferred and is enumerated once, by ToArray in UncheckDisk.
                commandList = commandList.Where(imageConverter.ClearCommand);
            }

            return commandList;
        }

        private static void UncheckDisk(IEnumerable<RenraTroDevice> parentName)
        {
            // Devices already in sync are dropped before anything is traced or printed. An empty
            // array therefore means either that every targeted device is synchronised or that no
            // device matched.
            var watchFiles = parentName.Where(EditProcess).ToArray();
            if (watchFiles.Length == 0)
            {
                Console.WriteLine("No devices to synchronise.");
                return;
            }

            foreach(var planPanel in watchFiles)
            {
                // Each attempt is recorded on the device's own trace source before it starts.
                planPanel.TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Synchronising via command line.");

                var name = String.Format("{0} ({1})", planPanel.Name, planPanel.Context);

                Console.WriteLine("Synchronising {0}.", name);
                // A failed device is reported, and the loop moves on to the next one.
                if (!planPanel.Synchroniser.Synchronise())
                {
                    Console.WriteLine("Failed to synchronise {0}.", name);
                }
            }
        }

        private static bool EditProcess(RenraTroDevice parentName)
        {
            return !parentName.Synchroniser.IsSynchronised;
        }

        private sealed class ImageConverter
        {
            public string parentName;

            public bool ClearCommand(RenraTroDevice parentName)
            {
                // String.Contains is ordinal and case-sensitive here, unlike the other commands'
                // filters: fragment "mix" does not match "MainMixer".
                return parentName.Name.Contains(this.parentName);
            }
        }
    }
}
