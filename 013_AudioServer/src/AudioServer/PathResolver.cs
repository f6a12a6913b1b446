using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	/// <summary>
	/// An input order preset control of BookmarkManager's leg selectors, written from its two
	/// subclasses (the store control ConditionResolver and the recall control PathSite): it takes a
	/// preset number, 1 to the preset count, and hands it to the subclass, which copies the leg order
	/// through its owner.
	/// </summary>
	internal abstract class PathResolver : IntAssignerFunction
	{
		protected readonly BookmarkManager.ConfigTable parentAddressAndreasonCount;

		protected PathResolver(string name, AssignerRegularity regularity, int blockNumber, int subIndex,
			BookmarkManager.ConfigTable owner, int presetCount)
			: base(name, regularity, blockNumber, subIndex, DisplayAs.DisplayAsInt, null, 1, presetCount)
		{
			parentAddressAndreasonCount = owner;
		}
	}
}
