namespace PRIRORA.ViewModel.CueAutomation
{
    /// <summary>
    /// The selected cue's (scene's) store/recall filter of the automation screen (written from its
    /// callers: 109's automation view model, which adds the one instance as its child).
    /// </summary>
    public class AutomationSceneFilterViewModel : AutomationStoreRecallFilterViewModelBase
    {
        /// <summary>Gets the one scene filter.</summary>
        public static AutomationSceneFilterViewModel Instance { get; } = new AutomationSceneFilterViewModel();
    }
}
