/*
 * Only groups four public byte constants, 0, 1, 2 and 255, and an instance holds no state.
 */
namespace SyncCard
{
	public class NodeStackRegistryTree
	{
		public const byte urlList = 0;

		public const byte cancelInitialized = 1;

		public const byte parentVersion = 2;

		public const byte childUrl = 255;

		public NodeStackRegistryTree()
		{
		}
	}
}
