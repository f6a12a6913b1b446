/*
 * Shows one live meter value as text, coloured by its sign. It follows the same path as
 * PhaseMeter. ProcessStub picks the entry at BarNum when the base class reports new meter bars,
 * and visibility attaches or detaches the Tick handler on a timer shared by all PhaseTextMeter
 * instances. Each tick reads, cleans and publishes the value as MeterReading and
 * MeterReadingColour.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
	/// <summary>
	/// Interaction logic for PhaseTextMeter.xaml
	/// </summary>
	public partial class PhaseTextMeter : MeterView
	{
		/// <summary>
		/// Multiplies MeterSettings.MeterUpdateMs for this timer, so the text refreshes a quarter
		/// as often as the marker meter. For example, a 50 ms update period gives a tick every 200
		/// ms.
		/// </summary>
		private const double MeterReadingUpdateFactor = 4;
		private const double InitDisplayVal = 0.0;
		private const double MinSignalLevel = 0.005;

		private double m_displayVal;
		/// <summary>
		/// The field is static per class, so this timer is separate from PhaseMeter's. The first
		/// PhaseTextMeter creates it, and it keeps running from then on.
		/// </summary>
		private static DispatcherTimer s_refreshTimer;

		public PhaseTextMeter()
		{
			InitializeComponent();

			// Set Defaults
			BarNum = 0;
			IsVisibleChanged += OnVisibilityChanged;
			
			if (s_refreshTimer == null)
			{
				s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
				{
					Interval = TimeSpan.FromMilliseconds(MeterSettings.MeterUpdateMs * MeterReadingUpdateFactor),
					IsEnabled = true,
				};
			}
		}

		public static readonly DependencyProperty MeterReadingProperty =
			DependencyProperty.Register("MeterReading", typeof(double), typeof(PhaseTextMeter),
				new PropertyMetadata(0.0));

		public static readonly DependencyProperty MeterReadingColourProperty =
			DependencyProperty.Register("MeterReadingColour", typeof(LedColourType), typeof(PhaseTextMeter),
				new PropertyMetadata(LedColourType.NotSet));

		public static readonly DependencyProperty PositiveColourProperty =
			DependencyProperty.Register("PositiveColour", typeof(LedColourType), typeof(PhaseTextMeter),
				new PropertyMetadata(LedColourType.Green));

		public static readonly DependencyProperty NegativeColourProperty =
			DependencyProperty.Register("NegativeColour", typeof(LedColourType), typeof(PhaseTextMeter),
				new PropertyMetadata(LedColourType.Red));

		public int BarNum { get; set; }
		public SingleMeterBarInfo MeterInfo { get; set; }

		protected override void OnSingleMeterBarsPropertyChanged()
		{
			base.OnSingleMeterBarsPropertyChanged();
			ProcessStub();
		}

		public double MeterReading
		{
			get => (double)GetValue(MeterReadingProperty);
			set => SetValue(MeterReadingProperty, value);
		}

		public LedColourType MeterReadingColour
		{
			get => (LedColourType)GetValue(MeterReadingColourProperty);
			set => SetValue(MeterReadingColourProperty, value);
		}

		public LedColourType PositiveColour
		{
			get => (LedColourType)GetValue(PositiveColourProperty);
			set => SetValue(PositiveColourProperty, value);
		}

		public LedColourType NegativeColour
		{
			get => (LedColourType)GetValue(NegativeColourProperty);
			set => SetValue(NegativeColourProperty, value);
		}

		private void ProcessStub()
		{
			// A missing list or an out-of-range BarNum hides the control but keeps its layout
			// space. A null entry below collapses it instead.
			if (SingleMeterBars == null || BarNum < 0 || BarNum >= SingleMeterBars.Count)
			{
				MeterInfo = null;
				Visibility = Visibility.Hidden;
				return;
			}

			MeterInfo = SingleMeterBars[BarNum];

			m_displayVal = 0.0f;
			Visibility = MeterInfo == null ? Visibility.Collapsed : Visibility.Visible;
		}

		private void s_refreshTimer_Tick(object sender, EventArgs e)
		{
			// Without exactly one meter entry, or while hidden, the last value is republished
			// rather than re-read.
			if (MeterInfo != null && IsVisible && MeterInfo.MeterEntries.Count == 1)
			{
				double rawVal = MeterSlotsLib.MeterSlots.GetRawMeterValue(MeterInfo.MeterEntries[0]);
				m_displayVal = (double.IsNaN(rawVal) ? 0.0f : rawVal);
				// Readings with a magnitude under 0.005 show as 0 with no colour, and NaN has
				// already become 0.
				if (Math.Abs(m_displayVal) < MinSignalLevel)
				{
					m_displayVal = 0.0f;
				}
			}

			PublishDockingPane();
		}

		private void PublishDockingPane()
		{
			// The value is published as read, with no Scale mapping, unlike the marker meter.
			MeterReading = m_displayVal;

			if (m_displayVal.Equals(0))
			{
				MeterReadingColour = LedColourType.NotSet;
				return;
			}

			MeterReadingColour = (m_displayVal > 0) ? PositiveColour : NegativeColour;
		}

		private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (IsVisible && !DesignerProperties.GetIsInDesignMode(this))
			{
				m_displayVal = 0.0f;
				PublishDockingPane();
				if (s_refreshTimer != null)
				{
					s_refreshTimer.Tick += s_refreshTimer_Tick;
				}
			}
			else if (s_refreshTimer != null)
			{
				s_refreshTimer.Tick -= s_refreshTimer_Tick;
			}
		}
	}
}
