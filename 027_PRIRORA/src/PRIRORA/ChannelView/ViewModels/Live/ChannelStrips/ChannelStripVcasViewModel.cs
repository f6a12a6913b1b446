/*
 * Extends VcasViewModel with a label display for the VCA panel name, created by both constructors
 * whatever count the base receives, and bound after the base controls.
 */
using PRIRORA.ChannelView.ViewModels.Common;
using PRIRORA.ChannelView.ViewModels.Live.DetailsWindow;
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace PRIRORA.ChannelView.ViewModels.Live.ChannelStrips
{
    public class ChannelStripVcasViewModel : VcasViewModel
    {
        private LabelDisplayViewModel queryAvailable;
        public ChannelStripVcasViewModel()
        {
            VCAPanelName = new LabelDisplayViewModel();
        }

        public ChannelStripVcasViewModel(int count)
            : base(count)
        {
            VCAPanelName = new LabelDisplayViewModel();
        }
        public LabelDisplayViewModel VCAPanelName
        {
            get { return queryAvailable; }
            private set { queryAvailable = value; }
        }

        /// <summary>
        /// This hides the base method rather than overriding it, so a call through a VcasViewModel
        /// reference runs only the base version and skips VCAPanelName.
        /// </summary>
        public new void LoadInScope(AssignerScope assignerScope)
        {
            base.LoadInScope(assignerScope);
            assignerScope.BuildAssignerControls(
                new Dictionary<IBuildsAssignerControl, string> 
                {
                    { VCAPanelName,   "VCAPanelName" }
                });
        }
    }
}
