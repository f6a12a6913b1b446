using PRIRORA.CmdInterp;
using PRIRORA.OscControl.Assigner.Spacemap;
using System;
using PRIRORA.UtilsLib;

namespace PRIRORA.OscControl.Assigner.Diagnostics
{
    /// <summary>
    /// Defines a command to request data from Spacemap.
    /// </summary>
    static class RequestSpacemapUpdateCmd
    {
        /// <summary>
        /// gets the command.
        /// </summary>
        public static Cmd Cmd { get; } = new Cmd("RequestSpacemapUpdate",
            "Requests a full parameter update from Spacemap.", Callback);

        /// <summary>
        /// Callback for when the command is received.
        /// </summary>
        /// <param name="args">the command arguments.</param>
        static void Callback(UserArgumentValues args)
        {
            // This only asks the update requester for a full update. No result is printed, since
            // any reply comes back asynchronously.
            Console.WriteLine("Requesting Spacemap update.");
            Singleton<SpacemapInstanceManager>.Instance.UpdateRequester.RequestUpdate();
        }
    }
}
