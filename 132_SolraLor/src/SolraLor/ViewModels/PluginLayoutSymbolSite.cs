/*
 * Base for view models exposing a replaceable tag collection; Tags is null until a caller assigns
 * it, and AddTag and RemoveTag return false and leave it untouched.
 */
using System.Collections.ObjectModel;

using PRIRORA.SolraLor.ViewModels.Tagging;

namespace SolraLor.ViewModels
{
    internal abstract class PluginLayoutSymbolSite : ITagsCollection, IHasTags
    {
        private ObservableCollection<TagViewModel> tags;

        protected PluginLayoutSymbolSite()
        {
        }

        public ObservableCollection<TagViewModel> Tags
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
