using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.IO
{
    /// <summary>
    ///     Provides a Madi Recorder rehearse mode selector at the admin level to switch all recorders
    ///     into "rehearse mode".
    /// </summary>
    public class GlobalRehearseModeViewModel : UIFramework.ViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// The number of recorders per card.
        /// </summary>
        private const int RecordersPerCard = 8;

        /// <summary>
        ///     A general engaged all trigger for global rehearse mode.
        /// </summary>
        private readonly LedSwitchAssignerControlViewModel globalRehearseModeTrigger =
            new LedSwitchAssignerControlViewModel();

        /// <summary>
        /// Eight separate controls; Repeat only fixes the count, and the lambda makes a new
        /// instance per slot.
        /// </summary>
        private readonly ReadOnlyObservableCollection<LedSwitchAssignerControlViewModel> recorderRehearseModeStates =
            new ReadOnlyObservableCollection<LedSwitchAssignerControlViewModel>(
                new ObservableCollection<LedSwitchAssignerControlViewModel>(
                    Enumerable
                        .Repeat(1, RecordersPerCard)
                        .Select(number => new LedSwitchAssignerControlViewModel())
                )
            );

        public GlobalRehearseModeViewModel()
        {
            AddChildren(globalRehearseModeTrigger);
            AddChildren(recorderRehearseModeStates);
        }

        /// <summary>
        ///     A general engaged all trigger for global rehearse mode.
        /// </summary>
        public LedSwitchAssignerControlViewModel GlobalRehearseModeTrigger => globalRehearseModeTrigger;

        /// <summary>
        ///     The rehearse mode controls of the individual recorders.
        /// </summary>
        public ReadOnlyObservableCollection<LedSwitchAssignerControlViewModel> RecorderRehearseModeStates
        => recorderRehearseModeStates;

        public void LoadInScope(AssignerScope assignerScope)
        {
            GlobalRehearseModeTrigger.BuildAssignerControl(assignerScope, "GlobalRehearseModeEngaged");

            // Indexes are 1-based: the first recorder gets index 1, the eighth index 8.
            foreach (var item in recorderRehearseModeStates.Select((control, number) => (control, number: number + 1)))
            {
                // A child scope per recorder carries its index into the built control's name.
                AssignerScope scope = new AssignerScope(assignerScope) { Index = item.number };
                using (scope)
                {
                    item.control.BuildAssignerControl(scope, "RecorderRehearseModeEngaged");
                }

                // The function id uses the same 1-based number as the scope index, so control and
                // slot match on the first card.
                item.control.AssignControlToFunction(new NetworkFunctionId("RecorderSlotRehearseEngaged", AssignerRegularity.PerConsole, 0, item.number, AssignerFunctionLocation.AudioServer));
            }
        }
    }
}
