/*
 * Contract for view models that expose an observable collection of tags.
 */
using System.Collections.ObjectModel;

namespace PRIRORA.SolraLor.ViewModels.Tagging
{
    public interface IHasTags
    {
        ObservableCollection<TagViewModel> Tags { get; }
    }
}
