/*
 * Public contract for three operations on a MenuStreamStubLoader message. Two report a bool, and
 * one also takes a byte and returns a FunctionListRegistryTree.
 */
#pragma warning disable 1591

namespace SyncCard
{
    public interface PaneOptionsRegistryTree
	{
		bool CloneDeviceAndTestStream(MenuStreamStubLoader urlList);
		bool ExtractQueueAndTestStream(MenuStreamStubLoader urlList);
		FunctionListRegistryTree CloneServerAndTestStream(MenuStreamStubLoader urlList, byte cancelInitialized);
	}
}
#pragma warning restore 1591
