/*
 * Models the timing panel, made of a "TimeSelected" select switch and a delay model added as a
 * child. Load runs the base load first, then loads the scoped children per console under the
 * "Time." prefix.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Delay;
using PRIRORA.UIFramework;

namespace PRIRORA.SmallScreen.Shared.Data.PathDetails
{
    public class TimeVm : SelectablePanelViewModel
    {
        public TimeVm()
        {
            // PanelSelect is assigned inside the initializer, so it exists before any other member
            // reads it.
            SelectableViewControls = new Dictionary<string, LedSwitchAssignerControlViewModel>() { { "TimeSelected", PanelSelect = new LedSwitchAssignerControlViewModel() } };
            AddChildren( Delay = new DelayViewModel() );
        }

        #region Public Properties

        public LedSwitchAssignerControlViewModel PanelSelect { get; private set; }
        public DelayViewModel Delay { get; private set; }

        #endregion Public Properties

        public override void Load()
        {
            base.Load();
            using ( var _ = new AssignerScope
            {
                Regularity = AssignerRegularity.PerConsole,
                Regular = 1,
                Index = 0,
                NamePrefix = "Time."
            } )
            {
                // This is the only scoped load here, so the Delay child gets its settings from
                // this "Time." scope.
                LoadAllScopedChildren( _ );
            }
        }
    }
}
