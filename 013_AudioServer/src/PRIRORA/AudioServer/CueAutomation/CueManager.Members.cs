using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.CueAutomation
{
    /// <summary>
    /// The cue manager's members its pieces call and no piece holds, written from their callers. The
    /// numbers are those of the other version's copy of this class (068's CueManager.cs): the project
    /// item's minor version, the cue list's limit with its warning, and the wait for a fire to end.
    /// </summary>
    public partial class CueManager
    {
        public const int CurrentIProjectItemMinorVersion = 36;

        private const int caption = 500;

        private const string reasonCache = "The Cue List is full. You must delete some Cues before you can create new ones.";

        private const int previousQuery = 1000;

        /// <summary>
        /// The current (last fired) cue.
        /// </summary>
        public Cue CurrentCue
        {
            get
            {
                using (childFilter.Read(nameof(CurrentCue)))
                {
                    return nextPropStore[Uncheck];
                }
            }
        }

        public int CurrentCueId
        {
            get
            {
                using (childFilter.Read(nameof(CurrentCueId)))
                {
                    return nextPropStore[Uncheck].UniqueId;
                }
            }
        }

        /// <summary>
        /// The selected cue (the navigator's selection, which the cue list edits act on).
        /// </summary>
        private Cue EnableToolbox
        {
            get
            {
                using (childFilter.Read("SelectedCue"))
                {
                    return nextPropStore[CleanServer];
                }
            }
        }

        /// <summary>
        /// Wakes the automation thread, which checks at once whether the filters in force are still
        /// those the current cue needs, rather than at its next 20 ms pass.
        /// </summary>
        private void ViewSymbol()
        {
            managerToken.Set();
        }

        /// <summary>
        /// Moves the selection to the next cue that is not skipped (the navigator's Down), on a
        /// thread of its own when asked, waiting for it when asked.
        /// </summary>
        private void RegisterAspect(bool force_in_background, bool wait_further)
        {
            StepSelection(() => SelectNextCue(), force_in_background, wait_further);
        }

        /// <summary>
        /// Moves the selection to the previous cue that is not skipped (the navigator's Up), as
        /// RegisterAspect does.
        /// </summary>
        private void JoinDatabase(bool force_in_background, bool wait_further)
        {
            StepSelection(() => SelectPreviousCue(), force_in_background, wait_further);
        }

        private static void StepSelection(System.Action step, bool force_in_background, bool wait_further)
        {
            if (!force_in_background)
            {
                step();
                return;
            }
            var task = System.Threading.Tasks.Task.Run(step);
            if (wait_further)
            {
                task.Wait();
            }
        }

        /// <summary>
        /// A cue is locked when it may not be edited (the pieces' CloneDockingPane tells when it may).
        /// </summary>
        private bool UpdateEvent(Cue cue)
        {
            return !CloneDockingPane(cue);
        }

        /// <summary>
        /// The cues of one edit group: a cue is in it when its group id is the group's.
        /// </summary>
        private class ViewFactory
        {
            public PRIRORA.NetworkTypes.CueGroupId addEditSettings;

            public bool CheckComponent(Cue cue)
            {
                return cue.GroupId.Equals(addEditSettings);
            }
        }
    }
}
