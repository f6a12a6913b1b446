/*
 * Draws a centre-zero bar that grows upward for positive decibel readings and downward for
 * negative ones. OnRenderSizeChanged gives each direction half of the grid height. Update sets
 * upperLevel and lowerLevel so that the half matching the reading's sign shows the fill and the
 * other half stays fully unfilled. A shared static DispatcherTimer drives the tick handler while
 * the control is loaded and visible, and each tick keeps the reading with the largest magnitude.
 * Changing BarNo only copies it to m_meterBarIndex, so a bar is chosen only when SingleMeterBars
 * next changes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PRIRORA.WpfCustomControls;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;

namespace BrariTor
{
	/// <summary>
	/// Interaction logic for BidirectionalMeterBar.xaml
	/// </summary>
	internal partial class BidirectionalMeterBar : UserControl
	{
		// ====================================================================
		// BidirectionalMeterBar
		// ====================================================================

		// Private Constants
		private const double INIT_DISPLAY_DB_VAL = 0.0; // units: display db

		// Private Variables
		private List<int> m_meterNums;
		/// <summary>
		/// Copy of BarNo kept by OnBarNoPropertyChanged; MeterInfo and the list handler index with
		/// it.
		/// </summary>
		private int m_meterBarIndex;
		private double m_meterVal = 0;
		private double m_fillFraction = 0;
		private double m_fillLen = 0;
		/// <summary>
		/// Unfilled lengths of the two halves; the half not in use is held at m_barLen.
		/// </summary>
		private double m_upperLvlLen = 0;
		private double m_lowerLvlLen = 0;
		/// <summary>
		/// Set whenever either length changes, so both controls are written together; cleared after
		/// the write.
		/// </summary>
		private bool m_lvlChanged = false;
		private double m_barLen = 0;

		private List<MeterFormatConverter.SingleMeterBarInfo> m_singleMeterBars = new List<MeterFormatConverter.SingleMeterBarInfo>();
		/// <summary>
		/// Display type handed to IncreasePane; nothing here changes it.
		/// </summary>
		private MeterDisplayType m_meterDisplayType = MeterDisplayType.LevelVbpDiffInverted;

		// Construction
		public BidirectionalMeterBar()
		{
			m_meterNums = new List<int>();
			InitializeComponent();

			if (s_refreshTimer == null)
			{
				s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send);
				s_refreshTimer.Interval = TimeSpan.FromMilliseconds(MeterSlots.TeltanexContext.firstTimer);
				s_refreshTimer.IsEnabled = true;
			}
		}

		/// <summary>
		/// Shared by every instance; only the first constructor creates it.
		/// </summary>
		private static DispatcherTimer s_refreshTimer = null;

		// Public Properties
		public static readonly DependencyProperty BarNoProperty = DependencyProperty.Register("BarNo", typeof(int),
			typeof(BidirectionalMeterBar), new UIPropertyMetadata(-1, OnBarNoPropertyChanged));

		public static readonly DependencyProperty SingleMeterBarsProperty =
			DependencyProperty.Register("SingleMeterBars", typeof(List<MeterFormatConverter.SingleMeterBarInfo>),
				typeof(BidirectionalMeterBar), new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

		private MeterFormatConverter.SingleMeterBarInfo MeterInfo
		{
			get
			{
				if (m_meterBarIndex < 0 || m_meterBarIndex >= m_singleMeterBars.Count)
				{
					return null;
				}

				return m_singleMeterBars[m_meterBarIndex];
			}
		}

		private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			BidirectionalMeterBar meter = (BidirectionalMeterBar)source;
			meter.m_meterBarIndex = meter.BarNo;
		}
		
		public int BarNo
		{
			get { return (int)GetValue(BarNoProperty); }
			set { SetValue(BarNoProperty, value); }
		}

		/// <summary>
		/// A null list or an out-of-range index collapses the control; otherwise the reading is
		/// reset to 0 dB and the bar is shown.
		/// </summary>
		private static void OnSingleMeterBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			BidirectionalMeterBar meter = (BidirectionalMeterBar)source;
			meter.m_singleMeterBars.Clear();

			if (meter.SingleMeterBars == null)
			{
				meter.Visibility = Visibility.Collapsed;
				return;
			}

			meter.m_singleMeterBars.AddRange(meter.SingleMeterBars.ToArray());
			if (meter.m_meterBarIndex < 0 || meter.m_meterBarIndex >= meter.m_singleMeterBars.Count)
			{
				meter.Visibility = Visibility.Collapsed;
				return;
			}

			if (meter.MeterInfo != null)
			{
				meter.m_meterNums.Clear();
				foreach (MeterEntry m in meter.MeterInfo.MeterEntries)
				{
					meter.m_meterNums.Add(m.MeterNum);
				}
			}

			meter.m_meterVal = INIT_DISPLAY_DB_VAL;
			meter.Update();

			meter.Visibility = Visibility.Visible;
		}

		public List<MeterFormatConverter.SingleMeterBarInfo> SingleMeterBars
		{
			get { return (List<MeterFormatConverter.SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty); }
			set { SetValue(SingleMeterBarsProperty, value); }
		}

		// Event Handlers
		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			base.OnRenderSizeChanged(sizeInfo);
			// Halved because each direction spans from the centre to one end of the grid.
			m_barLen = meterGrid.ActualHeight / 2;
			Update();
		}

		private void s_refreshTimer_Tick(object sender, EventArgs e)
		{
			try
			{
				Utils.ControlProviderPaneSite.CloseConfig("BidirectionalMeterBar.RefreshTimerTick");

				// Starts at 0 dB so that only readings away from the centre replace it.
				double dbVal = 0.0;
				if (MeterInfo != null && this.IsVisible)
				{
					foreach (MeterEntry m in MeterInfo.MeterEntries)
					{
						double v = MeterSlots.AddinLayout.AttachAssistant(m.MeterNum, m.MeterType);
						double vdb;
						if (double.IsNaN(v) || v <= 0)
						{ // nothing to display
							vdb = INIT_DISPLAY_DB_VAL;
						}
						else
						{ // convert to display db
							// Readings below 1.0 give negative dB and draw downward; readings
							// above 1.0 give positive dB and draw upward.
							vdb = 20 * Math.Log10(v);
						}

						// Keeps the reading farthest from 0 dB whatever its sign: +3 and -8 dB
						// give -8 dB, drawn on the lower half. On a tie the earlier value stays.
						if (Math.Abs(dbVal) < Math.Abs(vdb))
						{
							dbVal = vdb;
						}
					}
				}
				m_meterVal = dbVal;
				Update();
			} finally {
				Utils.ControlProviderPaneSite.DisableNode();
			}
		}

		// Private Methods
		private void Update()
		{
			m_fillFraction = MeterSlots.ComponentProvider.IncreasePane(m_meterVal, m_meterDisplayType);
			m_fillLen = m_fillFraction * m_barLen;
			// Here the fill may reach the full half length.
			if (m_fillLen > m_barLen)
			{
				m_fillLen = m_barLen;
			}
			
			if (m_fillLen < 0)
			{
				m_fillLen = 0;
			}

			double lvlLen = Math.Ceiling(m_barLen - m_fillLen);
			// Exactly 0 dB resets both halves and always forces a write.
			if (m_meterVal == 0)
			{
				m_upperLvlLen = m_barLen;
				m_lowerLvlLen = m_barLen;
				m_lvlChanged = true;
			}
			else
			{
				bool uplvl = m_meterVal > 0;
				// Writes only when the active half's length changed or the other half is not yet
				// fully unfilled; a flip from -6 to +6 dB therefore resets the lower half and sets
				// the upper one in the same call.
				if (uplvl && (lvlLen != m_upperLvlLen || m_lowerLvlLen != m_barLen))
				{
					m_upperLvlLen = lvlLen;
					m_lowerLvlLen = m_barLen;
					m_lvlChanged = true;
				}
				else if (!uplvl && (lvlLen != m_lowerLvlLen || m_upperLvlLen != m_barLen))
				{
					m_upperLvlLen = m_barLen;
					m_lowerLvlLen = lvlLen;
					m_lvlChanged = true;
				}
			}

			if (m_lvlChanged)
			{
				upperLevel.Value = m_upperLvlLen;
				lowerLevel.Value = m_lowerLvlLen;
				m_lvlChanged = false;
			}
		}

		/// <summary>
		/// Removing before adding leaves one subscription after repeated Loaded or visibility
		/// events; removing a handler that is not attached has no effect.
		/// </summary>
		private void OnLoad(object sender, RoutedEventArgs e)
		{
			if (this.IsVisible)
			{
				m_meterVal = INIT_DISPLAY_DB_VAL;
				Update();
				if (s_refreshTimer != null)
				{
					s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
					s_refreshTimer.Tick += new EventHandler(s_refreshTimer_Tick);
				}
			}
		}

		/// <summary>
		/// Detaching here stops the shared timer from polling an unloaded instance.
		/// </summary>
		private void OnUnload(object sender, RoutedEventArgs e)
		{
			if (s_refreshTimer != null)
			{
				s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
			}
		}

		/// <summary>
		/// Uses the same remove-then-add order as OnLoad, since both events can fire for the same
		/// instance.
		/// </summary>
		private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (this.IsVisible)
			{
				m_meterVal = INIT_DISPLAY_DB_VAL;
				Update();

				if (s_refreshTimer != null)
				{
					s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
					s_refreshTimer.Tick += new EventHandler(s_refreshTimer_Tick);
				}
			}
			else
			{
				if (s_refreshTimer != null)
				{
					s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
				}
			}
		}
	}
}
