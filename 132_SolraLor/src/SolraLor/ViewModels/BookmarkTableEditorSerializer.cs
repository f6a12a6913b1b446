/*
 * Abstract base that exposes a settable tag collection and satisfies both tagging interfaces, but
 * refuses every add or remove request.
 */
using System.Collections.ObjectModel;
using PRIRORA.SolraLor.ViewModels.Tagging;

namespace SolraLor.ViewModels
{
    internal abstract class BookmarkTableEditorSerializer : ITagsCollection, IHasTags
    {
        /// <summary>
        /// Stays null until a caller assigns Tags, since the constructor does not set it.
        /// </summary>
        private ObservableCollection<TagViewModel> tags;

        protected BookmarkTableEditorSerializer()
        {
        }

        public ObservableCollection<TagViewModel> Tags
        {
            get { return tags; }
            set { tags = value; }
        }

        /// <summary>
        /// Returns false for every tag and never touches Tags; RemoveTag behaves the same.
        /// </summary>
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
