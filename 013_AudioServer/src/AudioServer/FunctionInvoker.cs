/*
 * Writes console reports about one Path's meter blocks, output blocks and bus routing blocks. Each
 * method asserts that the path is non-null and prints a heading that names the path. It then walks
 * AllProcessingBlocks filtered by block type and ends with a "none found" line when no block of
 * that type matched.
 */
using System;
using System.Linq;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal static class FunctionInvoker
    {
        public static void TogglePlugin(Path activeSession)
        {
            PriroraAssert.Assert(activeSession != null);
            Console.WriteLine("Path Meter for {0}:", activeSession);
            bool found = false;
            foreach (var meterPb in activeSession.AllProcessingBlocks.OfType<AspectTable>())
            {
                int pathIndex;
                int busRoutingSlot;
                // The single & makes both calls run every time, so both out values are assigned
                // before either is printed; the line is printed only when both calls return true.
                if (meterPb.UnregisterReference(out pathIndex, 0) & meterPb.ExtractDirectory(out busRoutingSlot))
                {
                    Console.WriteLine("  Block Num {0}, Fed by slot {1}", busRoutingSlot, pathIndex);
                }
                else
                {
                    Console.WriteLine("  Couldn't get meter data for Path meter.");
                }
                // Set even when reading the data fails, so the "No meter blocks" line means no
                // block of this type exists, not that reading failed.
                found = true;
            }
            if (!found)
            {
                Console.WriteLine("  No meter blocks found.");
            }
        }

        public static void SaveStream(Path activeSession)
        {
            PriroraAssert.Assert(activeSession != null);
            Console.WriteLine("Path Output for {0}:", activeSession);
            bool found = false;
            foreach (var speakerTrimPb in activeSession.AllProcessingBlocks.OfType<OptionsSite>())
            {
                speakerTrimPb.TestAddin("  ");
                found = true;
            }
            // OptionsSite blocks take priority; ClientFactory blocks are listed only as a fallback
            // when the path has none of them.
            if (!found)
            {
                foreach (var outputBlock in activeSession.AllProcessingBlocks.OfType<ClientFactory>())
                {
                    Console.WriteLine("  {0}.", outputBlock.ViewFunction());
                    found = true;
                }
            }
            if (!found)
            {
                Console.WriteLine("  No output blocks found.");
            }
        }

        public static void ChangeMemory(Path activeSession)
        {
            PriroraAssert.Assert(activeSession != null);
            Console.WriteLine("Path Bus Type Routing Feeds for {0}:", activeSession);
            bool found = false;
            foreach (var busRouting in activeSession.AllProcessingBlocks.OfType<EditorSite>())
            {
                busRouting.EditPartition("  ");
                found = true;
            }
            if (!found)
            {
                Console.WriteLine("  No bus routing blocks found.");
            }
        }
    }
}
