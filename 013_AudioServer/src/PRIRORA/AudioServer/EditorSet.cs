/*
 * Destination-independent source variant of the shared path selection: it supplies the fixed "Src"
 * name strings and, after the base class has re-tracked the selected path, calls ConnectPath on
 * the manager.
 */
using System;
using PRIRORA.NetworkTypes;
using AudioServer;

namespace PRIRORA.AudioServer
{
    class EditorSet : ProcessEventArgs
    {
        static readonly string[] nextUri = new string[]
        {
            "Src",
            "Path Live Source Path"
        };

        public EditorSet(string nameToken, AssignerRegularity reasonCount, Int32 syncObjectLength, Int32 activeKeywords,
            BitmapManager activeNames, System.Collections.Generic.IEnumerable<AssignerRegularity> colorEnabled)
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords, nextUri, activeNames, colorEnabled)
        {
        }

        protected override void UpdateHardware()
        {
            base.UpdateHardware();
            // The base call runs first, so the tracked path and its InUseChanged subscription are
            // already updated when ConnectPath runs.
            syncObjectInitialized.ConnectPath();
        }
    }
}
