/*
 * Exposes a tag collection that changes only by assigning a whole new collection through Tags,
 * while AddTag and RemoveTag always leave it untouched and return false.
 */
using System.Collections.ObjectModel;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.ViewModels.Tagging;
using PRIRORA.NetworkTypes;

namespace SolraLor.ViewModels
{
    /// <summary>
    /// Base type holding a tag collection that ignores requests to add or remove tags.
    /// </summary>
    internal abstract class ServerScopeMethodTree : ITagsCollection, IHasTags
    {
        /// <summary>
        /// No initializer, so Tags returns null until a caller assigns a collection.
        /// </summary>
        private ObservableCollection<TagViewModel> previousOutputAndpreviousLine;

        #region ITagsCollection implementation
        public ObservableCollection<TagViewModel> Tags
        {
            get { return previousOutputAndpreviousLine; }
            set { previousOutputAndpreviousLine = value; }
        }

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
