/*
 * Drives a centre-zero phase marker from one live meter value. When the base class reports new
 * meter bars, ProcessStub picks the entry at BarNum and shows or hides the control. Every
 * PhaseMeter shares one DispatcherTimer. Each instance attaches its Tick handler while visible and
 * detaches it when hidden. On each tick the raw value is read and cleaned, and PublishDockingPane
 * turns it into LevelProportion and LevelMarkerColour.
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
	/// Interaction logic for PhaseMeter.xaml
	/// </summary>
	public partial class PhaseMeter : MeterView
	{
		private const double InitDisplayVal = 0.0;
		/// <summary>
		/// Readings whose magnitude is below this are treated as exactly zero, so noise around zero
		/// yields NotSet rather than alternating positive and negative colours.
		/// </summary>
		private const double MinSignalLevel = 0.005;

		private double m_displayVal;
		private static DispatcherTimer s_refreshTimer;

		public PhaseMeter()
		{
			InitializeComponent();

			// Set Defaults
			BarNum = 0;
			IsVisibleChanged += OnVisibilityChanged;
			
			if (s_refreshTimer == null)
			{
				// Only the first instance creates the shared timer. IsEnabled = true starts it at
				// once at Send priority, ticking every MeterSettings.MeterUpdateMs milliseconds
				// whether or not any handler is attached. Nothing in this class stops it.
				s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
				{
					Interval = TimeSpan.FromMilliseconds(MeterSettings.MeterUpdateMs),
					IsEnabled = true,
				};
			}
		}

		public static readonly DependencyProperty LevelMarkerColourProperty =
			DependencyProperty.Register("LevelMarkerColour", typeof(LedColourType), typeof(PhaseMeter),
				new PropertyMetadata(LedColourType.NotSet));

		public static readonly DependencyProperty LevelProportionProperty =
			DependencyProperty.Register("LevelProportion", typeof(double), typeof(PhaseMeter),
				new PropertyMetadata(0.0));

		public static readonly DependencyProperty ScaleProperty =
			DependencyProperty.Register("Scale", typeof(double), typeof(PhaseMeter),
				new PropertyMetadata(1.0));

		public static readonly DependencyProperty PositiveColourProperty =
			DependencyProperty.Register("PositiveColour", typeof(LedColourType), typeof(PhaseMeter),
				new PropertyMetadata(LedColourType.Green));

		public static readonly DependencyProperty NegativeColourProperty =
			DependencyProperty.Register("NegativeColour", typeof(LedColourType), typeof(PhaseMeter),
				new PropertyMetadata(LedColourType.Red));

		public static readonly DependencyProperty PhaseMeterMarkerOpacityMaskProperty =
			DependencyProperty.Register("PhaseMeterMarkerOpacityMask", typeof(System.Windows.Media.Brush), typeof(PhaseMeter),
				new PropertyMetadata(null));

		public int BarNum { get; set; }
		public SingleMeterBarInfo MeterInfo { get; set; }

		protected override void OnSingleMeterBarsPropertyChanged()
		{
			base.OnSingleMeterBarsPropertyChanged();
			ProcessStub();
		}

		public LedColourType LevelMarkerColour
		{
			get => (LedColourType)GetValue(LevelMarkerColourProperty);
			set => SetValue(LevelMarkerColourProperty, value);
		}

		public double LevelProportion
		{
			get => (double)GetValue(LevelProportionProperty);
			set => SetValue(LevelProportionProperty, value);
		}

		public double Scale
		{
			get => (double)GetValue(ScaleProperty);
			set => SetValue(ScaleProperty, value);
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

		public System.Windows.Media.Brush PhaseMeterMarkerOpacityMask
		{
			get => (System.Windows.Media.Brush)GetValue(PhaseMeterMarkerOpacityMaskProperty);
			set => SetValue(PhaseMeterMarkerOpacityMaskProperty, value);
		}

		private void ProcessStub()
		{
			// A missing list, or a BarNum outside 0..Count-1, drops the meter and hides it. Hidden
			// keeps the control's layout space, whereas a null entry below collapses it. With the
			// default BarNum of 0, an empty list lands here.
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
			// Reads only when a bar is bound, the control is visible and the bar has exactly one
			// meter entry. Otherwise the previous m_displayVal is republished unchanged.
			if (MeterInfo != null && IsVisible && MeterInfo.MeterEntries.Count == 1)
			{
				double rawVal = MeterSlotsLib.MeterSlots.GetRawMeterValue(MeterInfo.MeterEntries[0]);
				m_displayVal = (double.IsNaN(rawVal) ? 0.0f : rawVal);
				if (Math.Abs(m_displayVal) < MinSignalLevel)
				{
					m_displayVal = 0.0f;
				}
			}

			PublishDockingPane();
		}

		private void PublishDockingPane()
		{
			// Maps -Scale..+Scale onto 0..1 with zero at the centre. With Scale 1, -1 gives 0, 0
			// gives 0.5 and 0.5 gives 0.75. Values beyond Scale fall outside 0..1.
			LevelProportion = (m_displayVal + Scale) / (2 * Scale);

			if (m_displayVal.Equals(0))
			{
				LevelMarkerColour = LedColourType.NotSet;
				return;
			}

			LevelMarkerColour = (m_displayVal > 0) ? PositiveColour : NegativeColour;
		}

		private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// On becoming visible outside the designer, the value is reset to zero and published
			// at once, so the marker starts centred and uncoloured before the first tick.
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
