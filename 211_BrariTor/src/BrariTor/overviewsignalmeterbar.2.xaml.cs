/*
 * Drives a single-region level meter from meter slot readings, with an overload flag gated by
 * ShowOverload. A static DispatcherTimer shared by all instances calls dispatcherTimer_Tick. The
 * tick takes the highest clamped level and any overload over the selected bar's entries, moves
 * currentDb toward that level at a rate limited by elapsed time, and calls AttachMeterTransform to
 * set the fill mask and the Overload property. BarNo and SingleMeterBars select the list entry and
 * collapse the bar when none is valid, while SetupMeter fixes the scale type and the linear clamp
 * limits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib.Ranges;

namespace BrariTor
{
	/// <summary>
	/// Compact signal meter bar showing the level and the overload state.
	/// Contains all the details about the Animation engine
	/// (handling the tweening between meter values).
	/// </summary>
	internal partial class ImageStreamSignalMeterBar : UserControl
	{			
		#region Fields

		private int barNo;
		/// <summary>
		/// Scale type used for the clamp limits, the rate and the fill; SetupMeter sets it.
		/// </summary>
		private MeterDisplayType lastDisplayType;
		/// <summary>
		/// Linear limits, 10^(dB/20) of the scale's range; readings are clamped to them before
		/// conversion to dB.
		/// </summary>
		private double minMeterVal, maxMeterVal;
		private const double InitDisplayDbVal = -43.0;
		private double currentDb = InitDisplayDbVal;
		
		private static DispatcherTimer refreshTimer;
		/// <summary>
		/// Timestamp of the previous tick; OnLoad sets it, so the first step uses a short interval.
		/// </summary>
		private long tStart;
		/// <summary>
		/// Pixel height of BarBorder, to which the fill value is scaled.
		/// </summary>
		private double barHeight;

		// We hold these values to avoid making a copy of the list each display cycle
		private readonly List<SingleMeterBarInfo> singleMeterBarsList = new List<SingleMeterBarInfo>();
		private bool isCurrentlyOverload;
		/// <summary>
		/// Time of the last write to FillDisplay.Value; zero forces a write on the next call.
		/// </summary>
		private long tFillMarginChange;
		/// <summary>
		/// Last masked (unfilled) height written to FillDisplay.
		/// </summary>
		private double currentFillHeight;

		#endregion

		public ImageStreamSignalMeterBar()
		{
			// Sets the scale fields before InitializeComponent, so they are in place for any
			// callback that runs during it.
			SetupMeter(MeterDisplayType.Analog);
			InitializeComponent();
			// Aliased edges keep the fill edge on whole pixels, which matches the whole-pixel mask
			// height.
			RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);

			if (refreshTimer == null)
			{
				// Created once by the first instance and shared; each instance subscribes only in
				// OnLoad.
				refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
				{
					Interval = TimeSpan.FromMilliseconds(MeterSettings.MeterUpdateMs),
					IsEnabled = true
				};
			}
		}

		#region DependencyPropertys

		public static readonly DependencyProperty BarNoProperty
			= DependencyProperty.Register(
				"BarNo",
				typeof(int),
				typeof(ImageStreamSignalMeterBar),
				new UIPropertyMetadata(-1, OnBarNoPropertyChanged));

		public static readonly DependencyProperty SingleMeterBarsProperty
			= DependencyProperty.Register(
				"SingleMeterBars",
				typeof(List<SingleMeterBarInfo>),
				typeof(ImageStreamSignalMeterBar),
				new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

	    public static readonly DependencyProperty ZoomModeProperty =
	        DependencyProperty.Register("ZoomMode", typeof(bool), typeof(ImageStreamSignalMeterBar),
	                                    new PropertyMetadata(false));
		
		public static readonly DependencyProperty LargeScaleProperty 
			= DependencyProperty.Register(
				"LargeScale",
				typeof(bool),
				typeof(ImageStreamSignalMeterBar),
				new UIPropertyMetadata(false, OnLargeScalePropertyChanged));

		/// <summary>
		/// Set only from UpdateOverloadVisibilityState; the wrapper has no setter.
		/// </summary>
		public static readonly DependencyProperty OverloadProperty 
			= DependencyProperty.Register(
				"Overload",
				typeof(bool),
				typeof(ImageStreamSignalMeterBar),
				new UIPropertyMetadata(false));

		/// <summary>
		/// Has no change callback, so a new value takes effect at the next AttachMeterTransform,
		/// normally the next tick.
		/// </summary>
		public static readonly DependencyProperty ShowOverloadProperty 
			= DependencyProperty.Register(
				"ShowOverload",
				typeof(bool),
				typeof(ImageStreamSignalMeterBar),
				new UIPropertyMetadata(false));

		#endregion

		#region Public Properties
		
		/// <summary>
		/// Selects the entry of the meter list given by <see cref="BarNo"/>.
		/// </summary>
		private SingleMeterBarInfo MeterInfo
		{
			get
			{
				SingleMeterBarInfo result = null;

				// Gives null for the default BarNo of -1 or an index past the list, so ticks read
				// nothing.
				if (barNo >= 0 && barNo < singleMeterBarsList.Count)
					result = singleMeterBarsList[barNo];

				return result;
			}
		}

		private static void OnBarNoPropertyChanged(
			DependencyObject source,
			DependencyPropertyChangedEventArgs e)
		{
			var meter = (ImageStreamSignalMeterBar)source;
			// Caches the index before re-running the list handler, which checks visibility against
			// barNo.
			meter.barNo = meter.BarNo;
			if (null != meter.SingleMeterBars)
				OnSingleMeterBarsPropertyChanged(source, e);
		}

		public int BarNo
		{
			get
			{
				return (int) GetValue(BarNoProperty);
			}
			set
			{
				SetValue(BarNoProperty, value);
			}
		}

		public bool ZoomMode
		{
			get
			{
				return (bool) GetValue(ZoomModeProperty);
			}
			set
			{
				SetValue(ZoomModeProperty, value);
			}
		}

		private static void OnSingleMeterBarsPropertyChanged(
			DependencyObject source,
			DependencyPropertyChangedEventArgs e)
		{
			var meter = (ImageStreamSignalMeterBar)source;
			meter.singleMeterBarsList.Clear();

			if (null == meter.SingleMeterBars)
			{
				meter.Visibility = Visibility.Collapsed;
			}
			else
			{
				// The entries are copied, so changes to the bound list only apply when a new list
				// is assigned. A BarNo set later re-checks visibility.
				meter.singleMeterBarsList.AddRange(meter.SingleMeterBars.ToArray());

				// Collapses the bar when the index does not select an entry.
				if (meter.barNo < 0 || meter.barNo >= meter.singleMeterBarsList.Count)
				{
					meter.Visibility = Visibility.Collapsed;
				}
				else
				{
					meter.tFillMarginChange	= 0;
					// Forces a refresh of the fill display
					// when the list changes.
					meter.currentDb = InitDisplayDbVal;
				    // We only set the value to a very low number so
                    // it doesn't flash higher when the
                    // source for the meter is connected.

					meter.AttachMeterTransform();
					meter.Visibility = Visibility.Visible;
				}
			}
		}

		public List<SingleMeterBarInfo> SingleMeterBars
		{
			get
			{
				return (List<SingleMeterBarInfo>) GetValue(SingleMeterBarsProperty);
			}
			set
			{
				SetValue(SingleMeterBarsProperty, value);
			}
		}
				
		private static void OnLargeScalePropertyChanged(
			DependencyObject source, 
			DependencyPropertyChangedEventArgs e)
		{
			var meter = (ImageStreamSignalMeterBar)source;
			// Reapplies the Analog scale whatever LargeScale holds, then redraws with it.
			meter.SetupMeter(MeterDisplayType.Analog);
			meter.AttachMeterTransform();
		}

		public bool LargeScale // default is false
		{
			get
			{
				return (bool) GetValue(LargeScaleProperty);
			}
			set
			{
				SetValue(LargeScaleProperty, value);
			}
		}

		public bool Overload
		{
			get
			{
				return (bool) GetValue(OverloadProperty);
			}
		}

		public bool ShowOverload
		{
			get
			{
				return (bool) GetValue(ShowOverloadProperty);
			}
			set
			{
				SetValue(ShowOverloadProperty, value);
			}
		}

		#endregion

		#region Setup

		private void SetupMeter(MeterDisplayType displayType)
		{
			lastDisplayType = displayType;
			minMeterVal = Math.Pow(10.0, 0.05 * MeterTableScale.MinScaleVal(lastDisplayType));
			maxMeterVal = Math.Pow(10.0, 0.05 * MeterTableScale.MaxScaleVal(lastDisplayType));
		}

		#endregion

		#region Event Handlers

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			base.OnRenderSizeChanged(sizeInfo);

			barHeight = BarBorder.ActualHeight;

			AttachMeterTransform();
		}

		#endregion

		#region Animation

		/// <summary>
		/// Compute the <see cref="currentDb"/> blurred value.
		/// </summary>
		private void dispatcherTimer_Tick(object sender, EventArgs e)
		{
			double maxMeterValue = InitDisplayDbVal;
			// Cleared on every tick, so the flag reflects only the current readings; any one entry
			// reporting overload sets it.
			isCurrentlyOverload = false;

			if (null != MeterInfo)
			{
				if (IsVisible)
				{
					foreach (MeterEntry meterEntry in MeterInfo.MeterEntries)
					{
						double meterValue = MeterSlots.GetRawMeterValue(meterEntry);

						// Clamped before 20*log10, so 0.01 gives -40 dB; NaN, zero or negative
						// readings give the -43 dB floor.
						double meterValueDb =
							double.IsNaN(meterValue) || meterValue <= 0.0
							? InitDisplayDbVal
							: 20.0*
							  Math.Log10(
							      meterValue.RangeLimit(minMeterVal, maxMeterVal));

						maxMeterValue = Math.Max(maxMeterValue, meterValueDb);

				        // Once one entry reports overload, the remaining entries are not queried.
				        if (!isCurrentlyOverload)
				            isCurrentlyOverload = MeterSlots.GetMeterOverload(meterEntry);
					}
				}
			}

		    long tNow = Stopwatch.GetTimestamp();
			double tDelta = (tNow - tStart)/(double) Stopwatch.Frequency;
			tStart = tNow;

		    bool rising = maxMeterValue >= currentDb;
			// The rate for the direction and current level, times the elapsed seconds, gives this
			// tick's step.
			double currentDbDelta = MeterTableScale.GetScaledDeltaDb(rising, currentDb, lastDisplayType);
			currentDbDelta *= tDelta;

			// Clamped so currentDb never passes the target. With a fall rate of -50 and 0.1 s
			// elapsed, -10 dB falls 5 dB toward -30, but toward -12 it stops at -12.
			if (rising)
				currentDbDelta = Math.Min(currentDbDelta, maxMeterValue - currentDb);
			else
				currentDbDelta = Math.Max(currentDbDelta, maxMeterValue - currentDb);
			
			currentDb += currentDbDelta;							

			AttachMeterTransform();
		}
		
		/// <summary>
		/// Uses <see cref="PRIRORA.WpfCustomControls.OpacityRectangle.Value"/> to fill the bar;
		/// the value is written on change and at least every 0.2 seconds.
		/// </summary>
		private void UpdateFillBarHeight()
		{
         // Example with barHeight 50: a fill value of 0.4 gives 20 px and a mask height of 30. A
         // value of 1 is capped at 49 px, so at least 1 px stays masked.
         double fillHeight = MeterTableScale.GetMeterFill(currentDb, lastDisplayType);

			fillHeight *= barHeight;

			if (fillHeight > barHeight - 1.0)
				fillHeight = barHeight - 1.0;

			fillHeight = Math.Max(fillHeight, 0.0);

			double newMargin = Math.Ceiling(barHeight - fillHeight);

			bool forceUpdate = false;
			// A changed whole-pixel mask height is written at once; otherwise the time check below
			// rewrites the same value.
			if (newMargin != currentFillHeight)
			{
				currentFillHeight = newMargin;
				forceUpdate = true;
			}

			if (forceUpdate || Stopwatch.GetTimestamp() - tFillMarginChange > Stopwatch.Frequency*0.2/*seconds*/)
			{
				tFillMarginChange = Stopwatch.GetTimestamp();
				FillDisplay.Value = currentFillHeight;
			}
		}

		/// <summary>
		/// Updates <see cref="Overload"/> from <see cref="ShowOverload"/>
		/// and the current overload state.
		/// </summary>
		private void UpdateOverloadVisibilityState()
		{
			// Overload is true only while ShowOverload is set and a slot reports overload;
			// SetValue runs only when the value changes.
			bool newOverloadState = ShowOverload && isCurrentlyOverload;
			if (Overload != newOverloadState)
				SetValue(OverloadProperty, newOverloadState);
		}

		/// <summary>
		/// Animation: called by <see cref="OnRenderSizeChanged(SizeChangedInfo)"/>
		/// (and <see cref="dispatcherTimer_Tick"/>)
		/// </summary>
		private void AttachMeterTransform()
		{
			// Redraws from the fields set by ticks and by layout.
			UpdateFillBarHeight();
			UpdateOverloadVisibilityState();
		}

		#endregion

		#region Load and Unload Event Handlers

		private void OnLoad(object sender, RoutedEventArgs e)
		{
			// Subscribes whatever the visibility. The reset below makes the bar start empty, and
			// setting tStart keeps the first tick's interval short.
			if (refreshTimer != null)
				refreshTimer.Tick += dispatcherTimer_Tick;

			currentDb = InitDisplayDbVal;
			tStart = Stopwatch.GetTimestamp();
			
			AttachMeterTransform();
		}

		private void OnUnload(object sender, RoutedEventArgs e)
		{
			// Detaching stops the static timer from calling this control and from referencing it.
			if (refreshTimer != null)
				refreshTimer.Tick -= dispatcherTimer_Tick;
		}

		#endregion
	}
}
