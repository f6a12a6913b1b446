namespace Blacklight.GenericControl
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using PRIRORA.Blacklight.GenericControl.Diagnostics;
    using PRIRORA.CmdInterp;
    using PRIRORA.UtilsLib.Platform.Composition;

    /// <summary>
    /// Adds diagnostics console support.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal class ActivatorDictionary : ServerBootstrapComponent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ActivatorDictionary"/> class using
        /// the supplied <see cref="IProvidesBlacklightCmdLevel"/>.
        /// </summary>
        /// <param name="blacklightCmdLevelProvider">
        /// The <see cref="IProvidesBlacklightCmdLevel"/>.
        /// </param>
        /// <param name="blacklightDiagnostics">
        /// Zero or more <see cref="IBlacklightDiagnostic"/> instances.
        /// </param>
        [ImportingConstructor]
        private ActivatorDictionary(
            [Import]IProvidesBlacklightCmdLevel blacklightCmdLevelProvider,
            [ImportMany]IEnumerable<IBlacklightDiagnostic> blacklightDiagnostics)
        {
            var blacklightCmdLevel = blacklightCmdLevelProvider.CmdLevel;
            // With no diagnostics exported, nothing is added to the command level.
            foreach (var blacklightDiagnostic in blacklightDiagnostics)
            {
                // Each diagnostic's Cmd must already be set, since it is added once at composition
                // time.
                blacklightCmdLevel.AddCmd(blacklightDiagnostic.Cmd);
            }
        }
    }
}
