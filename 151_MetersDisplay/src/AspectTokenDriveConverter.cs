/*
 * Holds the view model for one meter strip: a signal meter plus its assigner-bound LED, switch and
 * link-mode controls, and whether the strip is expanded. A double touch-up and a double click both
 * end in SearchAndAddCommand. That method either sends a press to the ToggleExpansion switch or,
 * for the master meter, flips Expanded directly. For non-master strips, changes in the
 * MeterAutoExpand LED also drive Expanded. LoadInScope binds every child control to its assigner
 * name under this strip's id.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.GUIUtils;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace MetersDisplay
{
    public class AspectTokenDriveConverter : ContainerViewModel, ILoadsInAssignerScope
    {
        private readonly int assignerId;
        private readonly bool forMasterMeter;
        private bool expanded;
        private const int m_maxDisplayBars = 6;    // The maximum number of audio displays in the signal meter

        public AspectTokenDriveConverter(int assignerId, bool forMasterMeter)
        {
            this.assignerId = assignerId;
            this.forMasterMeter = forMasterMeter;
            AddChildren(
                TheSignalMeter = new MeterViewModel(),
                MeterVisibility = new LedAssignerControlViewModel(),
                MeterAutoExpand = new LedAssignerControlViewModel(),
                ChannelBarSelect = new LedSwitchAssignerControlViewModel(),
                ToggleExpansion = new LedSwitchAssignerControlViewModel()
                );
            AddChildren(
                LinkMode = new EnumAssignerControlViewModel<PathLinkMode>(),
                LinkSelect = new LedSwitchAssignerControlViewModel()
                );
            // Caps the meter at the six bars named by m_maxDisplayBars before any controls are
            // built.
            TheSignalMeter.MaxDisplayBars = m_maxDisplayBars;
            // A double touch-up runs ConnectVectorAndAddCommand, which only calls
            // SearchAndAddCommand, so touch and mouse reach the same toggle.
            DeriveIfDoubleTouchUpFromTouchUp = new DeriveIfDoubleTouchUpFromTouchUp {ActionToPerformOnDoubleTouchUp = ConnectVectorAndAddCommand};
            // A double click goes through SortPluginAndAddCommand, which ignores its command
            // parameter and calls SearchAndAddCommand.
            DoubleClickCommand = new AttachedCommandBehavior.SimpleCommand {ExecuteDelegate = SortPluginAndAddCommand};
            // Keeps Expanded in step with the auto-expand LED, but only for non-master strips.
            MeterAutoExpand.BoolStateChanged += ToggleDatabaseAndAddCommand;
        }

        public MeterViewModel TheSignalMeter { get; }
        public LedAssignerControlViewModel MeterVisibility { get; }
        public LedAssignerControlViewModel MeterAutoExpand { get; }
        public LedSwitchAssignerControlViewModel ChannelBarSelect { get; }
        public LedSwitchAssignerControlViewModel ToggleExpansion { get; }
        public EnumAssignerControlViewModel<PathLinkMode> LinkMode { get; private set; }
        public LedSwitchAssignerControlViewModel LinkSelect { get; }
        public DeriveIfDoubleTouchUpFromTouchUp DeriveIfDoubleTouchUpFromTouchUp { get; }


        public bool Expanded
        {
            get => expanded;
            set
            {
                // Returning early on an unchanged value stops repeated PropertyChanged
                // notifications when the auto-expand LED re-sends the same state.
                if (value == expanded) return;
                expanded = value;
                OnPropertyChanged();
            }
        }

        public void ToggleDatabaseAndAddCommand(object sender, EventArgs e)
        {
            // The master meter ignores the auto-expand LED; it is expanded only through
            // SearchAndAddCommand.
            if (!forMasterMeter)
            {
                Expanded = MeterAutoExpand.BoolLedState;
            }
        }

        public ICommand DoubleClickCommand { get; }

        public void SearchAndAddCommand()
        {
            if (!forMasterMeter)
            {
                // A non-master strip does not change Expanded here; it only sends a press to its
                // ToggleExpansion switch.
                ToggleExpansion.SendPress();
            }
            else
            {
                // The master meter toggles locally, so false becomes true and true becomes false
                // on each double click.
                Expanded = !Expanded;
            }
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            using (assignerScope)
            {
                // Tags the controls built below with this strip's id: 1 to 12 for the strips and 0
                // for the master, as PathLoaderDriveConverter creates them.
                assignerScope.Regular = assignerId;

                // Maps each child to its assigner control name; LinkMode and LinkSelect sit under
                // the GlobalControls names, unlike the strip's own controls.
                assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    {TheSignalMeter, "SignalMeter"},
                    {MeterVisibility, "MeterVisibility"},
                    {MeterAutoExpand, "MeterAutoExpand"},
                    {ChannelBarSelect, "ChannelBarSelect"},
                    {ToggleExpansion, "ToggleExpansion"},
                    {LinkMode, "GlobalControls.LinkMode"},
                    {LinkSelect, "GlobalControls.SelectSwitch"}
                });
            }
        }

        private void ConnectVectorAndAddCommand()
        {
            SearchAndAddCommand();
        }

        private void SortPluginAndAddCommand(object o)
        {
            SearchAndAddCommand();
        }
    }
}
