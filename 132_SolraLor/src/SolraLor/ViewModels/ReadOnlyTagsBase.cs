/*
 * Base for tag collections that expose a replaceable Tags list but refuse edits through the tag
 * interface, where AddTag and RemoveTag change nothing and return false. Tags stays null until
 * something assigns it.
 */
namespace SolraLor.ViewModels
{
	internal abstract class ReadOnlyTagsBase : PRIRORA.SolraLor.ViewModels.Tagging.ITagsCollection, PRIRORA.SolraLor.ViewModels.Tagging.IHasTags
	{
		System.Collections.ObjectModel.ObservableCollection<PRIRORA.SolraLor.ViewModels.Tagging.TagViewModel> tags;

		public System.Collections.ObjectModel.ObservableCollection<PRIRORA.SolraLor.ViewModels.Tagging.TagViewModel> Tags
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

		protected ReadOnlyTagsBase ()
		{
		}

		public bool AddTag (PRIRORA.SolraLor.ViewModels.Tagging.TagViewModel tag)
		{
			return false;
		}

		public bool RemoveTag (PRIRORA.SolraLor.ViewModels.Tagging.TagViewModel tag)
		{
			return false;
		}
	}
}
