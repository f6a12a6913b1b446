using PRIRORA.UIFramework.Assigner;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PRIRORA.SetupMenu.ViewModels.Live
{
    /// <summary>
    /// Rehearse mode setup: the global rehearse mode switch, and for each of the eight recorder
    /// groups its name and its rehearse switch ("Group{n}RehearseModeName"/"Group{n}RehearseModeCtrl",
    /// n from 1, as the front panel's surface lists them).
    /// </summary>
    public sealed class RehearseModeSetupViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private const int GroupCount = 8;

        public RehearseModeSetupViewModel()
        {
            AddChildren(GlobalRehearseMode = new LedSwitchAssignerControlViewModel());
            AddChildren(GroupNames = new ReadOnlyCollection<StringAssignerControlViewModel>(Enumerable.Range(0, GroupCount).Select(_ => new StringAssignerControlViewModel()).ToList()));
            AddChildren(GroupRehearseModes = new ReadOnlyCollection<LedSwitchAssignerControlViewModel>(Enumerable.Range(0, GroupCount).Select(_ => new LedSwitchAssignerControlViewModel()).ToList()));
        }

        public LedSwitchAssignerControlViewModel GlobalRehearseMode { get; private set; }

        /// <summary>
        /// The names of groups 1 to 8, in group order.
        /// </summary>
        public ReadOnlyCollection<StringAssignerControlViewModel> GroupNames { get; private set; }

        /// <summary>
        /// The rehearse switches of groups 1 to 8, in group order.
        /// </summary>
        public ReadOnlyCollection<LedSwitchAssignerControlViewModel> GroupRehearseModes { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            var controlNameByBuilder = new Dictionary<IBuildsAssignerControl, string>
            {
                { GlobalRehearseMode, "GlobalRehearseModeCtrl" }
            };
            for (int group = 1; group <= GroupCount; ++group)
            {
                controlNameByBuilder.Add(GroupNames[group - 1], String.Format("Group{0}RehearseModeName", group));
                controlNameByBuilder.Add(GroupRehearseModes[group - 1], String.Format("Group{0}RehearseModeCtrl", group));
            }
            assignerScope.BuildAssignerControls(controlNameByBuilder);
        }
    }
}
