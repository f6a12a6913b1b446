/*
 * Base for cue-detail panels that react to cue selection: the constructor stores the reporter and
 * subscribes the subclass's abstract handler to its selected-cue change event.
 */
namespace PRIRORA.FrontPanel.Data.Automation.CueDetails
{
    using UIFramework.Assigner;
    using ViewModel.CueAutomation;

    public abstract class CueDetailsPanelViewModel : SelectablePanelViewModel
    {
        protected readonly IReportsCueListSelected m_cueSelectedReporter;

        protected abstract void CueSelected_OnCueChanged(object sender, System.EventArgs eventArgs);

        protected CueDetailsPanelViewModel(IReportsCueListSelected cueSelectedReporter)
        {
            m_cueSelectedReporter = cueSelectedReporter;
            m_cueSelectedReporter.SelectedCueChanged += CueSelected_OnCueChanged;
        }
    }
}
