/*
 * Abstract base that satisfies the tag-collection interfaces through a settable observable Tags
 * list; AddTag and RemoveTag leave that list as it is and only report false.
 */
using PRIRORA.SolraLor.ViewModels.Tagging;

namespace SolraLor.ViewModels
{
    abstract class ActionConverterDatabaseEditor : ITagsCollection, IHasTags
    {
        /// <summary>
        /// Holds null until Tags is assigned, since the constructor does not create a collection.
        /// </summary>
        System.Collections.ObjectModel.ObservableCollection<TagViewModel> tags;

        protected ActionConverterDatabaseEditor()
        {
        }

        public System.Collections.ObjectModel.ObservableCollection<TagViewModel> Tags
        {
            get
            {
                return tags;
            }
            set
            {
                tags = value;
            }
        }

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
