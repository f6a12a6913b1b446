/*
 * Holds the state for one meter display: a signal meter plus LED, switch and link-mode controls,
 * all added as children and later bound by name through an assigner scope. Expansion works in one
 * of two ways. On a non-master display, a double-click or a derived double touch presses the
 * ToggleExpansion switch, and the MeterAutoExpand LED state that follows sets Expanded. On the
 * master display, the toggle flips Expanded directly and LED changes are ignored. LoadInScope runs
 * after construction so the child controls get their names and index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.GUIUtils;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Networking.StandardControlGroups;

namespace MetersDisplay
{
	/// <summary>
	/// A ViewModel for a single meter display.
	/// </summary>
	public class AssistantSetSymbolSite: ContainerViewModel, ILoadsInAssignerScope
	{
		/// <summary>
		/// ctor
		/// </summary>
        public AssistantSetSymbolSite(int index, bool isMasterMeterDisplay)
		{
            m_index = index;
            m_isMasterMeterDisplay = isMasterMeterDisplay;
			// Fields are assigned inside the calls so that the stored instances are the same
			// objects registered as children, and these are the objects LoadInScope binds by name.
			AddChildren(m_signalMeter = new MeterViewModel(), m_meterVisibility = new LedAssignerControlViewModel(), m_meterAutoExpand = new LedAssignerControlViewModel(), m_channelBarSelect = new LedSwitchAssignerControlViewModel(), m_toggleExpansion = new LedSwitchAssignerControlViewModel());
            AddChildren(LinkMode = new EnumAssignerControlViewModel<PathLinkMode>(), m_linkSelect = new LedSwitchAssignerControlViewModel());

            TheSignalMeter.MaxDisplayBars = 6;

			// After this subscription, every LED change on a non-master display rewrites Expanded,
			// so that display's expansion follows the LED rather than local clicks.
			MeterAutoExpand.BoolStateChanged += OnMeterAutoExpandChanged;

            // Two touch-ups that count as a double touch call OnDoubleTouchUp, which gives touch
            // devices the same ToggleExpanded path as a mouse double-click.
            m_deriveIfDoubleTouchUpFromTouchUp = new DeriveIfDoubleTouchUpFromTouchUp
            {
                ActionToPerformOnDoubleTouchUp = OnDoubleTouchUp
            };

            DoubleClickCommand = new AttachedCommandBehavior.SimpleCommand
            {
                ExecuteDelegate = OnDoubleClick
            };
        }
        /// <summary>
        /// Command invoked when a UI control is double-clicked
        /// </summary>
        public System.Windows.Input.ICommand DoubleClickCommand { get; }

        public MeterViewModel TheSignalMeter { get { return m_signalMeter; } }

		public LedAssignerControlViewModel MeterVisibility { get { return m_meterVisibility; } }
		
		public LedAssignerControlViewModel MeterAutoExpand { get { return m_meterAutoExpand; } }

		public LedSwitchAssignerControlViewModel ChannelBarSelect { get { return m_channelBarSelect; } }
		
		public LedSwitchAssignerControlViewModel ToggleExpansion { get { return m_toggleExpansion; } }

		public EnumAssignerControlViewModel<PathLinkMode> LinkMode { get { return m_linkMode; } private set { m_linkMode = value; } }
		
		public LedSwitchAssignerControlViewModel LinkSelect { get { return m_linkSelect; } }
		

        /// <summary>
        /// Technique to simulate a double-click when the device does not support it
        /// </summary>
        public DeriveIfDoubleTouchUpFromTouchUp DeriveIfDoubleTouchUpFromTouchUp { get { return m_deriveIfDoubleTouchUpFromTouchUp; } }

		/// <summary>
		/// Gets or sets whether or not the display is expanded.
		/// </summary>
		public bool Expanded
        {
			get
			{
                return m_expanded;
			}
			set
			{
                // The early return skips PropertyChanged when the value is unchanged, so when the
                // LED handler sets the current value again, no notification is raised.
                if (value == m_expanded)
					return; // No changes necessary.

                m_expanded = value;
                OnPropertyChanged("Expanded");
			}
		}

        public void OnMeterAutoExpandChanged(object sender, EventArgs e)
		{
            // The master display ignores the LED, so ToggleExpanded is the only path that changes
            // its Expanded.
            if (!m_isMasterMeterDisplay)
                Expanded = MeterAutoExpand.BoolLedState;
		}

		/// <summary>
		/// Invoked when the display is double-clicked or double-touched.
		/// </summary>
		public void ToggleExpanded()
		{
            // A non-master display only sends a press here. Expanded changes later, when
            // MeterAutoExpand reports its new LED state to OnMeterAutoExpandChanged. For example,
            // a double-click on a collapsed display sends a press, the LED turns on, and Expanded
            // then becomes true.
            if (!m_isMasterMeterDisplay)
				ToggleExpansion.SendPress();
			else
				Expanded = !Expanded;
		}

        /// <summary>
        /// Load this view model in the context of an Assigner Scope
        /// </summary>
        /// <param name="assignerScope"></param>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // The supplied scope is disposed when this method exits.
            using (assignerScope)
            {
                // Regular is set to this display's index before building, so all seven controls
                // below are built at that index. For example, an index of 4 gives Regular 4 for
                // each of them.
                assignerScope.Regular = m_index;
                assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    {TheSignalMeter, "SignalMeter"},
                    {MeterVisibility, "MeterVisibility"},
                    {MeterAutoExpand, "MeterAutoExpand"},
                    {ChannelBarSelect, "ChannelBarSelect"},
                    {ToggleExpansion, "ToggleExpansion"},
                    {LinkMode, "GlobalControls.LinkMode"},// Shared Across Buses
                    {LinkSelect, "GlobalControls.SelectSwitch"}
                });
            }
        }

        readonly int m_index;
        readonly bool m_isMasterMeterDisplay;
        /// <summary>
        /// Starts false, so every display begins collapsed until a toggle or an LED change.
        /// </summary>
        bool m_expanded;

		const int m_maxDisplayBars = 6;
        readonly MeterViewModel m_signalMeter;
        readonly LedAssignerControlViewModel m_meterVisibility;
        readonly LedAssignerControlViewModel m_meterAutoExpand;
        readonly LedSwitchAssignerControlViewModel m_channelBarSelect;
        readonly LedSwitchAssignerControlViewModel m_toggleExpansion;
        EnumAssignerControlViewModel<PathLinkMode> m_linkMode;
        readonly LedSwitchAssignerControlViewModel m_linkSelect;
        readonly DeriveIfDoubleTouchUpFromTouchUp m_deriveIfDoubleTouchUpFromTouchUp;

        /// <summary>
        /// Invoked when a double touch is derived from two touch-ups
        /// </summary>
        void OnDoubleTouchUp()
        {
            ToggleExpanded();
        }

        void OnDoubleClick(object parameter)
        {
            ToggleExpanded();
        }
    }
}
