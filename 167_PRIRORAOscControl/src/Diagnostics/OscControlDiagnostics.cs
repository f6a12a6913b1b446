using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.OscControl.Diagnostics
{
    /// <summary>
    /// Initialises and runs OSC Control diagnostic commands.
    /// </summary>
    public static class OscControlDiagnostics
    {
        /// <summary>
        /// The command level for OSC diagnostics.
        /// </summary>
        public static readonly CmdLevel OscCommandLevel = new CmdLevel("OSC", "OSC Control commands.");

        /// <summary>
        /// Creates an OSC command level and initialises all commands.
        /// </summary>
        public static void Initialise()
        {
            // The static level is registered with the interpreter first, then filled with the
            // three commands.
            Singleton<Interp>.Instance.AddCmd(OscCommandLevel);

            OscCommandLevel.AddCmd(SendMessageCommand.Cmd);
            OscCommandLevel.AddCmd(AddOscDeviceCommand.Cmd);
            OscCommandLevel.AddCmd(ShowMessageHandlersCommand.Cmd);
        }
    }
}
