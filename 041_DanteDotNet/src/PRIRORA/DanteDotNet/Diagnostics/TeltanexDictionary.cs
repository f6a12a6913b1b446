/*
 * Exports a MEF ICommand that groups the routing diagnostic commands under one "Routing" command
 * level. The constructor makes one instance of each command class and adds its Cmd to the level.
 * AddToLevel then attaches that prebuilt level to whatever parent the host supplies.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(ICommand))]
    sealed class TeltanexDictionary : ICommand
    {
        private readonly CmdLevel routingDevicesCmdLevel;

        public TeltanexDictionary()
        {
            // The level is built once per instance, so each Cmd getter is read only once here,
            // even though the getters build a new Cmd on each call.
            routingDevicesCmdLevel = new CmdLevel("Routing", "Routing commands");
            // Nineteen commands are added here, in this order.
            routingDevicesCmdLevel.AddCmd(new SolutionService().Cmd);
            routingDevicesCmdLevel.AddCmd(new RegistrySite().Cmd);
            routingDevicesCmdLevel.AddCmd(new OutlineToken().Cmd);
            routingDevicesCmdLevel.AddCmd(new BitmapStack().Cmd);
            routingDevicesCmdLevel.AddCmd(new AddinResolver().Cmd);
            routingDevicesCmdLevel.AddCmd(new PathSettingsDriveConverter().Cmd);
            routingDevicesCmdLevel.AddCmd(new ViewOptionsDriveConverter().Cmd);
            routingDevicesCmdLevel.AddCmd(new CommandListDriveConverter().Cmd);
            routingDevicesCmdLevel.AddCmd(new ToolbarResolverDriveConverter().Cmd);
            routingDevicesCmdLevel.AddCmd(new EmulatorInvokerDriveConverter().Cmd);
            routingDevicesCmdLevel.AddCmd(new ActionStreamDriveConverter().Cmd);
            routingDevicesCmdLevel.AddCmd(new DeviceInvokerDriveConverter().Cmd);
            routingDevicesCmdLevel.AddCmd(new DatabaseServiceDriveConverter().Cmd);
            routingDevicesCmdLevel.AddCmd(new AspectTreeDriveConverter().Cmd);
            routingDevicesCmdLevel.AddCmd(new DockingPaneContextDriveConverter().Cmd);
            routingDevicesCmdLevel.AddCmd(new ActivityDictionaryDriveConverter().Cmd);
            routingDevicesCmdLevel.AddCmd(new AssemblyFactoryDriveConverter().Cmd);
            routingDevicesCmdLevel.AddCmd(new DeploymentSettingsDriveConverter().Cmd);
            routingDevicesCmdLevel.AddCmd(new StoreSettingsDriveConverter().Cmd);
        }

        /// <summary>
        /// This is an explicit interface implementation, so it can only be called through an
        /// ICommand reference.
        /// </summary>
        void ICommand.AddToLevel(CmdLevel parentLevel)
        {
            parentLevel.AddCmd(routingDevicesCmdLevel);
        }
    }
}
