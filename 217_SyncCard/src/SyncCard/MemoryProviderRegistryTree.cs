/*
 * Turns a card's LED state into a frame rate. Six bookmark flags are tested in a fixed order. The
 * first one that is set picks the rate and whether drop-frame is on, and if none is set the
 * default rate is returned.
 */
using PRIRORA.NetworkTypes.TimecodeLib;

namespace SyncCard
{
	public static class MemoryProviderRegistryTree
	{
		public static CFrameRate ConnectWindow( VectorDictionaryRegistryTree ledState )
		{
			int frameRate;
			bool dropFrame;

			// Order decides ties: with both parentVersion and categoryID set, this first test wins
			// and the result is 25 without drop-frame.
			if( ledState.DetachBookmark( VectorDictionaryRegistryTree.BookmarkConverterRegistryTree.parentVersion ) )
			{
				// Frame rate 1
				frameRate = 25;
				dropFrame = false;
			}
			else if( ledState.DetachBookmark( VectorDictionaryRegistryTree.BookmarkConverterRegistryTree.childUrl ) )
			{
				// Frame rate 2
				frameRate = 30;
				dropFrame = false;
			}
			else if( ledState.DetachBookmark( VectorDictionaryRegistryTree.BookmarkConverterRegistryTree.userDataID ) )
			{
				// Frame rate 3
				frameRate = 24;
				dropFrame = false;
			}
			else if( ledState.DetachBookmark( VectorDictionaryRegistryTree.BookmarkConverterRegistryTree.categoryID ) )
			{
				// Frame rate 4
				frameRate = 25;
				dropFrame = true;
			}
			else if( ledState.DetachBookmark( VectorDictionaryRegistryTree.BookmarkConverterRegistryTree.keywordsCount ) )
			{
				// Frame rate 5
				frameRate = 30;
				dropFrame = true;
			}
			else if( ledState.DetachBookmark( VectorDictionaryRegistryTree.BookmarkConverterRegistryTree.queryCache ) )
			{
				// Frame rate 6
				frameRate = 24;
				dropFrame = true;
			}
			else
			{
				// No required leds are lit, so this is probably default frame rate
				return CFrameRate.DefaultFrameRate;
			}

			// For example, if only keywordsCount is set, this returns new CFrameRate(30, true).
			return new CFrameRate( frameRate, dropFrame );
		}
	}
}
