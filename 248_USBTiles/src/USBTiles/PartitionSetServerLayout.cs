/*
 * Renders a cue view from CueNavigatorValueEventArgs with three lines: the nearest shown cue
 * before the selected one, the selected cue, and the nearest shown cue after it. DirectoryWindow
 * finds the selected cue by id. KeyboardFrame and TriggerProcedure scan outward past skipped cues,
 * and HandleParameter formats each line by whether its cue is selected or current. The lines are
 * drawn in equal bands into a ProcessConverterServerLayout and passed on as an
 * ActivatorListServerLayout; other event types go to the base Display.
 */
namespace USBTiles
{
    #region library
    using PRIRORA.AssignerLib;
    using PRIRORA.DisplayUtils;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.NetworkTypes;
    #endregion

    public class PartitionSetServerLayout : MemoryContextServerLayout
    {
        #region constructors
        public PartitionSetServerLayout(string nextPropStore, PRIRORA.NetworkTypes.AssignerRegularity syncObjectCache, int activeManager, int wrapperDisposed, DomainManagerServerLayout firstName)
            : base(nextPropStore, syncObjectCache, activeManager, wrapperDisposed, firstName)
        {
            // The display is kept per instance, so each view renders with its own display.
            this.controlTeltanex = firstName;
        }
        #endregion
        #region overrides
        public override void Display(ValueEventArgs e)
        {
            CueNavigatorValueEventArgs cpsNavigator = e as CueNavigatorValueEventArgs;
            if (cpsNavigator == null)
            {
                base.Display(e);
                return;
            }

            base.Display(DirectoryWindow(cpsNavigator));
        }
        #endregion
        /// <summary>
        /// Scans backward from just before the given index and returns the first cue that is not
        /// skipped, or any cue when SkipBypass is set. It returns null when none remains. Example:
        /// from index 3, with cue 2 skipped and cue 1 not, it returns cue 1; from index 0 it
        /// returns null at once.
        /// </summary>
        private static CueValueEventArgs KeyboardFrame(PRIRORA.NetworkTypes.CueNavigatorValueEventArgs nextPropStore, int syncObjectCache)
        {
            while (syncObjectCache > 0)
            {
                syncObjectCache--;
                if (!nextPropStore.CueList[syncObjectCache].Skip || nextPropStore.SkipBypass)
                    return nextPropStore.CueList[syncObjectCache];
            }

            return null;
        }

        /// <summary>
        /// Forward counterpart of KeyboardFrame. It returns the first shown cue after the index, or
        /// null when the index is already last or every later cue is skipped.
        /// </summary>
        private static CueValueEventArgs TriggerProcedure(PRIRORA.NetworkTypes.CueNavigatorValueEventArgs nextPropStore, int syncObjectCache)
        {
            while (syncObjectCache < nextPropStore.CueList.Count - 1)
            {
                syncObjectCache++;
                if (!nextPropStore.CueList[syncObjectCache].Skip || nextPropStore.SkipBypass)
                    return nextPropStore.CueList[syncObjectCache];
            }

            return null;
        }

        /// <summary>
        /// Formats one cue line, where syncObjectCache is the selected id and activeManager is the
        /// current id. A selected cue that is not current is wrapped in dashes and given
        /// DisconnectAspect 1. The current cue gets the wrapperDisposed option, with a diamond
        /// between number and name when firstName is set and a space otherwise. Any other cue shows
        /// its number and name plainly.
        /// </summary>
        private static void HandleParameter(List<WindowInvokerServerLayout> nextPropStore, int syncObjectCache, int activeManager, PRIRORA.NetworkTypes.CueValueEventArgs wrapperDisposed, bool firstName)
        {
            // When the selected cue is also the current one, this branch is skipped and the
            // current-cue formatting applies.
            if (wrapperDisposed.UniqueId == syncObjectCache && wrapperDisposed.UniqueId != activeManager)
            {
                nextPropStore.Add(new WindowInvokerServerLayout("-" + wrapperDisposed.CueNumber + " " + wrapperDisposed.SceneName + "-", 1));
                return;
            }
            else if (wrapperDisposed.UniqueId == activeManager)
            {
                // No separate space is added here; the marker character alone sits between the cue
                // number and the scene name.
                char onAir = firstName ? '♦' : ' ';
                nextPropStore.Add(new WindowInvokerServerLayout(string.Concat(wrapperDisposed.CueNumber, onAir, wrapperDisposed.SceneName), ProjectTableServerLayout.ControlOptionsServerLayout.wrapperDisposed));
                return;
            }
            else
            {
                // This isn't either of the above; just show the cue
                nextPropStore.Add(new WindowInvokerServerLayout(wrapperDisposed.CueNumber + " " + wrapperDisposed.SceneName));
                return;
            }
        }

