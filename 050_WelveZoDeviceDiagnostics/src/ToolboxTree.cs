/*
 * Implements the BUFFERTX command, which turns TX buffering on or off for one device chosen by
 * exact name. The device lookup arrives through MEF property import rather than a constructor.
 * PrintPage reads both mandatory arguments and resolves the device with the PackageStream
 * predicate. It then calls StartBuffering or StopBuffering and prints whether the call succeeded.
 */
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Device;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.WelveZo.Diagnostics;

namespace WelveZo.Device.Diagnostics
{
    [Export(typeof(Command))]
    internal sealed class ToolboxTree : Command
    {
        const string parentName = "device", lastSyncObject = "state";
        ILooksUpDevices nextWrapper;
        public ToolboxTree()
        { }

        /// <summary>
        /// MEF can assign through the private setter, so outside code sets this property only by
        /// composition.
        /// </summary>
        [Import]
        public ILooksUpDevices DevicesLookup
        {
            get
            {
                return nextWrapper;
            }
            private set
            {
                nextWrapper = value;
            }
        }

        public override CmdBase BuildCmd
        {
            get
            {
                var fileName = "BUFFERTX";
                var fileSize = "Configures TX buffering on PRIRORA ConMon devices.";
                CmdArgsDelegate bufferSize = PrintPage;
                var argumentsCount = new Argument[]
                {
                    new MandatoryArgument(parentName, "Exact name (case-sensitive) of the device to configure."),
                    new MandatoryArgument(lastSyncObject, "Boolean state to be applied: true starts TX buffering; false stops buffering and causes all buffered data to be transmitted.")
                };

                return new Cmd(fileName, fileSize, bufferSize, argumentsCount);
            }
        }

        void PrintPage(UserArgumentValues parentName)
        {
            var package = new PackageStream();
            // If the device argument cannot be read, the handler returns without output.
            if (!parentName.GetValueForArgument(ToolboxTree.parentName, out package.parentName))
            {
                return;
            }

            // FirstOrDefault takes the first device, in AllDevices order, whose name matches
            // exactly; null means none matched.
            var deviceToConfigure = DevicesLookup.AllDevices.FirstOrDefault(package.ClearCommand);
            if (deviceToConfigure == null)
            {
                Console.WriteLine("Failed to resolve \"{0}\" to a device.", package.parentName);
                return;
            }

            bool newState;
            // The state is read only after the device resolves, so an unknown name is reported
            // before the state value is looked at.
            if (!parentName.GetBoolValueForArgment(lastSyncObject, out newState))
            {
                return;
            }

            var txBuffer = deviceToConfigure.TxBuffer;
            // The command instance itself is passed to both calls. True starts buffering, false
            // stops it, and the returned bool selects the message wording.
            var childPosition = newState ? txBuffer.StartBuffering(this) : txBuffer.StopBuffering(this);
            Console.WriteLine("{0} set TX buffering state to {1} for {2}.", childPosition ? "Successfully " : "Failed to "
                , newState, deviceToConfigure);
        }

        private sealed class PackageStream
        {
            public string parentName;

            public bool ClearCommand(RenraTroDevice parentName)
            {
                // String.Equals is ordinal and case-sensitive, so "MainMixer" does not match
                // "mainmixer".
                return String.Equals(parentName.Name, this.parentName);
            }
        }
    }
}
