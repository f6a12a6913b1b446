/*
 * Creates eight switches and eight faders, each fader with a secondary value, and registers both
 * collections as children. LoadInScope binds them to the assigner on a cloned scope with the name
 * prefix GenericOsc. and indices 0 to 7.
 */
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ChannelView.ViewModels.Live.DetailsWindow.ExternalControl
{
    public class GenericOscViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Sets both the collection sizes and the loop bound in LoadInScope, so Switches[counter]
        /// and Faders[counter] exist for every index the loop reaches.
        /// </summary>
        const int controlCount = 8;
        readonly ObservableCollection<LedSwitchAssignerControlViewModel> _switches;
        readonly ObservableCollection<SelectableRealAssignerControlData> _faders;

        public GenericOscViewModel()
        {
            // Range(1, controlCount) only decides how many items are made; the index value itself
            // is never used.
            AddChildren((_switches = new ObservableCollection<LedSwitchAssignerControlViewModel>(Enumerable.Range(1, controlCount).Select(index => new LedSwitchAssignerControlViewModel()))));
            AddChildren((_faders = new ObservableCollection<SelectableRealAssignerControlData>(Enumerable.Range(1, controlCount).Select(index => new SelectableRealAssignerControlData(false, new RealAssignerControlViewModel())))));
        }

        public string GenericOscBannerImageName { get { return "banner_osc.png"; } }

        #region Implementation of switches and Faders

        public ObservableCollection<LedSwitchAssignerControlViewModel> Switches { get { return _switches; } }

        public ObservableCollection<SelectableRealAssignerControlData> Faders { get { return _faders; } }

        #endregion

        public void LoadInScope(AssignerScope assignerScope)
        {
            // NamePrefix and Index are changed on the clone, so the caller's scope keeps its own
            // values.
            var cloneScope = (AssignerScope) assignerScope.Clone();

            cloneScope.NamePrefix = "GenericOsc.";

            for (int counter = 0; counter < controlCount; counter++)
            {
                // The switch, the fader and its secondary value at one position share this Index,
                // while controls at different positions share a name and differ only by Index.
                cloneScope.Index = counter;
                cloneScope.BuildAssignerControl(Switches[counter], "Switch");
                cloneScope.BuildAssignerControl(Faders[counter], "Fader");
                cloneScope.BuildAssignerControl(Faders[counter].SecondaryRealValueViewModel, "SecondaryFader");
            }
        }
    }
}
