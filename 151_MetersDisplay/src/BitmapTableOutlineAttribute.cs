/*
 * View model for one meter strip: a signal meter limited to six bars plus LED, switch and link
 * controls, all added as children. LoadInScope binds each control to an assigner control name
 * under the strip's regular number. Double-touch and double-click both lead to
 * ProcessPaneAndReplacePage. There a non-master strip sends a press on ToggleExpansion, while the
 * master strip flips Expanded directly. For non-master strips, changes to the MeterAutoExpand LED
 * state are copied into Expanded.
 */
using PRIRORA.NetworkTypes.Enums;
using Options;
using PRIRORA.AssignerLib;
using PRIRORA.GUIUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using AttachedCommandBehavior;

namespace MetersDisplay
{
    /// <summary>
    /// View model for a single meter display and the assigner controls that belong to it.
    /// </summary>
    public class BitmapTableOutlineAttribute : ContainerViewModel,
                                           ILoadsInAssignerScope
    {
        
        /// <summary>
        /// This is the regular number written into the assigner scope; the container passes 1 to 12
        /// for the strips and 0 for the master.
        /// </summary>
        readonly int meterRegular;

        /// <summary>
        /// Chooses how expansion is driven: the master toggles Expanded locally, and other strips
        /// go through their assigner controls.
        /// </summary>
        readonly bool isMasterMeter;

        const int m_maxDisplayBars = 6;

        public BitmapTableOutlineAttribute(int regular, bool isMaster)
        {
            meterRegular = regular;
            isMasterMeter = isMaster;
            // Children are registered here so the container can handle them along with this view
            // model.
            AddChildren(TheSignalMeter = new MeterViewModel(), MeterVisibility = new LedAssignerControlViewModel(), MeterAutoExpand = new LedAssignerControlViewModel(), ChannelBarSelect = new LedSwitchAssignerControlViewModel(),
                        ToggleExpansion = new LedSwitchAssignerControlViewModel());
            AddChildren(LinkMode = new EnumAssignerControlViewModel<PathLinkMode>(), LinkSelect = new LedSwitchAssignerControlViewModel());

            // Caps the meter at six bars.
            TheSignalMeter.MaxDisplayBars = m_maxDisplayBars;

            doubleTouchHandler = new DeriveIfDoubleTouchUpFromTouchUp
            {
                ActionToPerformOnDoubleTouchUp = OnDoubleTouchUp
            };
            DoubleClickCommand = new SimpleCommand
            {
                ExecuteDelegate = OnDoubleClick
            };
            // Lets the MeterAutoExpand LED drive Expanded whenever its state changes.
            MeterAutoExpand.BoolStateChanged += UncheckReferenceAndReplacePage;

        }

        public MeterViewModel TheSignalMeter { get; } 

        public LedAssignerControlViewModel MeterVisibility { get; }

        public LedAssignerControlViewModel MeterAutoExpand { get; }

        public LedSwitchAssignerControlViewModel ChannelBarSelect { get; }
        
        public LedSwitchAssignerControlViewModel ToggleExpansion { get; }
        
        public EnumAssignerControlViewModel<PathLinkMode> LinkMode { get; private set; }

        public LedSwitchAssignerControlViewModel LinkSelect { get; }

        public void UncheckReferenceAndReplacePage(object sender, EventArgs e)
        {
            //If meter is in "on" mode, expand it
            if (!isMasterMeter)
            {
                // The master strip ignores the auto-expand LED, so only its own double-click or
                // double-touch changes its Expanded.
                Expanded = MeterAutoExpand.BoolLedState;
            }
        }

        public DeriveIfDoubleTouchUpFromTouchUp DeriveIfDoubleTouchUpFromTouchUp
        {
            get { return doubleTouchHandler; }
        }
        
        bool expanded;
        
        readonly DeriveIfDoubleTouchUpFromTouchUp doubleTouchHandler;
        
        public bool Expanded
        {
            get { return expanded; }
            set
            {
                // PropertyChanged is raised only on a real change, so setting the same value
                // notifies nobody.
                if (value == expanded) return;
                expanded = value;
                OnPropertyChanged("Expanded");
            }
        }

        public ICommand DoubleClickCommand { get; }


        public void ProcessPaneAndReplacePage()
        {
            if (! isMasterMeter)
            {
                //We have to do this because the meter manager will not expand or contract a meter that is in "on" mode
                ToggleExpansion.SendPress();
                return;
            }

            // Only the master strip reaches this line, e.g. false becomes true on the first
            // double-click.
            Expanded = !Expanded;
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            using (assignerScope)
            {
                // Set before building, so every control below is built under this strip's number,
                // for example 3 for the third strip.
                assignerScope.Regular = meterRegular;
            
                // Each child view model is keyed to its assigner control name. The two
                // GlobalControls entries tie this strip's LinkMode and LinkSelect to shared global
                // names.
                assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    [TheSignalMeter] = "SignalMeter",
                    [MeterVisibility] = "MeterVisibility",
                    [MeterAutoExpand] = "MeterAutoExpand",
                    [ChannelBarSelect] = "ChannelBarSelect",
                    [ToggleExpansion] = "ToggleExpansion",
                    [LinkMode] = "GlobalControls.LinkMode",
                    [LinkSelect] = "GlobalControls.SelectSwitch"
                });
            }
        }

        /// <summary>
        /// Double-touch takes the same path as double-click.
        /// </summary>
        void OnDoubleTouchUp()
        {
            ProcessPaneAndReplacePage();
        }

        void OnDoubleClick(object parameter)
        {
            ProcessPaneAndReplacePage();
        }

    }
}
