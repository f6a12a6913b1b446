using System;
using PRIRORA.Severity;
using System.Threading;
using System.Diagnostics;
using PRIRORA.UtilsLib;

namespace TempestSerialProtocol
{
    /// <summary>
    /// Received message. Instances are pooled so as to avoid heap
    /// allocations which must be subsequently garbage collected.
    /// </summary>
    public sealed class FormSettingsServerLayout : PRIRORA.SerialFramework.ImageStreamServerLayout
    {
        public FormSettingsServerLayout()
            : base(idxChecksumStart, idxChecksum, idxHeaderLengthByte, idxNetworkProtocolOffset)
        {
        }

        static int refCount = 0;
        readonly static SolutionListServerLayout<FormSettingsServerLayout> free = new SolutionListServerLayout<FormSettingsServerLayout>();
        static readonly SeverityTraceSource refCountTrace = new SeverityTraceSource("RxMessage", true);
        const int idxHeaderLengthByte = 0;
        const int idxNetworkProtocolOffset = 1;
        const int idxChecksumStart = 2;
        /// <summary>
        /// The checksum sits at index 255.
        /// </summary>
        const int idxChecksum = 255;

        public static FormSettingsServerLayout ProcessTextFile()
        {
            Interlocked.Increment(ref refCount);
            return free.SearchPartition();
        }

        public static void DeployAspect(FormSettingsServerLayout nextPropStore)
        {
            free.DeployIcon(nextPropStore);
            Interlocked.Decrement(ref refCount);
            // More than 16 messages out at once is reported as a likely leak.
            if (refCount > 16)
            {
                refCountTrace.TraceEvent(TraceEventType.Warning, 0,
                    "Possible leak of RxMessages, count now {0}. Is someone not calling RxMessage.Return?",
                    refCount);
            }
            else if(refCount < 0)
            {
                refCountTrace.TraceEvent(TraceEventType.Error, 0,
                    "More RxMessages returned than have been allocated. Someone is returning messages they have not allocated.");
            }
        }

        /// <summary>
        /// Calculate the checksum of the received message.
        /// </summary>
        /// <returns>True if the checksum received matches.</returns>
        public bool SplitAspect()
        {
            // The sum is a byte, so it wraps modulo 256; for example type 5, length 2 and payload
            // 250, 3 give 260, stored as 4.
            Byte sum = NavigateMethod;
            sum += ExitComponent;
            // Add the payload bytes to the sum:
            for (int i = 0; i < ExitComponent; ++i)
            {
                sum += UnregisterAspect[i];
            }
            // Check it equals the checksum:
            return sum == UnregisterAspect[ExitComponent];
        }
    }

}
