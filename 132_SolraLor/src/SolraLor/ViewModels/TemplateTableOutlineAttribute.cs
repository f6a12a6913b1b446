/*
 * Abstract base that stores a replaceable observable collection of tag view models and exposes it
 * through the ITagsCollection and IHasTags interfaces.
 */
namespace SolraLor.ViewModels
{
	using System.Collections.ObjectModel;
	using PRIRORA.SolraLor.ViewModels.Tagging;
	internal abstract class TemplateTableOutlineAttribute : ITagsCollection, IHasTags
	{
		/// <summary>
		/// Stays null until Tags is assigned, so readers of Tags must expect null.
		/// </summary>
		private ObservableCollection<TagViewModel> tags;

		public ObservableCollection<TagViewModel> Tags
		{
			get => tags;
			set => tags = value;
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
