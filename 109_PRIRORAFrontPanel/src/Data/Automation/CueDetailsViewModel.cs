/*
 * Builds the cue automation details area from one event list display and eight selectable detail
 * panels, all added as children. Whichever panel raises DidBecomeSelected becomes
 * ContentViewModel, which notifies listeners only when the panel actually changes. The input and
 * output action panels share the single EventList instance created first in the constructor. Load
 * must run after construction: it calls the base load and then builds assigner controls for the
 * panels and the event list inside one scope.
 */
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.Utils;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.CueAutomation;
using PRIRORA.ViewModel.Events;
using PRIRORA.ViewModel.Routing;
using EventHandler = System.EventHandler;

namespace PRIRORA.FrontPanel.Data.Automation
{
    using ViewModel = PRIRORA.UIFramework.ViewModel;

    public class CueDetailsViewModel : ContainerViewModel
    {
        /// <summary>
        /// Load puts this value in the assigner scope's Regularity and its Min() result in Regular.
        /// </summary>
        public const AssignerRegularity Regularity = AssignerRegularity.PerConsole;

        public CueDetailsViewModel(
            IReportsCueListSelected cueSelectedReporter,
            IUpdatesCueInformation cueInfoUpdater,
            IUpdatesCueTriggerTime cueTriggerUpdater,
            IUpdatesCueAutoTransition cueTransitionUpdater,
            IUpdatesCueInputOutputAction cueInputOutputActionUpdater,
            SingleSubjectRoutingViewModel routing)
        {
            CueSelectedReporter = cueSelectedReporter;
            CueInformationUpdater = cueInfoUpdater;

            // EventList is created before the panel array because the Inputs and Outputs panels
            // are given this same instance.
            AddChildren(new ViewModel[]
            {
                EventList = new EventListDisplayViewModel("_AUTO_ELVDM"),
            });

            // The array is kept in a local variable so the same eight panels can be added as
            // children and subscribed to below.
            var details = new SelectablePanelViewModel[]
            {
                Transition = new CueDetails.AutoTransitionViewModel(cueSelectedReporter, cueTransitionUpdater),
                Controls = new CueDetails.ControlsViewModel(),
                Group = new CueDetails.GroupViewModel(cueSelectedReporter, cueInfoUpdater),
                Inputs = new CueDetails.InputActionsViewModel(EventList, routing, cueInputOutputActionUpdater),
                Outputs = new CueDetails.OutputActionsViewModel(EventList, routing, cueInputOutputActionUpdater),
                Notes = new CueDetails.SceneNotesViewModel(cueSelectedReporter, cueInfoUpdater),
                Trigger = new CueDetails.TriggerTimeViewModel(cueSelectedReporter, cueTriggerUpdater),
                Options = new CueDetails.CueOptionsViewModel()
            };

            AddChildren(details.AsEnumerable());
            // Every panel reports through one handler, so the panel that most recently raised
            // DidBecomeSelected decides ContentViewModel.
            foreach(var detail in details) detail.DidBecomeSelected += DetailsPanel_OnDidBecomeSelected;
        }

        public IReportsCueListSelected CueSelectedReporter { get; }
        public IUpdatesCueInformation CueInformationUpdater { get; }

        public EventListDisplayViewModel EventList { get; }

        public CueDetails.AutoTransitionViewModel Transition { get; }
        public CueDetails.ControlsViewModel Controls { get; }
        public CueDetails.GroupViewModel Group { get; }
        public CueDetails.InputActionsViewModel Inputs { get; }
        public CueDetails.OutputActionsViewModel Outputs { get; }
        public CueDetails.SceneNotesViewModel Notes { get; }
        public CueDetails.TriggerTimeViewModel Trigger { get; }
        public CueDetails.CueOptionsViewModel Options { get; }

        private ViewModel m_contentViewModel;
        public ViewModel ContentViewModel
        {
            get => m_contentViewModel;
            set
            {
                // Selecting the panel that is already shown raises no PropertyChanged.
                if (value != m_contentViewModel)
                {
                    m_contentViewModel = value;
                    OnPropertyChanged(nameof(ContentViewModel));
                }
            }
        }

        public override void Load()
        {
            base.Load();

            // The outer scope stays open while both extended scopes below are built and disposed.
            using (var scope = new AssignerScope() { Regularity = Regularity, Regular = Regularity.Min() })
            {
                using(var detailScope = scope.Extend("AutomationDetailsButtons."))
                    foreach (var panel in Children.OfType<SelectablePanelViewModel>()) panel.LoadSelectionComponents(detailScope);

                using (var childScope = scope.Extend("AutomationDetailsActionsControls."))
                {
                    // The event list control and the Inputs and Outputs panels are loaded under a
                    // separate "AutomationDetailsActionsControls." prefix.
                    childScope.BuildAssignerControl(EventList, "EventListDisplay");
                    childScope.Load(Inputs, Outputs);
                }
            }
        }

        /// <summary>
        /// The cast holds because this handler is subscribed only to the SelectablePanelViewModel
        /// instances created in the constructor.
        /// </summary>
        private void DetailsPanel_OnDidBecomeSelected(object sender, System.EventArgs e) => ContentViewModel = (SelectablePanelViewModel) sender;
    }
}
