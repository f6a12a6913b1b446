/*
 * Groups the ConMon diagnostic commands under one "Conmon" command level. As a MEF-exported
 * ICommand, it attaches that level to whatever parent level AddToLevel receives. The constructor
 * builds the level once, so each listed command's Cmd property is read only at construction.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(ICommand))]
    class ConMonCommandLevel : ICommand
    {
        /// <summary>
        /// Filled in the constructor and passed by reference on every AddToLevel call, so adding it
        /// to two parents puts the same level object under both.
        /// </summary>
        readonly CmdLevel conMonLevel;


        ConMonCommandLevel()
        {
            conMonLevel = new CmdLevel("Conmon", "ConMon commands");
            conMonLevel.AddCmd(new ConMonStateCommand().Cmd);
            conMonLevel.AddCmd(new ControlMessageTimeoutCommand().Cmd);
            conMonLevel.AddCmd(new DiagSummaryThreadCommand().Cmd);
            conMonLevel.AddCmd(new ManagerCommand().Cmd);
            conMonLevel.AddCmd(new PluginLoaderSymbolSite().Cmd);
            conMonLevel.AddCmd(new StoreEditorSymbolSite().Cmd);
            conMonLevel.AddCmd(new ProfilerCommand().Cmd);
            conMonLevel.AddCmd(new PartitionFactorySymbolSite().Cmd);
            conMonLevel.AddCmd(new FunctionScopeSymbolSite().Cmd);
            conMonLevel.AddCmd(new ClientLayoutSymbolSite().Cmd);
            conMonLevel.AddCmd(new FileTypeSymbolSite().Cmd);
        }

        void ICommand.AddToLevel(CmdLevel level)
        {
            level.AddCmd(conMonLevel);
        }
    }
}
