using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace PRIRORA.SetupMenu.ViewModels.Live
{
    /// <summary>
    /// Solo setup: the solo mode switches and the default feed point of solo buses A and B, built
    /// in the setup page's scope under the control names the front panel's surface lists.
    /// </summary>
    public sealed class SoloSetupViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public SoloSetupViewModel()
        {
            AddChildren(
                AdditiveSoloA = new LedSwitchAssignerControlViewModel(),
                AdditiveSoloB = new LedSwitchAssignerControlViewModel(),
                InputSoloPriority = new LedSwitchAssignerControlViewModel(),
                BroadcastSoloMode = new LedSwitchAssignerControlViewModel(),
                PreFaderSoloFollowsPan = new LedSwitchAssignerControlViewModel(),
                PostFaderSoloFollowsPan = new LedSwitchAssignerControlViewModel(),
                SoloADefaultFeedPoint = new BusFeedPointNameAssignerControlViewModel(),
                SoloBDefaultFeedPoint = new BusFeedPointNameAssignerControlViewModel(),
                SoloInPlace = new LedSwitchAssignerControlViewModel());
        }

        public LedSwitchAssignerControlViewModel AdditiveSoloA { get; private set; }

        public LedSwitchAssignerControlViewModel AdditiveSoloB { get; private set; }

        public LedSwitchAssignerControlViewModel InputSoloPriority { get; private set; }

        public LedSwitchAssignerControlViewModel BroadcastSoloMode { get; private set; }

        public LedSwitchAssignerControlViewModel PreFaderSoloFollowsPan { get; private set; }

        public LedSwitchAssignerControlViewModel PostFaderSoloFollowsPan { get; private set; }

        /// <summary>
        /// Solo bus A's default feed point; the solo setup page sets it by the feed point's name.
        /// </summary>
        public BusFeedPointNameAssignerControlViewModel SoloADefaultFeedPoint { get; private set; }

        /// <summary>
        /// Solo bus B's default feed point.
        /// </summary>
        public BusFeedPointNameAssignerControlViewModel SoloBDefaultFeedPoint { get; private set; }

        public LedSwitchAssignerControlViewModel SoloInPlace { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { AdditiveSoloA, "AdditiveSoloA" },
                { AdditiveSoloB, "AdditiveSoloB" },
                { InputSoloPriority, "InputSoloPriority" },
                { BroadcastSoloMode, "BroadcastSoloMode" },
                { PreFaderSoloFollowsPan, "PreFaderSoloFollowsPan" },
                { PostFaderSoloFollowsPan, "PostFaderSoloFollowsPan" },
                { SoloADefaultFeedPoint, "SoloADefaultFeedPoint" },
                { SoloBDefaultFeedPoint, "SoloBDefaultFeedPoint" },
                { SoloInPlace, "SoloInPlace" },
            });
        }
    }
}
