namespace PRIRORA.ViewModel.CueAutomation
{
    /// <summary>
    /// The global (default) store/recall filter of the automation screen (written from its callers:
    /// 109's automation view model, which adds the one instance as its child).
    /// </summary>
    public class AutomationGlobalFilterViewModel : AutomationStoreRecallFilterViewModelBase
    {
        /// <summary>Gets the one global filter.</summary>
        public static AutomationGlobalFilterViewModel Instance { get; } = new AutomationGlobalFilterViewModel();
    }
}
