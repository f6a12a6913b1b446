/*
 * Holds ten numbered mute group entries plus a separate Safe entry, and loads them into an
 * assigner scope.
 */
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Channel;

namespace PRIRORA.ChannelView.ViewModels.Live.DetailsWindow
{
    public class MuteGroupsViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public const int Count = 10;

        public MuteGroupsViewModel()
        {
            // Groups are numbered 1 to Count, here 1 to 10; Safe is kept outside the collection
            // and gets no Number.
            AddChildren(MuteGroups = new ObservableCollection<MuteGroupDetailsViewModel>(
                            from num in Enumerable.Range(1, Count)
                            select new MuteGroupDetailsViewModel {Number = num}));
            AddChildren(Safe = new MuteGroupDetailsViewModel());
        }

        public ObservableCollection<MuteGroupDetailsViewModel> MuteGroups { get; private set; }

        public MuteGroupDetailsViewModel Safe { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // The collection loads in the given scope, while Safe loads in a scope extended with
            // "Safe.".
            assignerScope.Load(MuteGroups);
            Safe.LoadInScope(assignerScope.Extend("Safe."));
        }
    }
}
