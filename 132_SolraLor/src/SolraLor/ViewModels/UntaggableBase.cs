/*
 * Base for view models that expose a settable Tags collection but reject tagging: AddTag and
 * RemoveTag always return false and leave the collection untouched.
 */
using System.Collections.ObjectModel;

using PRIRORA.SolraLor.ViewModels.Tagging;

namespace SolraLor.ViewModels
{
    abstract class UntaggableBase
        : ITagsCollection, IHasTags
    {
        ObservableCollection<TagViewModel> tags;

        protected UntaggableBase()
        {
        }

        public ObservableCollection<TagViewModel> Tags { get => tags;
            set => tags = value; }

        public bool AddTag(TagViewModel tag) => false;

        public bool RemoveTag(TagViewModel tag) => false;
    }
}
