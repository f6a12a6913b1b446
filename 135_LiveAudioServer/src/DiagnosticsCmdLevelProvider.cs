/*
 * Reads the diagnostics command level once, when MEF composes this shared part, and returns that
 * same object through both explicitly implemented interfaces.
 */
namespace LiveAudioServer {
    using PRIRORA.AudioServer.IO;
    using PRIRORA.ConsoleIO;
    using System.ComponentModel.Composition;

    /// <summary>
    ///     Shares the console's diagnostics command level with the BulkIO and Blacklight libraries through MEF exports.
    /// </summary>
    [Export(typeof(PRIRORA.BulkIO.Diagnostics.IProvidesCmdLevel))]
    [Export(typeof(PRIRORA.Blacklight.GenericControl.Diagnostics.IProvidesBlacklightCmdLevel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DiagnosticsCmdLevelProvider : PRIRORA.BulkIO.Diagnostics.IProvidesCmdLevel, PRIRORA.Blacklight.GenericControl.Diagnostics.IProvidesBlacklightCmdLevel {
        private readonly PRIRORA.CmdInterp.CmdLevel cmdLevel;

        #region Construction

        [ImportingConstructor]
        private DiagnosticsCmdLevelProvider(PRIRORA.ConsoleIO.Diagnostics.IoCommandLevel ioCommandLevel) {
            // The level is captured once here, so if ioCommandLevel later returns a different
            // CmdLevel, both getters keep returning this one.
            this.cmdLevel = ioCommandLevel.CmdLevel;
        }

        /// <summary>
        /// Explicit implementations make the level reachable only through each interface and not
        /// through the class itself.
        /// </summary>
        PRIRORA.CmdInterp.CmdLevel PRIRORA.BulkIO.Diagnostics.IProvidesCmdLevel.CmdLevel { get { return this.cmdLevel; } }

        PRIRORA.CmdInterp.CmdLevel PRIRORA.Blacklight.GenericControl.Diagnostics.IProvidesBlacklightCmdLevel.CmdLevel { get { return this.cmdLevel; } }

        #endregion
    }
}
