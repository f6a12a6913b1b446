namespace PRIRORA.ViewModel.CueAutomation
{
    /// <summary>
    /// Tells the cue list which of its columns the navigator bypasses, and whether the selected cue is locked.
    /// </summary>
    public interface IReportsCueListBypasses
    {
        bool SelectedCueIsLocked { get; }

        bool[] BypassInputActions { get; }

        bool[] BypassOutputActions { get; }

        bool BypassAnyInputAction { get; }

        bool BypassAnyOutputAction { get; }

        bool BypassGo { get; }

        bool BypassSkip { get; }

        bool BypassTriggerTimes { get; }

        bool BypassTransition { get; }

        bool BypassCrossfade { get; }

        bool BypassGroupEdit { get; }

        bool BypassSceneIdEdit { get; }

        bool GroupEditAll { get; }
    }
}
