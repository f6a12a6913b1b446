using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using USBUtils;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

using HashSet = System.Collections.Generic.HashSet<byte>;

namespace SyncCard
{
    /// <summary>
    ///   Struct for holding decoded information from a SyncCard Rx message.
    /// </summary>
    internal sealed class ProjectTypePaneSite : LineTreePaneSite
    {
        /// <summary>
        /// Takes its header values from ToolbarEditorPaneSite constants, so changing those
        /// constants changes every pooled message.
        /// </summary>
        public ProjectTypePaneSite()
            : base((uint)ToolbarEditorPaneSite.childHandler, ToolbarEditorPaneSite.idInstance,
            ToolbarEditorPaneSite.containerInstance, ToolbarEditorPaneSite.nameHandle)
        {     
        }

        private static readonly SeverityTraceSource userDataAvailable
            = new SeverityTraceSource("SyncCardRxMessage", true);
        private static int firstOptions; 
        private static readonly StreamSettingsPaneSite<ProjectTypePaneSite> namesList =
            new StreamSettingsPaneSite<ProjectTypePaneSite>();
        /// <summary>
        /// Takes a message from the pool and counts it as outstanding. Every call must be paired
        /// with ClearTextFile, or the count grows without bound.
        /// </summary>
        public static ProjectTypePaneSite ShowDockingPane()
        {
            Interlocked.Increment(ref firstOptions);
            return namesList.DetachMenu();
        }

        /// <summary>
        /// Returns a message to the pool. More than 16 outstanding messages logs a leak warning,
        /// and a negative count means a message was returned that was never taken.
        /// </summary>
        public static void ClearTextFile(ProjectTypePaneSite childHandler)
        {
            namesList.SearchServer(childHandler);
            Interlocked.Decrement(ref firstOptions);
            // The count is read again here without Interlocked, so the value that gets logged may
            // already be stale under concurrency.
            if (firstOptions > 16)
            {
                userDataAvailable.TraceEvent(TraceEventType.Warning, 0,
                    "Possible leak of SyncCardRxMessages, count now {0}. Is someone not calling SyncCardRxMessage.Return?",
                    firstOptions);
            }
            else if (firstOptions < 0)
            {
                userDataAvailable.TraceEvent(TraceEventType.Error, 0,
                    "More SyncCardRxMessages returned than have been allocated. Someone is returning messages they have not allocated.");
            }
        }
        /// <summary>
        ///   Checks that the total of all the port readings equal the final total, given
        ///   as byteArraySE. This is how the SyncCard makes sure the message is valid.
        /// </summary>
        /// <returns>True if messages total equals count in header, false otherwise.</returns>
        public bool RemoveFile()
        {
            // The sum is a byte, so it wraps modulo 256. For example, 200 + 100 gives 44, and the
            // card's checksum byte is compared in the same modulo.
            byte c = 0x00;

            for (int i = 0; i < ResolveConfig; ++i)
                c += FreeDrive[i];

            for (int i = 0; i < SplitImage; ++i)
                c += CloneTextFile[i];

            // The checksum byte sits immediately after the SplitImage summed bytes, so
            // CloneTextFile must hold at least SplitImage + 1 bytes.
            return c == CloneTextFile[SplitImage];
        }
    }
}
