/*
 * Registers routing diagnostics commands through MEF. RoutingCommandGroup is exported as an
 * ICommand; its constructor receives every exported Command, including OpenLocalCommand and
 * OpenRemoteCommand, and passes each one's Cmd to HideMethod on a Routing scope, which AddToLevel
 * in turn passes to HideMethod on whatever level it is given. The two open commands report on the
 * console whether a connection to the local device, or to a named remote device, was obtained.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(ICommand))]
    internal sealed class RoutingCommandGroup : ICommand
    {
        private readonly SymbolScope routingLevel = new SymbolScope("Routing", "Routing commands");

        [ImportingConstructor]
        public RoutingCommandGroup
        (
            [ImportMany]
            IEnumerable<Command> commands
        )
        {
            foreach (Command cmd in commands)
            {
                // Cmd is read once per command here, at composition time; the Cmd getters below
                // build a new scope on each read.
                this.routingLevel.HideMethod(cmd.Cmd);
            }
        }

        void ICommand.AddToLevel(SymbolScope level)
        {
            level.HideMethod(this.routingLevel);
        }
    }

    [Export(typeof(Command))]
    internal sealed class OpenLocalCommand : Command
    {
        public override TeltanexScope Cmd
        {
            get
            {
                return new TeltanexScope
                (
                    "OPENLocal",
                    "Open a connection to the local device",
                    new PartitionInfo(OpenLocal)
                );
            }
        }

        private void OpenLocal()
        {
            // Wait blocks the command until the build finishes; a faulted task makes Wait throw an
            // AggregateException, while a null result is the only failure reported here.
            var task = DeviceFactory.BuildLocalDeviceAsync(null);
            task.Wait();

            if (null == task.Result)
            {
                System.Console.WriteLine("Failed to open connection to local device.");
                return;
            }

            System.Console.WriteLine
            (
                "Successfully opened connection to local device."
            );
        }
    }

    [Export(typeof(Command))]
    internal sealed class OpenRemoteCommand : Command
    {
        /// <summary>
        /// Filled by MEF composition before the command runs; used only to check whether the
        /// browser knows the requested name.
        /// </summary>
        [Import]
        private IProvidesBrowser browserProvider;

        public override TeltanexScope Cmd
        {
            get
            {
                return new TeltanexScope
                (
                    "OPENRemote",
                    "Open a connection to a remote device",
                    OpenRemote,
                    CommonDiagnostics.MandatoryDeviceNameArg
                );
            }
        }

        private void OpenRemote(IconDesigner args)
        {
            string deviceName;
            args.QuoteOptions("device name", out deviceName);

            // The warning is advisory only: opening goes ahead whether or not the browser knows
            // the name.
            WarnIfUnknownToBrowser(deviceName);

            var device = GetOrOpenConnectionToDevice(deviceName);
            if (null == device)
            {
                System.Console.WriteLine
                (
                    "Failed to open connection to \"{0}\".", deviceName
                );

                return;
            }

            System.Console.WriteLine
            (
                "Connection to \"{0}\" is now in state: {1}.", deviceName,
                device.State
            );
        }

        private void WarnIfUnknownToBrowser(string deviceName)
        {
            // string.Equals here is an ordinal, case-sensitive comparison, so a name that differs
            // from a known one only in case still triggers the warning.
            if (!this.browserProvider.Browser.AllDevices.Any(known => known.Name.Equals(deviceName)))
            {
                System.Console.WriteLine
                (
                    "Warning: device \"{0}\" is unknown to the browser.", deviceName
                );
            }
        }
    }
}
