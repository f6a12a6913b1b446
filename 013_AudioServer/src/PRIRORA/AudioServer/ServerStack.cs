/*
 * Destination variant of the shared path selection: it passes the fixed "Dest" name strings to the
 * base class and, after the base class has re-tracked the selected path and its InUseChanged
 * subscription, calls SearchVector on the manager.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using AudioServer;

namespace PRIRORA.AudioServer
{
    class ServerStack : ProcessEventArgs
    {
        static readonly string[] nextUri = new string[]
        {
            "Dest",
            "Path Live Dest Path"
        };

        public ServerStack(string nameToken, AssignerRegularity reasonCount, Int32 syncObjectLength, Int32 activeKeywords,
            BitmapManager activeNames, IEnumerable<AssignerRegularity> colorEnabled)
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords, nextUri, activeNames, colorEnabled)
        {
        }

        protected override void UpdateHardware()
        {
            base.UpdateHardware();
            // Runs only after base.UpdateHardware has finished updating the tracked path.
            syncObjectInitialized.SearchVector();
        }
    }
}
