/*
 * Adds tag add and remove operations, each returning a bool result.
 */
namespace PRIRORA.SolraLor.ViewModels.Tagging
{
    public interface ITagsCollection : IHasTags
    {
        bool AddTag(TagViewModel tag);
        bool RemoveTag(TagViewModel tag);
    }
}
