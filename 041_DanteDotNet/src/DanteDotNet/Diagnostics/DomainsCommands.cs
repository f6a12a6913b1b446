/*
 * Builds one "Domains" command level per instance, holding the disconnect command and a fixed set
 * of converter commands. The class is exported through MEF as an ICommand, so a composing host can
 * attach the whole level beneath a parent level through AddToLevel.
 */
using System.ComponentModel.Composition;
using CmdLevel = PRIRORA.CmdInterp.CmdLevel;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(PRIRORA.DanteDotNet.Diagnostics.ICommand))]
    internal sealed class DomainsCommands : global::PRIRORA.DanteDotNet.Diagnostics.ICommand
    {
        private readonly CmdLevel domainsLevel;

        public DomainsCommands()
        {
            // Each command object is created only to read its Cmd. Commands are registered in the
            // order of these AddCmd calls.
            domainsLevel = new CmdLevel("Domains", "Domains commands");
            domainsLevel.AddCmd(new DisconnectCommand().Cmd);
            domainsLevel.AddCmd(new EditorConverterDriveConverter().Cmd);
            domainsLevel.AddCmd(new ResourceListDriveConverter().Cmd);
            domainsLevel.AddCmd(new DirectorySetDriveConverter().Cmd);
            domainsLevel.AddCmd(new PageDesignerDriveConverter().Cmd);
            domainsLevel.AddCmd(new DomainDesignerDriveConverter().Cmd);
            domainsLevel.AddCmd(new ProjectInfoDriveConverter().Cmd);
            domainsLevel.AddCmd(new QueueCollectionDriveConverter().Cmd);
            domainsLevel.AddCmd(new MenuItemQueueDriveConverter().Cmd);
            domainsLevel.AddCmd(new PackageStreamDriveConverter().Cmd);
            domainsLevel.AddCmd(new EmulatorDictionaryDriveConverter().Cmd);
        }

        public void AddToLevel(CmdLevel level)
        {
            // The same prebuilt level object is added on every call, so two parents given this
            // instance share one level rather than separate copies.
            level.AddCmd(domainsLevel);
        }
    }
}
