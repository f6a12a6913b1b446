/*
 * Six public enums with explicit values: three have four members numbered 0 to 3, and three have
 * two members numbered 0 and 1.
 */
#pragma warning disable
namespace SyncCard
{
	public enum AspectStreamRegistryTree
	{
		urlList = 0,
		cancelInitialized = 1,
		parentVersion = 2,
		childUrl = 3,
	}
	public enum ActivityAttributeRegistryTree
	{
		urlList = 0,
		cancelInitialized = 1,
		parentVersion = 2,
		childUrl = 3,
	}
	public enum StoreHelperRegistryTree
	{
		urlList = 0,
		cancelInitialized = 1,
		parentVersion = 2,
		childUrl = 3,
	}
	/// <summary>
	/// The same member names recur across these enums without clashing, because each enum is a
	/// separate type; converting between them needs an explicit cast.
	/// </summary>
	public enum NodeTypeRegistryTree
	{
		urlList = 0,
		cancelInitialized = 1,
	}
	public enum ConfigTreeRegistryTree
	{
		urlList = 0,
		cancelInitialized = 1,
	}

	public enum PageTableRegistryTree
	{
		urlList = 0,
		cancelInitialized = 1,
	}
}

#pragma warning restore
