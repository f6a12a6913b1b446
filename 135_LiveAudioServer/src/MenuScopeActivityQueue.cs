/*
 * Supplies the command level for two consumers, exported through MEF as one shared instance under
 * both provider interfaces. Each explicit property reads the IoCommandLevel singleton on every
 * access, so both consumers see the current level rather than a copy taken at construction.
 */
namespace LiveAudioServer
{
    using PRIRORA.Blacklight.GenericControl.Diagnostics;
    using PRIRORA.BulkIO.Diagnostics;
    using PRIRORA.ConsoleIO.Diagnostics;
    using PRIRORA.UtilsLib;
    using System.ComponentModel.Composition;

    /// <summary>
    /// The CmdLevels of LiveAudioServer should default to the value of the IoCommandLevel singleton.
    /// </summary>
    [Export(typeof(IProvidesBlacklightCmdLevel))]
    [Export(typeof(IProvidesBulkIoCmdLevel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class MenuScopeActivityQueue : IProvidesBulkIoCmdLevel, IProvidesBlacklightCmdLevel
    {
        //--------------------------------------------------------------
        PRIRORA.CmdInterp.CmdLevel IProvidesBulkIoCmdLevel.CmdLevel
        //--------------------------------------------------------------
        {
            get
            {
                // Read each time rather than cached, so a later change to the singleton's level is
                // picked up.
                return Singleton<IoCommandLevel>.Instance.CmdLevel;
            }
        }

        //--------------------------------------------------------------
        PRIRORA.CmdInterp.CmdLevel IProvidesBlacklightCmdLevel.CmdLevel
        //--------------------------------------------------------------
        {
            get
            {
                // Same source as the other interface, so both consumers always report the same
                // level.
                return Singleton<IoCommandLevel>.Instance.CmdLevel;
            }
        }
    }
}
