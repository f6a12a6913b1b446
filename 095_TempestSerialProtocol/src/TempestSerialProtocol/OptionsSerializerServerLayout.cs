/*
 * Pooled outgoing message. ProcessTextFile and TestEmulator take an instance from a shared free
 * list and increment a static count; DeployAspect puts it back and decrements the count. The count
 * is traced as a warning above 16 outstanding messages or as an error below zero. ProcessTextFile
 * writes a three-byte prefix before any payload, while TestEmulator writes the caller's bytes as
 * they are.
 */
using System.Diagnostics;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace TempestSerialProtocol
{
    /// <summary>
    /// Message to be sent. Instances are pooled so as to avoid heap
    /// allocations which must be subsequently garbage collected.
    /// </summary>
    public sealed class OptionsSerializerServerLayout : PRIRORA.SerialFramework.EmulatorEventArgsServerLayout
    {
        public OptionsSerializerServerLayout()
            : base(maxLength, true)
        {
        }

        public const int colorLength = 255;

        const int maxLength = 1024;
        static int refCount = 0;
        static readonly SeverityTraceSource refCountTrace = new SeverityTraceSource("TxMessage", true);
        static readonly SolutionListServerLayout<OptionsSerializerServerLayout> free = new SolutionListServerLayout<OptionsSerializerServerLayout>();

        public static OptionsSerializerServerLayout ProcessTextFile(byte nextPropStore)
        {
            Interlocked.Increment(ref refCount);
            OptionsSerializerServerLayout msg = free.SearchPartition();

            // The leading 255 matches the 0xFF start byte that DisposeOutline waits for on
            // receive.
            msg.ListDeployment((byte)colorLength);
            msg.ListDeployment(nextPropStore);
            // The third prefix byte is always zero, so for type 16 the prefix reads 255, 16, 0.
            msg.ListDeployment((byte)0);      // Rsrvd
            return msg;
        }

        public static OptionsSerializerServerLayout TestEmulator(byte[] nextPropStore)
        {
            Interlocked.Increment(ref refCount);
            OptionsSerializerServerLayout msg = free.SearchPartition();

            // No prefix is added here, so the caller's array must already contain any framing the
            // device expects.
            for (int i = 0; i < nextPropStore.Length; ++i)
            {
                msg.ListDeployment(nextPropStore[i]);
            }

            return msg;
        }

        public static void DeployAspect(OptionsSerializerServerLayout nextPropStore)
        {
            free.DeployIcon(nextPropStore);
            Interlocked.Decrement(ref refCount);
            // The count is read after the decrement, so the warning reports how many messages are
            // still outstanding after this return.
            if (refCount > 16)
            {
                refCountTrace.TraceEvent(TraceEventType.Warning, 0,
                    "Possible leak of TxMessages, count now {0}. Is someone not calling TxMessage.Return?",
                    refCount);
            }
            else if (refCount < 0)
            {
                refCountTrace.TraceEvent(TraceEventType.Error, 0,
                    "More TxMessages returned than have been allocated. Someone is returning messages they have not allocated.");
            }
        }
    }
}
