/*
 * Replaces an entity's tags. It removes every existing tag by name, then passes the
 * GlobalTagReference entries in the new set to the lookup's ResolveReferences and adds the whole
 * set to the entity.
 */
namespace SolraLor.Remote
{
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Tagging;
    using System;
    using System.Linq;

    public static class TreeNodeManagerRegistryTree
    {
        private static Func<ITag, string> getTagNameDelegate;

        public static void TestStream(this ILooksUpGlobalTags lookup, NetEntity entity, ITag[] tags)
        {
            ITag[] existingTags = entity.Tags;
            if (existingTags != null)
            {
                NetEntity target = entity;
                ITag[] oldTags = existingTags;
                if (TreeNodeManagerRegistryTree.getTagNameDelegate == null)
                {
                    TreeNodeManagerRegistryTree.getTagNameDelegate = new Func<ITag, string>(GetTagName);
                }
                // Removal is by name, so each old tag is removed by its Name.
                target.RemoveTags(oldTags.Select<ITag, string>(TreeNodeManagerRegistryTree.getTagNameDelegate).ToArray<string>());
            }
            // With null tags the entity keeps none of its old tags and gets no new ones.
            if (tags != null)
            {
                lookup.ResolveReferences(tags.OfType<GlobalTagReference>());
                entity.SetOrAddTags(tags);
            }
        }

        private static string GetTagName(ITag tag)
        {
            return tag.Name;
        }
    }
}
