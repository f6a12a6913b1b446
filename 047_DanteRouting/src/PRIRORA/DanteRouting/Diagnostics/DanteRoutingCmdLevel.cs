/*
 * Builds a "DanteRouting" command level and registers it with the global interpreter singleton.
 * Once MEF has satisfied this part's imports, the command of every imported ICommand is added
 * under that level. The static constructor runs before the instance is used, so the level already
 * exists and is registered when HandleImportsSatisfied adds commands to it.
 */
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.DanteRouting.Diagnostics
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Local")]
    internal sealed class DanteRoutingCmdLevel
        : InitComponentImporter<ICommand>, IServerBootstrapComponent
    {
        #region Private Static Fields

        /// <summary>
        /// Static, so the one registered level is shared by every instance of this class.
        /// </summary>
        private static readonly CmdLevel cmdLevel;

        #endregion
        #region Constructors

        static DanteRoutingCmdLevel()
        {
            cmdLevel = new CmdLevel("DanteRouting",
                                    "Commands relating to types in the DanteRouting namespace.");
            Singleton<Interp>.Instance.AddCmd(cmdLevel);
        }

        #endregion
        #region Initialisation Methods

        /// <summary>
        /// Reads each import's Cmd once. For the commands in this assembly, that property builds a
        /// fresh Cmd object on every read.
        /// </summary>
        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();
            foreach (ICommand cmdProvider in Components)
                cmdLevel.AddCmd(cmdProvider.Cmd);
        }

        #endregion
    }
}
