/*
 * Groups the subscription commands under one "SUBscriptions" command level. The constructor builds
 * the level once and registers each command's Cmd in it. The Cmd property then returns that same
 * level, so the set of subcommands is fixed at construction.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet.Diagnostics.ConMon;

    /// <summary>
    /// Configured Channel Subscriptions (ConfiguredSubscriptions) Commands
    /// </summary>
    internal sealed class SubscriptionCommands : Command
    {
        #region Operations

        internal SubscriptionCommands() : base()
        {
            cmdLevel = new CmdLevel("SUBscriptions",
                "Commands that configure subscriptions");

            cmdLevel.AddCmd(new AddGlobalSubscription().Cmd);
            cmdLevel.AddCmd(new RemoveGlobalSubscription().Cmd);
            cmdLevel.AddCmd(new PrintClientSubs().Cmd);
            cmdLevel.AddCmd(new AddClientSubscription().Cmd);
            cmdLevel.AddCmd(new AddinToken().Cmd);
        }

        #endregion

        #region Properties

        /// <summary>
        /// This returns the stored level instead of building a new one, unlike the leaf commands
        /// whose Cmd creates a fresh object on each read.
        /// </summary>
        public override CmdBase Cmd
        {
            get { return cmdLevel; }
        }

        #endregion
        #region Fields

        private readonly CmdLevel cmdLevel;

        #endregion

    }
}
