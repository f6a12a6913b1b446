/*
 * Groups the routing commands under one "Routing" level. The class is exported through MEF as an
 * ICommand, so a host can discover it and call AddToLevel to attach that level to its own.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(ICommand))]
    internal sealed class StreamTree : ICommand
    {
        public StreamTree()
        {
            // The level is filled once, in the constructor, and commands are added in the order
            // written here.
            commandLevel = new CmdLevel("Routing", "Routing commands");

            commandLevel.AddCmd(new MenuHelper().Cmd);
            commandLevel.AddCmd(new ReferenceHelper().Cmd);
            commandLevel.AddCmd(new DriveHelper().Cmd);
            commandLevel.AddCmd(new AspectToken().Cmd);
            commandLevel.AddCmd(new DatabaseManager().Cmd);
            commandLevel.AddCmd(new PageDictionary().Cmd);
            commandLevel.AddCmd(new VectorEventArgs().Cmd);
            commandLevel.AddCmd(new EditorEventArgs().Cmd);
            commandLevel.AddCmd(new SolutionEditor().Cmd);
            commandLevel.AddCmd(new ContextResolver().Cmd);
            commandLevel.AddCmd(new EditorSite().Cmd);
            commandLevel.AddCmd(new FunctionProvider().Cmd);
            commandLevel.AddCmd(new FunctionStream().Cmd);
        }

        void ICommand.AddToLevel(CmdLevel level)
        {
            level.AddCmd(commandLevel);
        }

        private readonly CmdLevel commandLevel;
    }
}
