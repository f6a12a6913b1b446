/*
 * Builds a "Routing" command level and attaches it beneath a given top-level level. The class is
 * exported as ICommand so the host can find it. The constructor builds the level once, creating
 * each command object and adding its Cmd. AddToLevel then adds that same level instance to
 * whichever top-level level it receives.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(ICommand))]
    internal sealed class RoutingCommands : ICommand
    {
        // Constructors

        public RoutingCommands()
        {
            // The level is built once per instance, so every AddToLevel call adds the same
            // CmdLevel object rather than a fresh one.
            this.routingCommands = CreateRoutingCommands();
        }

        // Methods

        void ICommand.AddToLevel(CmdLevel topLevelCmdLevel)
        {
            topLevelCmdLevel.AddCmd(this.routingCommands);
        }

        private CmdLevel CreateRoutingCommands()
        {
            var item = new CmdLevel("Routing", "Routing commands");

            item.AddCmd(new AssemblyFactory().Cmd);
            item.AddCmd(new ConfigStack().Cmd);
            item.AddCmd(new AddinInfo().Cmd);
            item.AddCmd(new RegistryHelper().Cmd);
            // Each Cmd built from an instance-method delegate, such as this.ResetDevice, keeps its
            // command object reachable after this method returns.
            item.AddCmd(new DeviceSystemResetCommand().Cmd);
            item.AddCmd(new DisplayStatsCommand().Cmd);
            item.AddCmd(new OpenRemoteCommand().Cmd);
            item.AddCmd(new PingCommand().Cmd);
            item.AddCmd(new RenameDeviceCommand().Cmd);
            item.AddCmd(new DomainScopeActivityQueue().Cmd);
            item.AddCmd(new WindowEventArgsActivityQueue().Cmd);
            item.AddCmd(new ProcessProviderActivityQueue().Cmd);
            item.AddCmd(new FormTypeActivityQueue().Cmd);
            item.AddCmd(new DirectoryActivityQueue().Cmd);
            item.AddCmd(new StoreStreamActivityQueue().Cmd);
            item.AddCmd(new PageTableActivityQueue().Cmd);
            item.AddCmd(new FileTypeActivityQueue().Cmd);
            item.AddCmd(new PartitionDictionaryActivityQueue().Cmd);
            item.AddCmd(new ServerSettingsActivityQueue().Cmd);
            return item;
        }

        // Fields

        private readonly CmdLevel routingCommands;
    }
}
