namespace PRIRORA.SolraLor.Remote.Tagging
{
	using PRIRORA.SolraLor.Tagging;
	using PRIRORA.UtilsLib;
	using System.Linq;

	public static class RemoteTaggingExtensions
	{
		/// <summary>
		/// Resolves global tag references in place before the entity takes the array, so the entity
		/// never holds unresolved references.
		/// </summary>
		public static void ReplaceTags
			(this ILooksUpGlobalTags globalTagsLookup, NetEntity netEntity, ITag[] newTags)
		{
			// Transform any GlobalTagReference objects inside the NetEntity's new tags
			// into GlobalTag objects using the lookup provided.
			globalTagsLookup.ResolveReferences(newTags.OfType<GlobalTagReference>());
			// Update the NetEntity's tags with those resolved.
			netEntity.ReplaceTags(newTags);
		}
	}
}
