using System;
using System.Linq;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.UtilsLib;
using PRIRORA.AudioServer.ProcessingBlockLib;

namespace AudioServer
{
	internal static class BitmapFactory
	{
        /// <summary>
        /// Gets the number of the meter blocks attached below a Path Meter (debug tool)
        /// </summary>
        public static void PublishDeployment(Path queryHeader)
        {
            PriroraAssert.Assert(queryHeader != null);

            // One path can have multiple blocks associated with it
            Console.WriteLine("Path Meter for {0}:", queryHeader);
            bool any = false;
            foreach (MemorySettings meterBlock in queryHeader.AllProcessingBlocks.OfType<MemorySettings>())
            {
                int slotNum, blockNum;
                // The single & evaluates both calls, so both out values are always fetched, and a
                // failure in either gives the error line.
                if (meterBlock.ToggleTextFile(out slotNum, 0) & meterBlock.QuoteStub(out blockNum))
                    Console.WriteLine("  Block Num {0}, Fed by slot {1}", blockNum, slotNum);
                else
                    Console.WriteLine("  Couldn't get meter data for Path meter.");
                // Set even when the read fails, so "No meter blocks found" only appears when the
                // path has no MemorySettings block at all.
                any = true;
            }

            // Check to see if we found any output blocks
            if (!any)
                Console.WriteLine("  No meter blocks found.");
        }

        /// <summary>
        /// Gets the number of the Function Designer Block attached below a Path Output (debug tool)
        /// </summary>
        public static void FindStore(Path queryHeader)
        {
            PriroraAssert.Assert(queryHeader != null);

            // One path can have multiple outputs associated with it
            Console.WriteLine("Path Output for {0}:", queryHeader);
            bool any = false;
            foreach (FunctionDesigner outBlock in queryHeader.AllProcessingBlocks.OfType<FunctionDesigner>())
            {
                outBlock.RebuildConnection("  ");
                any = true;
            }

            // MenuItemQueue blocks are listed only as a fallback, when the path has no
            // FunctionDesigner block.
            if (!any)
            {
                foreach (MenuItemQueue outBlock in queryHeader.AllProcessingBlocks.OfType<MenuItemQueue>())
                {
                    Console.WriteLine("  {0}.", outBlock.ReplaceConnection());
                    any = true;
                }
            }

            // Check to see if we found any output blocks
            if (!any)
                Console.WriteLine("  No output blocks found.");
        }

        /// <summary>
        /// Outputs routing data information to the console (debug tool)
        /// </summary>
        public static void BuildAssistant(Path queryHeader)
        {
            PriroraAssert.Assert(queryHeader != null);

            // One path can have multiple outputs associated with it
            Console.WriteLine("Path Bus Type Routing Feeds for {0}:", queryHeader);
            // Stays false only if the path has no ReferenceAttribute block, which triggers the
            // "none found" line.
            bool any = false;
            foreach (ReferenceAttribute busOut in queryHeader.AllProcessingBlocks.OfType<ReferenceAttribute>())
            {
                busOut.DisconnectSymbol("  ");
                any = true;
            }

            // Check to see if we found any output blocks
            if (!any)
                Console.WriteLine("  No bus routing blocks found.");
        }
	}
}
