using PRIRORA.CmdInterp;
using PRIRORA.OscControl.Assigner.LISA;
using PRIRORA.UtilsLib;

namespace PRIRORA.OscControl.Assigner.Diagnostics
{
    /// <summary>
    /// Defines a command tell the L-ISA device that the show (session) has changed.
    /// </summary>
    static class SendLisaSessionChangedNotificationCmd
    {
        /// <summary>
        /// Gets the command.
        /// </summary>
        public static Cmd Cmd { get; } = new Cmd("NotifyLisaSessionChanged",
            "Sends a message to the L-ISA device telling it the session (show) has changed.", Callback);

        /// <summary>
        /// Callback for when the command is received.
        /// </summary>
        /// <param name="args">the command arguments.</param>
        static void Callback(UserArgumentValues args)
        {
            // The message is sent through the L-ISA instance manager's keepalive object rather
            // than on its own connection.
            Singleton<LisaInstanceManager>.Instance.LisaKeepalive.NotifyLisaOfSessionChange();
        }
    }
}
