/*
 * Abstract base for view models that carry tags; it exposes a settable Tags collection through
 * ITagsCollection and IHasTags, and its AddTag and RemoveTag return false and leave that
 * collection unchanged.
 */
using System.Collections.ObjectModel;
using PRIRORA.SolraLor.ViewModels.Tagging;

namespace SolraLor.ViewModels
{
    abstract class BookmarkScopeGroupAttribute : ITagsCollection, IHasTags
    {
        /// <summary>
        /// Stays null until a caller assigns Tags, because the constructor creates no collection.
        /// </summary>
        private ObservableCollection<TagViewModel> tags;

        #region Protected Constructors

        protected BookmarkScopeGroupAttribute()
        {

        }

        #endregion

        #region Public Members

        public ObservableCollection<TagViewModel> Tags { get => this.tags; set => this.tags = value; }

        public bool AddTag(TagViewModel tag)
        {
            return false;
        }

        public bool RemoveTag(TagViewModel tag)
        {
            return false;
        }

        #endregion
    }
}
