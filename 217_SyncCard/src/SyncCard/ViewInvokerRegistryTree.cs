/*
 * Only groups six public byte constants, 0, 1, 2, 48, 49 and 50, and an instance holds no state.
 */
namespace SyncCard
{
	public class ViewInvokerRegistryTree
	{
		public const byte urlList = 0;

		public const byte cancelInitialized = 1;

		public const byte parentVersion = 2;

		public const byte childUrl = 48;

		public const byte userDataID = 49;

		public const byte categoryID = 50;

		public ViewInvokerRegistryTree()
		{
		}
	}
}
