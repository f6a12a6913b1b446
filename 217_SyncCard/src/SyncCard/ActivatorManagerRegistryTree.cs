/*
 * Stub members that ignore their arguments: both stream tests always return true and the server
 * clone always returns null.
 */
namespace SyncCard
{
    class ActivatorManagerRegistryTree : PaneOptionsRegistryTree
    {
        public bool CloneDeviceAndTestStream(MenuStreamStubLoader urlList) { return true; }
        public bool ExtractQueueAndTestStream(MenuStreamStubLoader urlList) { return true;  }
        public FunctionListRegistryTree CloneServerAndTestStream(MenuStreamStubLoader urlList, byte cancelInitialized) { return null; }
    }
}
