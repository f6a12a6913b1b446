/*
 * Builds a "Routing" command level holding seventeen sub-commands and attaches it to a top-level
 * command level on request. The Export attribute offers the class as an ICommand to MEF
 * composition. The constructor fills the level completely, so by the time AddToLevel runs, every
 * sub-command is already present.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Routing command level.
    /// </summary>
    [Export(typeof(ICommand))]
    internal sealed class TeltanexFactory : ICommand
    {
        #region Private Data

        /// <summary>
        /// Routing command level.
        /// </summary>
        private readonly CmdLevel routingLevel;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TeltanexFactory"/> class.
        /// </summary>
        public TeltanexFactory()
        {
            // Each sub-command object is created here and only its Cmd is kept. A new
            // TeltanexFactory therefore builds its own fresh set of command instances.
            this.routingLevel = new CmdLevel("Routing", "Routing commands");
            routingLevel.AddCmd(new LineDictionary().Cmd);
            routingLevel.AddCmd(new ControlService().Cmd);
            routingLevel.AddCmd(new SolutionScope().Cmd);
            routingLevel.AddCmd(new PageDictionary().Cmd);
            routingLevel.AddCmd(new SolutionAttribute().Cmd);
            routingLevel.AddCmd(new DeploymentType().Cmd);
            routingLevel.AddCmd(new PageHelper().Cmd);
            routingLevel.AddCmd(new RegistryList().Cmd);
            routingLevel.AddCmd(new ContextEventArgs().Cmd);
            routingLevel.AddCmd(new WindowConverter().Cmd);
            routingLevel.AddCmd(new ActivityCollection().Cmd);
            routingLevel.AddCmd(new ControlDesigner().Cmd);
            routingLevel.AddCmd(new MenuItemType().Cmd);
            routingLevel.AddCmd(new OutlineTree().Cmd);
            routingLevel.AddCmd(new FileLoader().Cmd);
            routingLevel.AddCmd(new StoreList().Cmd);
            routingLevel.AddCmd(new TextFileToken().Cmd);
        }

        #endregion

        #region Implementation of ICommand

        /// <summary>
        /// Add command level to the top-level command level.
        /// </summary>
        void ICommand.AddToLevel(CmdLevel topLevel)
        {
            // The whole routing level is added as a single entry, so its sub-commands are reached
            // through "Routing" rather than sitting directly at the top level.
            topLevel.AddCmd(routingLevel);
        }

        #endregion
    }
}
