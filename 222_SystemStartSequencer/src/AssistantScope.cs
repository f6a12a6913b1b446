/*
 * Declares a contract with a read-only Id and emulator resolver, settable Boolean flags, a bitness
 * selector, a percent value, an endpoint string and one action, plus an integer-percent delegate
 * and a three-member enum.
 */
using System;

namespace SystemStartSequencer
{
    public interface AssistantScope 
    {
        EmulatorResolver DisconnectEmulator { get; }
        String Id { get; }
        Boolean Suspended { get; set; }
        Boolean Faulted { get; set; }
        void AddProcess();
        Boolean IncludeInProgress { get; set; }
        GroupInvoker ProcessBitness { get; set; }
        Boolean Restarted { get; set; }
        Boolean RestartRequested { get; set; }
        Boolean GarbageCollectionRequested { get; set; }

        Boolean GcDumpRequested { get; set; }

        /// <summary>
        /// A plain int, so the interface itself places no bound on its range.
        /// </summary>
        int PercentClosed { get; set; }
        String LocalInformationEndpoint { get; set; }
    }

    public delegate void AssistantTree( int percent );

    public enum GroupInvoker
    {
        previousCaption,
        url,
        wrapperMap
    }
}
