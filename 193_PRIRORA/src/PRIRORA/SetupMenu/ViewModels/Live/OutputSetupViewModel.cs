using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace PRIRORA.SetupMenu.ViewModels.Live
{
    /// <summary>
    /// Output setup: the default feed point of channel outputs, built in the setup page's scope as
    /// "ChannelOutputDefaultFeedPoint" (the front panel's surface pairs it with the audio server's
    /// "ChanOutputDefaultFeedPoint").
    /// </summary>
    public sealed class OutputSetupViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public OutputSetupViewModel()
        {
            AddChildren(ChannelOutputDefaultFeedPoint = new BusFeedPointNameAssignerControlViewModel());
        }

        public BusFeedPointNameAssignerControlViewModel ChannelOutputDefaultFeedPoint { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { ChannelOutputDefaultFeedPoint, "ChannelOutputDefaultFeedPoint" },
            });
        }
    }
}
