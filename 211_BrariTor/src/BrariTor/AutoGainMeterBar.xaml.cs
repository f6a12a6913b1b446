/*
 * Draws one vertical level bar whose height follows the loudest meter in a group. A shared static
 * DispatcherTimer calls the tick handler while the control is visible. Each tick reads every meter
 * entry of the selected SingleMeterBarInfo, converts positive readings to decibels with 20·log10,
 * keeps the maximum and hands it to Update. Update turns that value into a fill fraction via
 * IncreasePane, scales it by the bar height captured in OnRenderSizeChanged, and writes the
 * unfilled length to levelRect. The bar is chosen only when SingleMeterBars changes, so BarNo must
 * already hold its final value at that point.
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
	/// Interaction logic for AutoGainMeterBar.xaml
	/// </summary>
	internal partial class AutoGainMeterBar : UserControl
	{
		// ====================================================================
		// AutoGainMeterBar
		// ====================================================================

		// Private Constants
		private const MeterDisplayType DisplayType = MeterDisplayType.AutoGainDisplay;
		/// <summary>
		/// Floor reading, used as the starting value and for entries with no positive reading, so
		/// the maximum taken in the tick never falls below it.
		/// </summary>
		private const double InitDisplayDbVal = -43.0; // units: display db

		// Private Variables
		private double m_fillFraction = 0;
		/// <summary>
		/// Fill length, clamped in Update to the range 0 to m_barLen - 1.
		/// </summary>
		private double m_fillLen = 0;
		/// <summary>
		/// Last unfilled length written to levelRect; Update compares against it to skip writing
		/// the same value again.
		/// </summary>
		private double m_lvlLen = 0;
		/// <summary>
		/// Taken from meterGrid.ActualHeight; it stays 0 until the first render-size change, so
		/// Update yields zero lengths before layout.
		/// </summary>
		private double m_barLen = 0;

		/// <summary>
		/// Static, so one timer is shared by every instance; the first instance constructed creates
		/// it, and the others only attach handlers.
		/// </summary>
		private static DispatcherTimer s_refreshTimer = null;

		private int m_barNo;
		/// <summary>
		/// Element copy of the bound list, refreshed only when the SingleMeterBars property itself
		/// changes.
		/// </summary>
		private readonly List<MeterFormatConverter.SingleMeterBarInfo> m_singleMeterBars = new List<MeterFormatConverter.SingleMeterBarInfo>();
		private readonly List<int> m_meterNums = new List<int>();
		private double m_meterVal = InitDisplayDbVal;

		// Construction
		public AutoGainMeterBar()
		{
			// -1 selects no bar, so MeterInfo returns null until BarNo is set.
			BarNo = -1;
			InitializeComponent();

			if (s_refreshTimer == null)
			{
				s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
				{ Interval = TimeSpan.FromMilliseconds(MeterSlots.TeltanexContext.firstTimer), IsEnabled = true };
			}
		}

		// Public Properties
		public static readonly DependencyProperty SingleMeterBarsProperty =
			DependencyProperty.Register("SingleMeterBars", typeof(List<MeterFormatConverter.SingleMeterBarInfo>),
				typeof(AutoGainMeterBar), new PropertyMetadata((s, e) => ((AutoGainMeterBar)s).OnSingleMeterBarsChanged()));

		/// <summary>
		/// Null whenever BarNo is outside the copied list, which callers use to skip polling.
		/// </summary>
		private MeterFormatConverter.SingleMeterBarInfo MeterInfo
		{
			get
			{
				if (BarNo >= 0 && BarNo < m_singleMeterBars.Count)
				{
					return m_singleMeterBars[BarNo];
				}

				return null;
			}
		}

		public int BarNo
		{
			get { return m_barNo; }
			set { m_barNo = value; }
		}

		/// <summary>
		/// A null list or an out-of-range BarNo collapses the control; otherwise the reading is
		/// reset to the floor before the bar is shown.
		/// </summary>
		private void OnSingleMeterBarsChanged()
		{
			m_singleMeterBars.Clear();
			if (SingleMeterBars == null)
			{
				this.Visibility = Visibility.Collapsed;
				return;
			}

			m_singleMeterBars.AddRange(SingleMeterBars.ToArray());
			if (BarNo < 0 || BarNo >= m_singleMeterBars.Count)
			{
				this.Visibility = Visibility.Collapsed;
				return;
			}

			if (MeterInfo != null)
			{
				m_meterNums.Clear();
				foreach (MeterEntry m in MeterInfo.MeterEntries)
				{
					m_meterNums.Add(m.MeterNum);
				}
			}

			m_meterVal = InitDisplayDbVal;
			Update();

			this.Visibility = Visibility.Visible;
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

			// The full grid height is the bar length, so the fill stays proportional after every
			// resize.
			m_barLen = meterGrid.ActualHeight;
			Update();
		}

		/// <summary>
		/// When the control is hidden or has no bar, the floor value is written instead. Example:
		/// readings 0.1 and 0 give -20 dB and -43 dB, so -20 dB is shown.
		/// </summary>
		private void s_refreshTimer_Tick(object sender, EventArgs e)
		{
			// The finally block makes DisableNode run after CloseConfig even if reading a meter or
			// Update throws.
			try
			{
				Utils.ControlProviderPaneSite.CloseConfig("AutoGainMeterBar.RefreshTimerTick");

				double dbVal = InitDisplayDbVal;
				if (MeterInfo != null && this.IsVisible)
				{
					foreach (MeterEntry m in MeterInfo.MeterEntries)
					{
						double v = MeterSlots.AddinLayout.AttachAssistant(m.MeterNum, m.MeterType);
						double vdb;
						if (double.IsNaN(v) || v <= 0)
						{ // nothing to display
							vdb = InitDisplayDbVal;
						}
						else
						{ // convert to display db
							// Amplitude to dB: 1.0 gives 0 dB, 0.5 about -6 dB.
							vdb = 20 * Math.Log10(v);
						}

						dbVal = Math.Max(dbVal, vdb);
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
			m_fillFraction = MeterSlots.ComponentProvider.IncreasePane(m_meterVal, DisplayType);
			m_fillLen = m_fillFraction * m_barLen;
			// Keeps at least one unit unfilled: with barLen 200 and fraction 1.2 the fill is 240,
			// clamped to 199, so levelRect gets 1.
			if (m_fillLen > m_barLen - 1)
			{
				m_fillLen = m_barLen - 1;
			}

			if (m_fillLen < 0)
			{
				m_fillLen = 0;
			}

			// levelRect takes the unfilled length, rounded up to a whole unit.
			double val = Math.Ceiling(m_barLen - m_fillLen);
			if (val != m_lvlLen)
			{
				m_lvlLen = val;
				levelRect.Value = m_lvlLen;
			}
		}

		/// <summary>
		/// Becoming visible resets the reading and attaches the tick handler; becoming hidden
		/// detaches it, so hidden bars stop polling.
		/// </summary>
		private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (this.IsVisible)
			{
				m_meterVal = InitDisplayDbVal;
				Update();

				if (s_refreshTimer != null)
				{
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
