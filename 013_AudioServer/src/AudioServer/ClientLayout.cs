/*
 * Prints console diagnostics for one path. Each method asserts the path is non-null, writes a
 * heading, lists every block of one type from AllProcessingBlocks, and prints a "none found" line
 * when it finds no block of that type. AddCommand lists DeploymentSite blocks only if the path has
 * no MemoryStack block.
 */
using System;
using System.Linq;

using PRIRORA.AudioServer.PathLib;
using PRIRORA.UtilsLib;

namespace AudioServer
{
	static class ClientLayout
	{
		public static void OrderResource( Path path )
		{
			PriroraAssert.Assert( path != null );

			Console.WriteLine( "Path Meter for {0}:", path );
			bool anyMeterBlocks = false;

			foreach ( var pb in path.AllProcessingBlocks.OfType< TeltanexDesigner >() )
			{
				int feedSlot, blockNum;
                // The non-short-circuit & always runs both calls, so both out values are assigned
                // before the test. The data line prints only when both calls return true.
                if (pb.ExitComponent(out feedSlot, 0) & pb.InsertDeployment(out blockNum))
                {
                    Console.WriteLine("  Block Num {0}, Fed by slot {1}", blockNum, feedSlot);
                }
                else
                {
                    Console.WriteLine("  Couldn't get meter data for Path meter.");
                }

				// Set even when fetching the data fails, so a block that exists but cannot report
				// still stops the "No meter blocks found" line.
				anyMeterBlocks = true;
			}

			if ( !anyMeterBlocks )
				Console.WriteLine( "  No meter blocks found." );
		}

		public static void AddCommand( Path path )
		{
			PriroraAssert.Assert( path != null );

			Console.WriteLine( "Path Output for {0}:", path );
			bool anyOutputBlocks = false;

			foreach ( var pb in path.AllProcessingBlocks.OfType<MemoryStack>() )
			{
				pb.CopyMethod( "  " );
				anyOutputBlocks = true;
			}

            // DeploymentSite is only a fallback. A path holding both kinds prints only its
            // MemoryStack blocks.
            if ( !anyOutputBlocks )
            {
                foreach ( var pb in path.AllProcessingBlocks.OfType<DeploymentSite>() )
                {
                    Console.WriteLine( "  {0}.", pb.PrintView() );
                    anyOutputBlocks = true;
                }
            }

			if ( !anyOutputBlocks )
				Console.WriteLine( "  No output blocks found." );
		}

		public static void CheckComponent( Path path )
		{
			PriroraAssert.Assert( path != null );

			Console.WriteLine( "Path Bus Type Routing Feeds for {0}:", path );
			bool anyOutputBlocks = false;

			foreach ( var pb in path.AllProcessingBlocks.OfType<DirectoryContext>() )
			{
				pb.ProcessSymbol( "  " );
				anyOutputBlocks = true;
			}

			if ( !anyOutputBlocks )
				Console.WriteLine( "  No bus routing blocks found." );
		}
	}
}
