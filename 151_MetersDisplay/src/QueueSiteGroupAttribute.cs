using System.Collections.Generic;
using System.Windows.Input;
using PRIRORA.GUIUtils;
using PRIRORA.UIFramework.Assigner;

namespace MetersDisplay
{
	/// <summary>
	/// View model for the meters of the display.
	/// </summary>
	public class QueueSiteGroupAttribute : ContainerViewModel, ILoadsInAssignerScope
	{
		#region Data
		readonly int m_assignerFlags;
		readonly bool m_isRemote;
		readonly MeterViewModel _mMeterViewModel;
        readonly LedAssignerControlViewModel _mMeterVisibility;
		readonly LedAssignerControlViewModel _mMeterAutoExpand;
		readonly LedSwitchAssignerControlViewModel _mChannelBarSelect;
		readonly LedSwitchAssignerControlViewModel _mToggleExpansion;
		bool m_expanded;
		/// <summary>
		/// The signal meter never shows more than six bars.
		/// </summary>
		const int m_maxDisplayBars = 6;
		readonly DeriveIfDoubleTouchUpFromTouchUp _deriveIfDoubleTouchUpFromTouchUp;
		#endregion // Data

		/// <summary>
		/// Initializes a new instance of the <see cref="QueueSiteGroupAttribute"/> class.
		/// </summary>
		/// <param name="assignerFlags">The assigner flags.</param>
		/// <param name="isRemote">whether or not this is an AAM and is remote</param>
		public QueueSiteGroupAttribute(int assignerFlags, bool isRemote)
		{
			m_assignerFlags	= assignerFlags;
			m_isRemote		= isRemote;
			_mMeterViewModel = new MeterViewModel();
			// Children are added in this order, and the meter view model exists before its bar
			// limit is set.
			AddChildren(_mMeterViewModel,
				        _mMeterVisibility = new LedAssignerControlViewModel(),
				        _mMeterAutoExpand = new LedAssignerControlViewModel(),
				        _mChannelBarSelect = new LedSwitchAssignerControlViewModel(),
				        _mToggleExpansion = new LedSwitchAssignerControlViewModel());
			TheSignalMeter.MaxDisplayBars = m_maxDisplayBars;
			_deriveIfDoubleTouchUpFromTouchUp = new DeriveIfDoubleTouchUpFromTouchUp
							   			{ ActionToPerformOnDoubleTouchUp = OnDoubleTouchUp, ActionToPerformOnSingleTouchUp = OnSingleTouchUp};
			DoubleClickCommand = new AttachedCommandBehavior.SimpleCommand {ExecuteDelegate = OnDoubleClick};
			// Auto-expand changes drive Expanded only on a local panel; a remote panel ignores
			// them.
			MeterAutoExpand.BoolStateChanged += FindSelectionAndClearServer;
		}

		#region Properties
		/// <summary>
		/// Gets the signal meter.
		/// </summary>
		/// <value>The signal meter.</value>
		public MeterViewModel TheSignalMeter
		{
			get { return _mMeterViewModel; }
		}

		public LedAssignerControlViewModel MeterVisibility
		{
			get { return _mMeterVisibility; }
		}

		public LedAssignerControlViewModel MeterAutoExpand
		{
			get { return _mMeterAutoExpand; }
		}

		public LedSwitchAssignerControlViewModel ChannelBarSelect
		{
			get { return _mChannelBarSelect; }
		}

		public LedSwitchAssignerControlViewModel ToggleExpansion
		{
			get { return _mToggleExpansion; }
		}
		public DeriveIfDoubleTouchUpFromTouchUp DeriveIfDoubleTouchUpFromTouchUp
		{
			get { return _deriveIfDoubleTouchUpFromTouchUp; }
		}

		/// <summary>Gets or sets a value indicating whether [expanded]. </summary>
		/// <value><c>true</c> if expanded; otherwise, <c>false</c>.</value>
		public bool Expanded { get { return m_expanded; }
			set
			{
				// PropertyChanged is raised only on a real change, so setting the same value does
				// nothing.
				if(value != m_expanded)
				{
					m_expanded = value;
					OnPropertyChanged(nameof(Expanded));
				}
			} }
		#endregion // Properties

		#region handlers
		/// <summary>Event handler to tell us when the state has changed for the meter auto expand control</summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The event.</param>
		public void FindSelectionAndClearServer(object sender, System.EventArgs e)
		{
			if (!m_isRemote)
				Expanded = MeterAutoExpand.BoolLedState;
		}

		public ICommand DoubleClickCommand { get; } //is the two fingered touch command, expand Meters

		#endregion handlers
		#region Event Handlers
		// we need to send 2 different messages depending on whether we are remote or not
		public void CopyPageAndClearServer()
		{
			// A local panel asks the console to toggle expansion and waits for its reply; a remote
			// panel toggles itself.
			if (!m_isRemote)
				ToggleExpansion.SendPress();
			else// if it is a remote AAM
				Expanded = !Expanded;
		}

		#endregion Event Handlers
		#region Implementation of ILoadsInAssignerScope
		/// <summary>
		/// Loads the in assigner scope.
		/// </summary>
		/// <param name="assignerScope">The assigner scope</param>
		public void LoadInScope(AssignerScope assignerScope)
		{
			// The scope is disposed when loading ends, even if building a control throws.
			using (assignerScope)
			{
				// Flags must be set before the controls are built so each control is created under
				// them.
				assignerScope.Regular = m_assignerFlags;
				assignerScope.BuildAssignerControls( new Dictionary<IBuildsAssignerControl, string>
										   {
                                               { TheSignalMeter,    "SignalMeter"},
                                               { MeterVisibility,   "MeterVisibility" },
											   { MeterAutoExpand,	"MeterAutoExpand" },
											   { ChannelBarSelect,   "ChannelBarSelect" },
											   { ToggleExpansion,   "ToggleExpansion" }
										   });
			}
		}
		#endregion // Implementation of ILoadsInAssignerScope

		#region Helpers

		void OnDoubleTouchUp()
		{
			CopyPageAndClearServer();
		}

		void OnSingleTouchUp()
		{
			// A single touch only ever turns channel bar select on, never off.
			ChannelBarSelect.SendOn();
		}

		void OnDoubleClick(object parameter)
		{
			CopyPageAndClearServer();
		}
		#endregion helpers
	}
}
