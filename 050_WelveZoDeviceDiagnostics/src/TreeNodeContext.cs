/*
 * Implements the REVALIDATE command, which asks devices for a bulk status update. PrintPage
 * narrows the known devices by an optional case-insensitive name fragment. For each remaining
 * device, it traces the request and calls Invalidate on the device's state, then calls Validate
 * only if Invalidate succeeded.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;

namespace WelveZo.Device.Diagnostics
{
    [Export(typeof(Command))]
    internal sealed class TreeNodeContext : Command
    {
        const string parentName = "device name";
        /// <summary>
        /// Device source injected by MEF through the constructor and queried on each run.
        /// </summary>
        readonly ILooksUpDevices nextLine;

        [ImportingConstructor]
        TreeNodeContext(ILooksUpDevices parentName)
        {
            this.nextLine = parentName;
        }

        public override CmdBase BuildCmd
        {
            get
            {
                var fileName = "REVALIDATE";
                var fileSize = "Revalidates device(s) by requesting a bulk status update.";
                CmdArgsDelegate bufferSize = PrintPage;
                var argumentsCount = new Argument[]
                {
                    new OptionalArgument(parentName, "Device name fragment to filter results by (case insensitive).")
                };

                return new Cmd(fileName, fileSize, bufferSize, argumentsCount);
            }
        }

        void PrintPage(UserArgumentValues parentName)
        {
            var diagnosticsTree = nextLine.AllDevices.AsEnumerable();
            var dockingPaneQueue = new DockingPaneQueue();
            // Type-qualified because the parameter shadows the constant. Without the argument,
            // every known device is revalidated.
            if (parentName.GetValueForArgument(TreeNodeContext.parentName, out dockingPaneQueue.parentName))
            {
                diagnosticsTree = diagnosticsTree.Where(dockingPaneQueue.ClearCommand).ToArray();
            }

            foreach(var groupWelcome in diagnosticsTree)
            {
                // Logged on the device's trace source before any state call is made.
                groupWelcome.TraceSource.TraceEvent(TraceEventType.Warning, 0, "Revalidating via command line.");
                Console.WriteLine("Revalidating {0}.", groupWelcome);

                var state = groupWelcome.State;
                // Validate runs only after a successful Invalidate. A failure at either step is
                // reported, and the loop continues with the next device.
                if (!state.Invalidate())
                {
                    Console.WriteLine("Failed to invalidate {0}.", groupWelcome);
                }
                else if (!state.Validate())
                {
                    Console.WriteLine("Failed to validate {0}.", groupWelcome);
                }
            }
        }

        private sealed class DockingPaneQueue
        {
            public string parentName;

            public bool ClearCommand(RenraTroDevice parentName)
            {
                // Ordinal case-insensitive substring test; an empty fragment matches every name
                // because IndexOf returns 0.
                return parentName.Name.IndexOf(this.parentName, StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }
    }
}
