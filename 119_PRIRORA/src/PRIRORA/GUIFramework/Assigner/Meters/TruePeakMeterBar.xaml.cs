using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.MeterSlotsLib;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform;
using PRIRORA.UtilsLib.Ranges;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
	/// <summary>
	/// A vertical peak level meter bar for displaying a true peak level.
	/// </summary>
	public partial class TruePeakMeterBar
	{
		/// <summary>
		/// The type of scale that is displayed.
		/// </summary>
		private const MeterDisplayType ScaleType = MeterDisplayType.TruePeak;

		//--
		// DependencyProperty names

		public static readonly DependencyProperty LabelTextStyleProperty     = DependencyProperty.Register(nameof(LabelTextStyle), typeof (Style), typeof (TruePeakMeterBar), new PropertyMetadata(default(Style)));
		public static readonly DependencyProperty LabelTextProperty          = DependencyProperty.Register(nameof(LabelText), typeof (string), typeof (TruePeakMeterBar), new PropertyMetadata(String.Empty));
		public static readonly DependencyProperty BrushOverTargetProperty    = DependencyProperty.Register(nameof(BrushOverTarget), typeof (Brush), typeof (TruePeakMeterBar), new PropertyMetadata(Brushes.White));
		public static readonly DependencyProperty BrushUnderTargetProperty   = DependencyProperty.Register(nameof(BrushUnderTarget), typeof (Brush), typeof (TruePeakMeterBar), new PropertyMetadata(Brushes.White));
		public static readonly DependencyProperty PeakHoldLineHeightProperty = DependencyProperty.Register(nameof(PeakHoldLineHeight), typeof (double), typeof (TruePeakMeterBar), new PropertyMetadata(1.0));
		public static readonly DependencyProperty PeakHoldIsOverTargetProperty = DependencyProperty.Register(nameof(PeakHoldIsOverTarget), typeof (Boolean), typeof (TruePeakMeterBar), new PropertyMetadata(false));
		public static readonly DependencyProperty IsOverloadedProperty       = DependencyProperty.Register(nameof(IsOverloaded), typeof (Boolean), typeof (TruePeakMeterBar), new PropertyMetadata(false));
		/// <summary>
		/// Changing the source list re-labels the bar and resets the level; only the first entry of
		/// the list is used.
		/// </summary>
		public static readonly DependencyProperty SelriFenInfoProperty    = DependencyProperty.Register(nameof(SelriFenInfo), typeof (List<SingleMeterBarInfo>), typeof (TruePeakMeterBar), new PropertyMetadata(null, (_, __) => { ((TruePeakMeterBar)_).OnSelriFenChanged(); }));
		public static readonly DependencyProperty PeakHoldSourceInfoProperty = DependencyProperty.Register(nameof(PeakHoldSourceInfo) , typeof (List<SingleMeterBarInfo>), typeof (TruePeakMeterBar), new PropertyMetadata(null, (_, __) => { ((TruePeakMeterBar)_).OnPeakHoldSourceChanged(); }));
		public static readonly DependencyProperty AttackRateProperty         = DependencyProperty.Register(nameof(AttackRate), typeof (double), typeof (TruePeakMeterBar), new PropertyMetadata(0.0,   (_, __) => { ((TruePeakMeterBar)_).UpdateAttackRate(); }));
		public static readonly DependencyProperty ReleaseRateProperty        = DependencyProperty.Register(nameof(ReleaseRate), typeof (double), typeof (TruePeakMeterBar), new PropertyMetadata(100.0, (_, __) => { ((TruePeakMeterBar)_).UpdateReleaseRate(); }));
		public static readonly DependencyProperty TargetValueDbProperty      = DependencyProperty.Register(nameof(TargetValueDb), typeof (double), typeof (TruePeakMeterBar), new PropertyMetadata(0.0, (_, __) => { ((TruePeakMeterBar)_).OnTargetValueChanged(); }));
		public static readonly DependencyProperty MeterBarWidthProperty      = DependencyProperty.Register(nameof(MeterBarWidth), typeof(double), typeof(TruePeakMeterBar), new PropertyMetadata(0.0, (_, __) => { ((TruePeakMeterBar)_).OnMeterWidthChanged(); }));
		//--

		private readonly MeteredSignalLevel _signalLevel = new MeteredSignalLevel(s_initValueDb);
		/// <summary>
		/// The peak-hold level takes rates from RateToDelta(0.0, ...) and is never touched by
		/// AttackRate or ReleaseRate, which only drive the signal level.
		/// </summary>
		private readonly MeteredSignalLevel _peakHoldLevel = new MeteredSignalLevel(s_initValueDb)
		{
			AttackDeltaDb  = MeterSettings.RateToDelta(0.0, true),
			ReleaseDeltaDb = MeterSettings.RateToDelta(0.0, false)
		};
		private Thickness _peakBorderMargin = new Thickness(0.0);


		/// <summary>
		/// The static fields are set here rather than inline, so the init level comes out 3 dB
		/// below the scale minimum, e.g. a minimum of -60 dB starts both levels at -63 dB, keeping
		/// the bar empty until real signal arrives.
		/// </summary>
		static TruePeakMeterBar()
		{
			// Determine the initial levels: a little bit under the minimum scale value
			s_initValueDb = MeterTableScale.MinScaleVal(ScaleType) - 3.0;

			// Determine the thresholds for the displayed meter
			s_overloadLevelDb = MeterTableScale.MaxScaleVal(ScaleType);

			// this DispatcherTimer handles periodic ticks from the application's main loop that is used to update the meters and peak indicator lines
			if (!ProcessUtil.IsInDesignMode)
				s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send) { Interval = TimeSpan.FromMilliseconds(MeterSettings.MeterUpdateMs), IsEnabled = true };
		}

		/// <summary>
		/// The display type must be set on both levels before the rate updates and before
		/// InitializeComponent, because the first RenderLevel reads their fill proportions.
		/// </summary>
		public TruePeakMeterBar()
		{
			_signalLevel.SetMeterDisplayType(ScaleType);
			_peakHoldLevel.SetMeterDisplayType(ScaleType);

			UpdateAttackRate();
			UpdateReleaseRate();

			Loaded      += OnLoaded;
			Unloaded    += OnUnloaded;
			IsVisibleChanged += OnIsVisibleChanged;

			// UpdateMeterFill reads _meterArea and _meterFillRect, so it can only run after
			// InitializeComponent has created them.
			InitializeComponent();

			UpdateMeterFill();
		}


		#region Property getters and setters
		//--

		public Style LabelTextStyle
		{
			get => (Style)GetValue(LabelTextStyleProperty);
			set => SetValue(LabelTextStyleProperty, value);
		}

		public string LabelText
		{
			get => (string)GetValue(LabelTextProperty);
			set => SetValue(LabelTextProperty, value);
		}

		public Brush BrushOverTarget
		{
			get => (Brush)GetValue(BrushOverTargetProperty);
			set => SetValue(BrushOverTargetProperty, value);
		}

		public Brush BrushUnderTarget
		{
			get => (Brush)GetValue(BrushUnderTargetProperty);
			set => SetValue(BrushUnderTargetProperty, value);
		}

		public double PeakHoldLineHeight
		{
			get => (double)GetValue(PeakHoldLineHeightProperty);
			set => SetValue(PeakHoldLineHeightProperty, value);
		}

		public bool PeakHoldIsOverTarget
		{
			get => (bool)GetValue(PeakHoldIsOverTargetProperty);
			set => SetValue(PeakHoldIsOverTargetProperty, value);
		}

		public bool IsOverloaded
		{
			get { return (bool)GetValue(IsOverloadedProperty); }
			set { SetValue(IsOverloadedProperty, value); }
		}

		public List<SingleMeterBarInfo> SelriFenInfo
		{
			get => (List<SingleMeterBarInfo>)GetValue(SelriFenInfoProperty);
			set => SetValue(SelriFenInfoProperty, value);
		}

		public List<SingleMeterBarInfo> PeakHoldSourceInfo
		{
			get => (List<SingleMeterBarInfo>)GetValue(PeakHoldSourceInfoProperty);
			set => SetValue(PeakHoldSourceInfoProperty, value);
		}

		public double AttackRate
		{
			get => (double)GetValue(AttackRateProperty);
			set => SetValue(AttackRateProperty, value);
		}

		public double ReleaseRate
		{
			get => (double)GetValue(ReleaseRateProperty);
			set => SetValue(ReleaseRateProperty, value);
		}

		public double TargetValueDb
		{
			get => (double)GetValue(TargetValueDbProperty);
			set => SetValue(TargetValueDbProperty, value);
		}

		public double MeterBarWidth
		{
			get => (double)GetValue(MeterBarWidthProperty);
			set => SetValue(MeterBarWidthProperty, value);
		}

		//--
		#endregion Property getters and setters

		//~

		#region Private functions
		//--

		/// <summary>
		/// Callback handler for changes to the selrifen.
		/// </summary>
		private void OnSelriFenChanged()
		{
			var sourceList = SelriFenInfo;
			// A null or empty list leaves the level without meter info and clears the label text.
			var thisMeterSource = sourceList != null && sourceList.Count > 0 ? sourceList[0] : null;

			LabelText = thisMeterSource == null ? String.Empty : thisMeterSource.Label;
			_signalLevel.MeterInfo = thisMeterSource;
			_signalLevel.Reset();

			RenderLevel();
		}

		/// <summary>
		/// Callback handler for changes to the peak hold source.
		/// </summary>
		private void OnPeakHoldSourceChanged()
		{
			var sourceList = PeakHoldSourceInfo;
			var thisMeterSource = sourceList != null && sourceList.Count > 0 ? sourceList[0] : null;

			_peakHoldLevel.MeterInfo = thisMeterSource;
			_peakHoldLevel.Reset();

			RenderLevel();
		}

		/// <summary>
		/// Callback handler for changes to target value (in dB).
		/// </summary>
		private void OnTargetValueChanged()
		{
			UpdateMeterFill();

			RenderLevel();
		}

		/// <summary>
		/// Event handler for changes to meter width
		/// </summary>
		private void OnMeterWidthChanged()
		{
			RenderLevel();
		}

		/// <summary>
		/// Set the signal meter's attack rate from the <see cref="AttackRate"/> property.
		/// </summary>
		private void UpdateAttackRate()
		{
			_signalLevel.AttackDeltaDb  = MeterSettings.RateToDelta(AttackRate, true);
		}

		/// <summary>
		/// Set the signal meter's release rate from the <see cref="ReleaseRate"/> property.
		/// </summary>
		private void UpdateReleaseRate()
		{
			_signalLevel.ReleaseDeltaDb = MeterSettings.RateToDelta(ReleaseRate, false);
		}

		/// <summary>
		/// Compute the height (in device-independent pixels) for a relative height value in the range of [0.0 ... 1.0].
		/// </summary>
		/// <param name="value">
		/// A relative height value in the range of [0.0 ... 1.0].
		/// </param>
		/// <returns>
		/// The device-independent pixel height of <paramref name="value"/> at the current height of <see cref="_meterFillRect"/>.
		/// </returns>
		private double DevIndepPixelHeightFromRelHeight(double value)
		{
			// Flooring keeps heights on whole device-independent pixels, e.g. 0.5 of a 101.0 high
			// row gives 50, not 50.5.
			return Math.Floor(value * _meterFillRect.ActualHeight);
		}

		/// <summary>
		/// Update the meter fill position upon changes to the target value or resizing.
		/// </summary>
		private void UpdateMeterFill()
		{
			// _meterArea is the lower row of the inner grid, so its height marks where the
			// under-target brush ends and the over-target brush begins.
			_meterArea.Height = new GridLength(DevIndepPixelHeightFromRelHeight(MeterTableScale.GetMeterFill(TargetValueDb, ScaleType)));
		}

		/// <summary>
		/// Render the signal level information to the visual expression of the meter.
		/// </summary>
		private void RenderLevel()
		{
			// Update the meter level and peak hold line position & visibility

			if (MeterBarWidth > 0)
			{
				Width = MeterBarWidth;
			}

			// The fill is clamped to the row height so a proportion outside 0..1 cannot draw past
			// the meter or go negative.
			_levelRect.Height = RangeLimitHelper.RangeLimit(DevIndepPixelHeightFromRelHeight(_signalLevel.SignalMeterFillProportion), 0.0, _meterFillRect.ActualHeight);

			// Set the size and position of the peak indicator (hold line).

			_peakBorderMargin.Bottom = DevIndepPixelHeightFromRelHeight(_peakHoldLevel.SignalMeterFillProportion) - PeakHoldLineHeight;

			// The peak line is placed by its bottom margin; the line's top sits at the peak level,
			// hence the subtraction of its height above.
			var meterHeight = Math.Floor(_meterFillRect.ActualHeight);

			if (_peakBorderMargin.Bottom < 0.0)
				_peakBorderMargin.Bottom = 0.0;

			// A peak at or above the top hides the line, because a positive height there would
			// spill outside the meter row.
			if (_peakBorderMargin.Bottom >= meterHeight)
			{
				_peakholdRect.Height   = 0.0;
				_peakBorderMargin.Bottom = 0.0;
			}
			else if (_peakBorderMargin.Bottom >= (meterHeight - PeakHoldLineHeight))
			{
				// Near the top the line shrinks to the space left, e.g. a 100 high meter, 3 high
				// line and margin 98 gives a height of 2.
				_peakholdRect.Height = meterHeight - _peakBorderMargin.Bottom;
			}
			else
			{
				// Setting Height only on change avoids a layout invalidation on every timer tick.
				if (!_peakholdRect.Height.Equals(PeakHoldLineHeight))
					_peakholdRect.Height = PeakHoldLineHeight;
			}

			_peakholdRect.Margin = _peakBorderMargin;
			// Both flags compare the peak-hold level, not the falling signal level, so the
			// overload flag stays lit as long as the held peak is above the scale maximum.
			PeakHoldIsOverTarget = _peakHoldLevel.SignalLevelDecibels > TargetValueDb;
			IsOverloaded = _peakHoldLevel.SignalLevelDecibels > s_overloadLevelDb;
		}

		/// <summary>
		/// Event handler for timer ticks
		/// </summary>
		private void Refresh(object sender, EventArgs e)
		{
			// Hidden meters skip level updates too, so their levels do not advance while
			// invisible.
			if(IsVisible)
			{
				_signalLevel.Refresh();
				_peakHoldLevel.Refresh();

				RenderLevel();
			}
		}
		//--

		/// <summary>
		/// Event handler for sizing changes of the meter.
		/// </summary>
		/// <param name="sizeInfo">
		/// Size information for the changed meter.
		/// </param>
		/// <remarks>
		/// Overrides base.
		/// </remarks>
		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			base.OnRenderSizeChanged(sizeInfo);

			UpdateMeterFill();
		}

		/// <summary>
		/// Event handler for initialization of meter.
		/// </summary>
		/// <param name="sender">
		/// The sender object (unused).
		/// </param>
		/// <param name="e">
		/// Arguments to the event (unused).
		/// </param>
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// refresh the meter

			_signalLevel.Refresh();
			_peakHoldLevel.Refresh();

			RenderLevel();
			
			// The timer is null in design mode, so no tick handler is attached there.
			if (s_refreshTimer != null)
			{
				// attach our occasional refresh to the timer's tick event

				s_refreshTimer.Tick -= Refresh;   // avoid accidental multiple attaches...
				// Removing before adding keeps exactly one subscription when Loaded fires more
				// than once, which would otherwise multiply refreshes per tick.
				s_refreshTimer.Tick += Refresh;
			}
		}

		/// <summary>
		/// Event handler for uninitializing the meter.
		/// </summary>
		/// <param name="sender">
		/// The sender object (unused).
		/// </param>
		/// <param name="e">
		/// Arguments to the event (unused).
		/// </param>
		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			// The timer is static and outlives each bar; without detaching, it would keep an
			// unloaded bar alive and refreshing.
			if (s_refreshTimer != null)
			{
				// de-attach our occasional refresh from the timer's tick event

				s_refreshTimer.Tick -= Refresh;
			}
		}

		/// <summary>
		/// Event handler for changes to the IsVisible Dependency Property.
		/// </summary>
		/// <param name="sender">
		/// The sender object (unused).
		/// </param>
		/// <param name="e">
		/// Arguments to the event (unused).
		/// </param>
		private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (s_refreshTimer != null)
			{
				// de-attach our occasional refresh from the timer's tick event

				s_refreshTimer.Tick -= Refresh;

				// Detach-then-attach leaves one subscription when visible and none when hidden,
				// whatever the previous state was.
				if (IsVisible)
					s_refreshTimer.Tick += Refresh;
			}
		}
		//--
		#endregion Private functions

		#region Member data
		//--

		/// <summary>
		/// The initial signal level in dB for the meter
		/// </summary>
		private static readonly double s_initValueDb;

		/// <summary>
		/// Signal level, in dB, at which we consider the meter to be overloaded.
		/// </summary>
		private static readonly double s_overloadLevelDb;

		/// <summary>
		/// A static DispatcherTimer for all TruePeakMeterBar meters. This one timer drives the meter update processing for all TruePeakMeterBar meters.
		/// </summary>
		private static readonly DispatcherTimer s_refreshTimer;
		//--
		#endregion Member data
	}
}