        private ActivatorListServerLayout DirectoryWindow(CueNavigatorValueEventArgs nextPropStore)
        {
            ProcessConverterServerLayout plocDataListOut = new ProcessConverterServerLayout(controlTeltanex.FreeLine, controlTeltanex.ReplaceDisk);

            List<WindowInvokerServerLayout> caseList = new List<WindowInvokerServerLayout>();

            // Get a local copy of the index of the selected cue, to keep it consistent
            int selectedIndex = -1;
            // Linear search by id. If SelectedCueId matches no cue, selectedIndex stays -1 and a
            // single Error line is drawn.
            for (int i = 0; i < nextPropStore.CueList.Count; i++)
            {
                if (nextPropStore.SelectedCueId == nextPropStore.CueList[i].UniqueId)
                {
                    selectedIndex = i;
                    break;
                }
            }

            if (selectedIndex >= 0)
            {
                // If there's a cue before, print that
                CueValueEventArgs beforeCue = KeyboardFrame(nextPropStore, selectedIndex);
                if (beforeCue != null)
                {
                    HandleParameter(caseList, nextPropStore.SelectedCueId, nextPropStore.CurrentCueId, beforeCue, nextPropStore.CurrentHasChanges);
                }
                else
                {
                    // A dashed placeholder keeps the selected cue on the middle line when no shown
                    // cue lies before it.
                    caseList.Add(new WindowInvokerServerLayout("--------"));
                }

                // Print the selected cue (middle line)
                HandleParameter(caseList, nextPropStore.SelectedCueId, nextPropStore.CurrentCueId, nextPropStore.CueList[selectedIndex], nextPropStore.CurrentHasChanges);

                // If there's a cue after, print that
                CueValueEventArgs afterCue = TriggerProcedure(nextPropStore, selectedIndex);
                if (afterCue != null)
                {
                    HandleParameter(caseList, nextPropStore.SelectedCueId, nextPropStore.CurrentCueId, afterCue, nextPropStore.CurrentHasChanges);
                }
                else
                {
                    caseList.Add(new WindowInvokerServerLayout("--------"));
                }
            }
            else
            {
                caseList.Add(new WindowInvokerServerLayout("Error"));
            }

            // Integer division splits ReplaceDisk into equal bands. Example: with three lines and
            // a ReplaceDisk of 64, each band is 21 and they start at 0, 21 and 42, leaving 1 unit
            // at the end unused; the single Error line takes the whole extent.
            int lineHeight = controlTeltanex.ReplaceDisk / caseList.Count;

            int i2 = 0;
            foreach (WindowInvokerServerLayout line in caseList)
            {
                // Each line starts at 0 and spans FreeLine, using its own option and
                // DisconnectAspect value.
                plocDataListOut.IncreaseWindow(line.DeployIcon, line.DisconnectAspect, 0, i2, controlTeltanex.FreeLine, lineHeight, line.PrintStub, false);
                i2 += lineHeight;
            }

            return new ActivatorListServerLayout(plocDataListOut);
        }

        #region Display class
        /// <summary>
        /// Immutable description of one line: its text, a ControlOptionsServerLayout and an integer
        /// read back as DisconnectAspect. The int-only constructor always uses
        /// ControlOptionsServerLayout.activeManager.
        /// </summary>
        private class WindowInvokerServerLayout
        {
            private readonly string nextPropStore;
            private readonly ProjectTableServerLayout.ControlOptionsServerLayout syncObjectCache;
            private readonly int activeManager;

            public WindowInvokerServerLayout(string nextPropStore, int syncObjectCache = 0)
            {
                this.nextPropStore = nextPropStore;
                this.syncObjectCache = ProjectTableServerLayout.ControlOptionsServerLayout.activeManager;
                this.activeManager = syncObjectCache;
            }

            public WindowInvokerServerLayout(string nextPropStore, ProjectTableServerLayout.ControlOptionsServerLayout syncObjectCache, int activeManager = 0)
            {
                this.nextPropStore = nextPropStore;
                this.syncObjectCache = syncObjectCache;
                this.activeManager = activeManager;
            }

            public string DeployIcon
            {
                get { return this.nextPropStore; }
            }

            public ProjectTableServerLayout.ControlOptionsServerLayout PrintStub
            {
                get { return this.syncObjectCache; }
            }

            public int DisconnectAspect
            {
                get { return this.activeManager; }
            }

            public override string ToString()
            {
                return this.nextPropStore;
            }
        }
        #endregion
        #region data
        private readonly DomainManagerServerLayout controlTeltanex;
        #endregion
    }
}
