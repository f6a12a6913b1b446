using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.FrontPanel.Data.Automation.CueDetails;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.CueAutomation;
using Xunit;

namespace PRIRORA.Tests.FrontPanel.Data
{
    /// <summary>
    /// The automation screen's cue details panels: each shows the selected cue's value and hands an
    /// edit to the cue list.
    /// </summary>
    public class CueDetailsPanelsTests
    {
        private sealed class CueList : IReportsCueListSelected, IUpdatesCueInformation
        {
            public CueValueEventArgs SelectedCue { get; private set; }
            public event EventHandler SelectedCueChanged;
            public readonly List<object> Sent = new List<object>();

            public void Select(int groupId, string notes)
            {
                SelectedCue = new CueValueEventArgs(false, "1", 11, 0, null, new InputActionEventArgs[0], new OutputActionEventArgs[0],
                    "Scene", 0, null, new CueGroupId(groupId), notes, false);
                SelectedCueChanged?.Invoke(this, EventArgs.Empty);
            }

            public void SetGroupValue(int groupId) => Sent.Add(groupId);
            public void SetCueNewNotes(string newNotes) => Sent.Add(newNotes);
        }

        [Fact]
        public void GroupPanelShowsTheSelectedCuesGroupInItsColourAndSendsTheGroupChosen()
        {
            var cueList = new CueList();
            var group = new GroupViewModel(cueList, cueList);
            var changed = new List<string>();
            group.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            cueList.Select(4, "");
            group.SetGroup(7);

            Assert.Equal(4, group.SelectedCueGroup);
            Assert.Contains(nameof(GroupViewModel.SelectedCueGroup), changed);
            Assert.Equal(new object[] { 7 }, cueList.Sent);
            Assert.Equal(new[] { 5, 4, 1, 7, 2, 10, 3, 9, 6, 8 }, group.GroupIds.Select(g => g.GroupId));
            // The colours come from the settings file that ships beside DisplayUtils (the config
            // folder, which the platform names, holds none here).
            var platform = ProcessUtil.SoftwarePlatform;
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            try
            {
                Assert.Equal(LedColourType.Yellow, group.GroupIds.Single(g => g.GroupId == 4).GroupColour);
            }
            finally
            {
                ProcessUtil.SetSoftwarePlatform(platform);
            }
        }

        [Fact]
        public void SceneNotesPanelShowsTheSelectedCuesNotesAndSendsTheNotesApplied()
        {
            var cueList = new CueList();
            var notes = new SceneNotesViewModel(cueList, cueList);
            var shown = new List<string>();
            notes.SelectedCueNotesChanged += (s, e) => shown.Add(notes.SelectedCueNotes);

            Assert.Equal("", notes.SelectedCueNotes);
            cueList.Select(1, "Band on");
            notes.Apply("Band off");

            Assert.Equal(new[] { "Band on" }, shown);
            Assert.Equal(new object[] { "Band off" }, cueList.Sent);
        }
    }
}
