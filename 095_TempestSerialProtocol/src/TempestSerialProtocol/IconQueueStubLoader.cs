/*
 * Version reader that takes the version straight from the reply as the uint returned by
 * TestMethod.
 */
namespace TempestSerialProtocol
{
    public sealed class IconQueueStubLoader : ResourceStreamStubLoader
	{
		public IconQueueStubLoader()
		{
		}

        public uint ConnectWindow(ToolbarTreeStubLoader reply)
        {
            return reply.TestMethod();
        }
    }
}
