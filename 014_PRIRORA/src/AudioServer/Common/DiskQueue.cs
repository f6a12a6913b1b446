/*
 * Adds a default feed point function and a fader-relative feed getter to the valid-feed-point
 * list.
 */
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;


namespace AudioServer.Common
{
	internal interface DiskQueue : EmulatorInfo
	{
		BusDefaultFeedPointFunction DefaultFeedPointFunction { get; }

		BusFeedRelativeToFader GetFeedRelativeToFader();
	}
}
