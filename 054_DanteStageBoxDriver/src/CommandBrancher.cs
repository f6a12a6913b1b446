/*
 * Builds the console command scope for stage boxes. ReferenceLayout is exported as a device
 * command, and when imports are satisfied each ICommand its base class holds adds itself to the
 * shared "STAGEbox" scope that BuildCmd returns. DeviceScope is one such command: it registers
 * "SHOWdevices", which writes every device of the shared devices host to the console.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.DanteStageBox.Driver.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib;
using ICommand = PRIRORA.DanteStageBox.Driver.Diagnostics.ICommand;

namespace PRIRORA.DanteStageBox.Driver
{
    [Export(typeof(IDeviceCommand))]
    internal sealed class ReferenceLayout : NodeStreamStubLoader<ICommand>, IDeviceCommand
    {
        private readonly SymbolScope commandLevel = new SymbolScope("STAGEbox", "PRIRORA Network IO Stage Box commands.");

        public ReferenceLayout()
        {
        }

        public ToolbarStream BuildCmd()
        {
            // The same scope instance is returned on every call, so commands added later in
            // HandleImportsSatisfied show up in it.
            return commandLevel;
        }

        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();

            foreach (ICommand command in JoinAndTestStream)
            {
                command.AddToLevel(commandLevel);
            }
        }
    }

    [Export(typeof(ICommand))]
    internal class DeviceScope : ICommand
    {
        #region Constants

        public const string addressPosition = "SHOWdevices";
        public const string currentUserData = "Shows all stage boxes.";

        #endregion

        private readonly ActionCollectionRegistryTree devicesHost;

        /// <summary>
        /// The shared creation policy gives every importer the same DevicesHost, so this command
        /// sees the same device list as the other importers of the host.
        /// </summary>
        [ImportingConstructor]
        // ReSharper disable once SuggestBaseTypeForParameter
        internal DeviceScope([Import(RequiredCreationPolicy = CreationPolicy.Shared)] DevicesHost host)
        {
            devicesHost = host;
        }

        #region ICommand Members

        public void AddToLevel(SymbolScope level)
        {
            level.HideMethod(new TeltanexScope(addressPosition, currentUserData, ShowDevices));
        }

        #endregion

        private void ShowDevices(IconDesigner arguments)
        {
            // Each device is written through its ToString, and with no devices nothing is printed.
            foreach (ContextLayoutRegistryTree device in devicesHost.CheckMenuItem)
            {
                Console.WriteLine(device);
            }
        }
    }
}
