/*
 * Abstract base that exposes a settable observable Tags collection, whose AddTag and RemoveTag
 * leave Tags untouched and return false.
 */
namespace PRIRORA.SolraLor.ViewModels
{
    using System.Collections.ObjectModel;
    using Tagging;

    abstract class TagsCollectionBase : ITagsCollection, IHasTags
    {
        public ObservableCollection<TagViewModel> Tags { get ; set; }

        public bool AddTag(TagViewModel tag)
        {
            return false;
        }

        public bool RemoveTag(TagViewModel tag)
        {
            return false;
        }
    }
}
