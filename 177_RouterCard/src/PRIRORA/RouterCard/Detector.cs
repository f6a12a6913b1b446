using PRIRORA.IODevice.Memory;

namespace PRIRORA.RouterCard
{
    /// <summary>
    /// Checks that a shared-memory block carries one consistent header ID throughout, then reads
    /// the two I/O card types from fixed words in it.
    /// </summary>
    public static class Detector
    {
        private const ushort CardTypeMask = 0xFF;

        /// <summary>
        /// Validate that the specified block of DRAM has been configured
        /// by the Option Slot Network Interface, OSNI, and that no other
        /// value has been written to it after than. See HDSK30-69-00-1
        /// </summary>
        /// <param name="memory">Block of DRAM being checked</param>
        /// <param name="trace">TraceSource for console output of diag information.</param>
        /// <returns>The detected configuration, or null if none could be detected</returns>
        public static Configuration DetectRackConfiguration(uint[] memory, PRIRORA.Severity.SeverityTraceSource trace)
        {
            // Both this method and ValidateAgainstHeaderId scan exactly 830 words, so the two
            // constants must change together.
            const int arraySize = 830;

            // A shorter block would make the header scan index past the end, so it is rejected up
            // front as a caller error rather than returning null.
            if (memory.Length < arraySize)
            {
                throw new System.ArgumentException("Memory block is too small to attempt detection", nameof(memory));
            }

            var headerId = memory[0].GetHeaderId();
            // A zero header ID is treated as memory that has not been configured, which is a
            // normal "nothing detected" result, not an error.
            if (headerId == 0)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "RouterCard.DetectRackConfiguration failed because header ID at 0 is 0");
                return null;
            }
            trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "RouterCard.DetectRackConfiguration header at 0 {0} is valid", headerId);

            // Each of the 830 words must carry the same header ID as word 0; a single mismatch
            // means the block was written after configuration.
            if (!ValidateAgainstHeaderId(memory, headerId, trace))
            {
                return null;
            }

            // Zero flows means the header matched everywhere but names nothing this card can
            // route.
            var signalFlows = Card041.ExtractSignalFlows(headerId);
            if (signalFlows == 0)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "RouterCard.DetectRackConfiguration failed because header ID {0} does not indicate any supported signal flows", headerId);
                return null;
            }

            // Only the low byte of words 9 and 11 identifies a card type; a word of 0x1234 yields
            // type 0x34.
            int firstCardType = memory[9].GetWord() & CardTypeMask;
            int secondCardType = memory[11].GetWord() & CardTypeMask;
            trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "DetectRackConfiguration recovered I/O card types {0} and {1}", firstCardType, secondCardType);

            // Build may return null for an unrecognised pair of card types, and that null is
            // passed straight back to the caller.
            var detected = Configuration.Build(new[] { firstCardType, secondCardType });
            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "RouterCard.DetectRackConfiguration detected {0}", (detected != null) ? detected.ToString() : "no configuration");
            return detected;
        }

        /// <summary>
        /// Check that all sections of the memory block contain the ID in their header
        /// </summary>
        /// <param name="memory">Block of DRAM being checked</param>
        /// <param name="headerId">Header ID every section must carry</param>
        /// <param name="trace">TraceSource for console output of diag information.</param>
        /// <returns>bool indicating whether every section carries the header ID</returns>
        private static bool ValidateAgainstHeaderId(uint[] memory, ushort headerId, System.Diagnostics.TraceSource trace)
        {
            const int arraySize = 830;
            // Index 0 is compared again here, which is harmless because it was the source of
            // headerId.
            for (int i = 0; i < arraySize; ++i)
            {
                ushort id = memory[i].GetHeaderId();
                if (id != headerId)
                {
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "RouterCard.ValidateAgainstHeaderId failed because header ID at {0} is {1}", i, id);
                    return false;
                }
            }
            return true;
        }
    }
}
