/*
 * Builds one Routing command level that holds the routing console commands, and exports it through
 * MEF as an ICommand. The level is filled once in the constructor. AddToLevel then attaches the
 * whole level under the caller's main level, so each routing command sits beneath Routing rather
 * than at the top.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    // Class that encapsulates all routing commands available from the command line at runtime.
    [Export(typeof(ICommand))]
    internal sealed class ProcessOptions : ICommand
    {
        #region Public instance constructors

        /// <summary>
        /// Each command instance is created only to read its Cmd, and the Cmd's callback delegate
        /// keeps that instance reachable afterwards.
        /// </summary>
        public ProcessOptions()
        {
            routingLevel = new CmdLevel("Routing", "Routing commands");

            routingLevel.AddCmd(new BitmapConverter().Cmd);
            routingLevel.AddCmd(new PartitionCollection().Cmd);
            routingLevel.AddCmd(new DockingPaneSerializer().Cmd);
            routingLevel.AddCmd(new ImageContext().Cmd);
            routingLevel.AddCmd(new RegistryCollection().Cmd);
            routingLevel.AddCmd(new VectorConverter().Cmd);
            routingLevel.AddCmd(new PageToken().Cmd);
            routingLevel.AddCmd(new NodeStack().Cmd);
            routingLevel.AddCmd(new ResourceDesigner().Cmd);
            routingLevel.AddCmd(new ContextToken().Cmd);
            routingLevel.AddCmd(new LineInvoker().Cmd);
            routingLevel.AddCmd(new StreamSite().Cmd);
            routingLevel.AddCmd(new PartitionType().Cmd);
            routingLevel.AddCmd(new VectorStream().Cmd);
            routingLevel.AddCmd(new PackageToken().Cmd);
            // Sixteen commands are registered, and a new command class appears on the console only
            // once it is added to this list.
            routingLevel.AddCmd(new PackageStack().Cmd);
        }

        #endregion

        #region Class fields

        // Command level that provides the console interface to the Dante routing API from the command line.
        private readonly CmdLevel routingLevel;

        #endregion

        #region ICommand implementation

        void ICommand.AddToLevel(CmdLevel mainLevel)
        {
            // The level object itself is added, not its individual commands, which is what nests
            // them under the Routing keyword.
            mainLevel.AddCmd(routingLevel);
        }

        #endregion
    }
}
