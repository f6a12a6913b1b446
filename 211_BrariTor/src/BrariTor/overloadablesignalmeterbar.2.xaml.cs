/*
 * Drives a vertical level meter, made of a lower display region and an upper overload region, from
 * meter slot readings. It adds a peak marker and separate 0 dB and +6 dB overload indicators. A
 * static DispatcherTimer shared by all instances calls dispatcherTimer_Tick. The tick takes the
 * highest level, peak and overload flag over the selected bar's entries, moves dbLevel toward that
 * level at a rate limited by elapsed time, and runs AttachMeterTransform to push the state into
 * the XAML elements. BarNo and SingleMeterBars choose the list entry that is read, and the bar
 * collapses while none is valid; the load, unload and visibility handlers attach and detach the
 * tick handler.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Constants;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Ranges;

namespace BrariTor
{
	/// <summary>
	/// Signal meter bar with peak hold and 0dB / +6dB overload display.
	/// Contains all the details about the Animation engine
	/// (handling the tweening between meter values).
	/// </summary>
	internal partial class OverloadableSignalMeterBar : UserControl
	{
		#region Fields

		// Animation Engine:
		private const MeterDisplayType                displayType = MeterDisplayType.Digital2Sec;
		/// <summary>
		/// Floor in dB used for NaN or non-positive readings and whenever the animation is reset;
		/// dbLevel and currentPeak start here.
		/// </summary>
		private const double                          InitDisplayDbVal    = -43.0;
		/// <summary>
		/// Mirror of the BarNo dependency property, read by MeterInfo on each tick.
		/// </summary>
		private       int                             barNo;
		private       double                          dbLevel             = InitDisplayDbVal;
		/// <summary>
		/// Summed pixel height of the display and overload regions, set in OnRenderSizeChanged; the
		/// fill values from the scale are multiplied by it.
		/// </summary>
		private       double                          displayRatio;
		/// <summary>
		/// Height of the display region alone; once the peak height passes it, the peak marker
		/// moves into the overload region.
		/// </summary>
		private       double                          barEffectiveHeight;
		/// <summary>
		/// Height of the overload region, which takes the first part of the mask in
		/// UpdateFillBarSize.
		/// </summary>
		private       double                          controlHeight;
		/// <summary>
		/// Last masked (unfilled) height written by UpdateFillBarSize; the masks are rewritten only
		/// when this whole-pixel value changes.
		/// </summary>
		private       double                          currentFillHeight;
		/// <summary>
		/// Set on a tick when any entry reports a slot overload; drives the 0 dB indicators.
		/// </summary>
		private       bool                            isCurrentlyOverload;
		/// <summary>
		/// False while PeakHoldVisibility is not Visible, which stops UpdateDisplayFillMargin from
		/// moving the peak marker.
		/// </summary>
		private       bool                            needOverloadUpdate  = true;
		/// <summary>
		/// Latched when the level reaches +6 dB and held for OverloadHoldDuration after it drops.
		/// </summary>
		private       bool                            isCurrentlyOverload6dB;
		/// <summary>
		/// Shared by both peak fill elements; Thickness is a struct, so each assignment to an
		/// element's Margin takes a copy, and only Bottom is ever changed.
		/// </summary>
		private       Thickness                       fillMargin = new Thickness(2.0, 0.0, 2.0, 0.0);
		/// <summary>
		/// Linear amplitude limits for the scale's dB range, 10^(dB/20); for example, a -60 dB
		/// minimum becomes 0.001. Raw readings are clamped to these before conversion back to dB.
		/// </summary>
		private readonly double                       minMeterValue = Math.Pow(10.0, 0.05 * MeterTableScale.MinScaleVal(displayType));
		private readonly double                       maxMeterValue = Math.Pow(10.0, 0.05 * MeterTableScale.MaxScaleVal(displayType));

		// We hold these values to avoid making a copy of the list each display cycle
		private static DispatcherTimer                refreshTimer;
		private readonly List<SingleMeterBarInfo>     singleMeterBarsList = new List<SingleMeterBarInfo>();
		/// <summary>
		/// Timestamp of the previous tick, used to turn the scale's rate into a per-tick step.
		/// </summary>
		private long tStart;
		/// <summary>
		/// Timestamp of the last tick at +6 dB or more; zero makes a bounded hold expire on the
		/// next tick.
		/// </summary>
		private long tLastOverload;
		/// <summary>
		/// Level of the peak marker, kept at or above dbLevel.
		/// </summary>
		private double currentPeak = -43.0;

		#endregion

		/// <summary>
		/// The first instance creates the static timer at Send priority, enabled, with
		/// MeterSettings.MeterUpdateMs as its interval; every later instance reuses it and only
		/// subscribes in the load and visibility handlers.
		/// </summary>
		public OverloadableSignalMeterBar()
		{
			InitializeComponent();

			if (refreshTimer == null)
			{
				refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
				{
					Interval = TimeSpan.FromMilliseconds(MeterSettings.MeterUpdateMs),
					IsEnabled = true
				};
			}
		}

		#region Properties

		//
		// Public Properties
		//

		public static readonly DependencyProperty BarNoProperty
			= DependencyProperty.Register(
				"BarNo",
				typeof(int),
				typeof(OverloadableSignalMeterBar),
				new UIPropertyMetadata(-1, OnBarNoPropertyChanged));

		public static readonly DependencyProperty SingleMeterBarsProperty
			= DependencyProperty.Register(
				"SingleMeterBars",
				typeof(List<SingleMeterBarInfo>),
				typeof(OverloadableSignalMeterBar),
				new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

		/// <summary>
		/// Set only from UpdateOverload0dBState; the wrapper has no setter, so the property reports
		/// the slot overload state rather than taking input.
		/// </summary>
		public static readonly DependencyProperty Overload0dBProperty
			= DependencyProperty.Register(
				"Overload0dB",
				typeof(bool),
				typeof(OverloadableSignalMeterBar),
				new UIPropertyMetadata(false));

		/// <summary>
		/// Set only from UpdateOverload6dBState and carries the latched +6 dB state, which can stay
		/// true after the level falls.
		/// </summary>
		public static readonly DependencyProperty Overload6dBProperty
			= DependencyProperty.Register(
				"Overload6dB",
				typeof(bool),
				typeof(OverloadableSignalMeterBar),
				new UIPropertyMetadata(false));

		/// <summary>
		/// Defaults to Visible; its callback turns peak marker updates on or off.
		/// </summary>
		public static readonly DependencyProperty PeakHoldVisibilityProperty
			= DependencyProperty.Register(
				"PeakHoldVisibility",
				typeof(Visibility),
				typeof(OverloadableSignalMeterBar),
				new UIPropertyMetadata(Visibility.Visible, OnPeakHoldVisibilityChanged));

		/// <summary>
		/// Selects the entry of the meter list given by <see cref="BarNo"/>.
		/// </summary>
		private SingleMeterBarInfo MeterInfo
		{
			get
			{
				SingleMeterBarInfo result = null;

				// Gives null for the default BarNo of -1, for an index past the end and for an
				// empty list; the tick then reads nothing and the level decays to the floor.
				if (barNo >= 0 && barNo < singleMeterBarsList.Count)
					result = singleMeterBarsList[barNo];

				return result;
			}
		}

		private static void OnBarNoPropertyChanged(
			DependencyObject source,
			DependencyPropertyChangedEventArgs e)
		{
			var meter = (OverloadableSignalMeterBar)source;
			// Caches the index first, because the list handler called next checks visibility
			// against barNo.
			meter.barNo = meter.BarNo;
			if (meter.SingleMeterBars != null)
			{
				OnSingleMeterBarsPropertyChanged(source, e);
			}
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

		private static void OnSingleMeterBarsPropertyChanged(
			DependencyObject source,
			DependencyPropertyChangedEventArgs e)
		{
			var meter = (OverloadableSignalMeterBar)source;
			// Rebuilds the private snapshot from the bound list, so later additions to the bound
			// list are not seen until a new list is assigned.
			meter.singleMeterBarsList.Clear();

			if (null == meter.SingleMeterBars)
			{
				meter.Visibility = Visibility.Collapsed;
			}
			else
			{
				meter.singleMeterBarsList.AddRange(meter.SingleMeterBars.ToArray());

				// Hides the bar when the index is outside the new list. A later BarNo change
				// re-checks visibility against the current list.
				if (meter.barNo < 0 || meter.barNo >= meter.singleMeterBarsList.Count)
				{
					meter.Visibility = Visibility.Collapsed;
				}
				else
				{
					// Zero makes any bounded +6 dB hold expire on the next tick.
					meter.tLastOverload = 0;
					// Avoid problems with a displayed overload
					// when the list changes.
					meter.dbLevel = InitDisplayDbVal;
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
				return (List<SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty);
			}
			set
			{
				SetValue(SingleMeterBarsProperty, value);
			}
		}

		public bool Overload0dB
		{
			get
			{
				return (bool) GetValue(Overload0dBProperty);
			}
		}

		public bool Overload6dB
		{
			get
			{
				return (bool) GetValue(Overload6dBProperty);
			}
		}

		private static void OnPeakHoldVisibilityChanged(
			DependencyObject source,
			DependencyPropertyChangedEventArgs e)
		{
			var meter = (OverloadableSignalMeterBar)source;
			// When updates stop, the marker stays where it was last placed.
			meter.needOverloadUpdate = meter.PeakHoldVisibility == Visibility.Visible;
		}

		public Visibility PeakHoldVisibility
		{
			get
			{
				return (Visibility) GetValue(PeakHoldVisibilityProperty);
			}
			set
			{
				SetValue(PeakHoldVisibilityProperty, value);
			}
		}

		/// <summary>
		/// The current (animated) meter level in dB.
		/// </summary>
		public double DbLevel
		{
			get
			{
				return dbLevel;
			}
			set
			{
				dbLevel = value;
			}
		}

		#endregion

		#region Event Handlers

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			base.OnRenderSizeChanged(sizeInfo);

			// Read after layout; the fill and peak fractions are scaled to the sum of both
			// heights.
			barEffectiveHeight = DisplayRegion.ActualHeight;
			controlHeight = OverloadRegion.ActualHeight;
			displayRatio = barEffectiveHeight + controlHeight;

			AttachMeterTransform();
		}

		#endregion

		#region Animation Engine

		private void dispatcherTimer_Tick(object sender, EventArgs e)
		{
			// This local is in dB and shadows the linear field; this.maxMeterValue below refers to
			// the field. Both locals start at the floor, so an empty or hidden meter decays toward
			// -43 dB.
			double maxMeterValue = InitDisplayDbVal; // i.e. dBFs
			double maxPeakValue = InitDisplayDbVal; // i.e. dBFs

			if (null != MeterInfo)
			{
				if (IsVisible)
				{
					// Reset only when readings are taken; one entry reporting overload is enough
					// to set it.
					isCurrentlyOverload = false;

					foreach (MeterEntry meterEntry in MeterInfo.MeterEntries)
					{
						// Index 0 is the raw reading and index 1 the peak reading, both converted
						// as linear amplitudes.
						double[] meterReadings = MeterSlots.GetRawAndPeakMeterValue(meterEntry);

				    // The raw value is clamped to the scale limits before 20*log10, so 0.1 gives
				    // -20 dB; the peak reading is converted without clamping.
				    double meterValue = double.IsNaN(meterReadings[0]) || meterReadings[0] <= 0.0
						    ? InitDisplayDbVal
						    : 20.0 * Math.Log10(
						        meterReadings[0].RangeLimit(minMeterValue, this.maxMeterValue));

				    double peakValue = double.IsNaN(meterReadings[1]) || meterReadings[1] <= 0.0
						    ? InitDisplayDbVal
						    : 20.0*Math.Log10(meterReadings[1]);

						maxMeterValue = Math.Max(maxMeterValue, meterValue);
						maxPeakValue = Math.Max(maxPeakValue, peakValue);

                        // Once one entry reports overload, the remaining entries are not queried.
                        if (!isCurrentlyOverload)
                            isCurrentlyOverload = MeterSlots.GetMeterOverload(meterEntry);

                    }
				}
			}

			long tNow = Stopwatch.GetTimestamp();
			double tDelta = (tNow - tStart)/(double) Stopwatch.Frequency;
			tStart = tNow;

			bool rising = maxMeterValue >= dbLevel;
			// The scale supplies a rate for the direction and current level; multiplying it by the
			// elapsed seconds gives this tick's step.
			double currentDbDelta =
				MeterTableScale.GetScaledDeltaDb(rising, dbLevel, displayType);

			currentDbDelta *= tDelta;

			// Clamped so the step never passes the target. With a rise rate of 100 and 0.05 s
			// elapsed, -20 dB moves to -15 on the way to -10, while 0.2 s would give 20 dB and
			// stops at -10. The falling branch does the same for a negative step.
			if (rising)
				currentDbDelta = Math.Min(currentDbDelta, maxMeterValue - dbLevel);
			else
				currentDbDelta = Math.Max(currentDbDelta, maxMeterValue - dbLevel);

			dbLevel += currentDbDelta;

			// The peak marker never sits below the animated bar.
			currentPeak = Math.Max(maxPeakValue, dbLevel);


			// Uses the instantaneous highest level rather than dbLevel, so one tick at +6 dB
			// latches the indicator and restarts the hold.
			if (maxMeterValue >= 6.0)
			{
				isCurrentlyOverload6dB = true;
				tLastOverload = tNow;
			}
			else if (isCurrentlyOverload6dB)
			{
				// An unbounded OverloadHoldDuration is replaced by int.MaxValue seconds, so the
				// latch effectively never clears.
				bool persist =
					RealValueConstants.IsPseudoInfinity(Singleton<MeterSettings>.Instance.OverloadHoldDuration);
				if (tNow - tLastOverload >
					Stopwatch.Frequency*
						(persist
							? int.MaxValue
							: Singleton<MeterSettings>.Instance.OverloadHoldDuration))
				{
					isCurrentlyOverload6dB = false;
				}
			}

			AttachMeterTransform();
		}

		/// <summary>
		/// Updates the opacity masks of the overload and display regions
		/// to the current meter level.
		/// </summary>
		private void UpdateFillBarSize()
		{
			// Example with a 100 px display region and a 20 px overload region (120 px total): a
			// fill value of 0.5 gives 60 px and masks 60 px, 20 in the overload region and 40 in
			// the display region. A value of 0.9 gives 108 px and masks only 12 px of the overload
			// region.
			double settingFillHeight = MeterTableScale.GetMeterFill(dbLevel, displayType);

			settingFillHeight *= displayRatio;

			// Capping at the total minus 1 keeps at least one pixel masked; Math.Ceiling then
			// rounds the masked height up to whole pixels.
			if (settingFillHeight > displayRatio -1.0)
				settingFillHeight = displayRatio -1.0;

			if (settingFillHeight < 0)
				settingFillHeight = 0;

			double marginHeight = Math.Ceiling(displayRatio - settingFillHeight);

			if (marginHeight != currentFillHeight)
			{
				currentFillHeight = marginHeight;

				if (currentFillHeight > controlHeight)
				{
					// The overload region is fully masked
					OverloadMask.Value = controlHeight;
					// The rest of the mask goes into the display region
					DisplayOverload.Value = currentFillHeight - controlHeight;
				}
				else // The display region is fully shown
				{
					OverloadMask.Value = currentFillHeight;
					DisplayOverload.Value = 0.0;
				}
			}
		}

		private void UpdateDisplayFillMargin()
		{
			if (needOverloadUpdate)
			{
				// Peak height from the bottom, one pixel below the scaled fill of currentPeak. In
				// the 100 px plus 20 px layout, 0.5 gives 59 px in the display region, and 0.9
				// gives 107 px, which moves the marker into the overload region with a bottom
				// margin of 7.
				double newFillHeight = MeterTableScale.GetMeterFill(currentPeak, displayType) * displayRatio -1.0;

				if (newFillHeight < 0)
					newFillHeight = 0;

				if (newFillHeight <= barEffectiveHeight -1.0)
				{
					// Only one of the two markers is opaque at a time; comparing against
					// fillMargin.Bottom skips rewriting an unchanged position.
					if (fillMargin.Bottom != newFillHeight)
					{
						OverloadFill.Opacity = 0.0;
						DisplayFill.Opacity = 1.0;
						fillMargin.Bottom = newFillHeight;
						DisplayFill.Margin = fillMargin;
					}
				}
				else if (fillMargin.Bottom != newFillHeight -barEffectiveHeight)
				{
					OverloadFill.Opacity = 1.0;
					DisplayFill.Opacity = 0.0;
					fillMargin.Bottom = newFillHeight -barEffectiveHeight;
					OverloadFill.Margin = fillMargin;
				}
			}
		}

		private void UpdateOverload0dBState()
		{
			if (isCurrentlyOverload)
			{
				// One element's state stands for the pair, so both are set only on a change;
				// Hidden keeps their layout space.
				if (FillOverLimits.Visibility != Visibility.Visible)
				{
					FillOverLimits.Visibility = Visibility.Visible;
					OverLimitsDisplay.Visibility = Visibility.Visible;
				}
			}
			else
			{
				if (FillOverLimits.Visibility != Visibility.Hidden)
				{
					FillOverLimits.Visibility = Visibility.Hidden;
					OverLimitsDisplay.Visibility = Visibility.Hidden;
				}
			}

			SetValue(Overload0dBProperty, isCurrentlyOverload);
		}

		private void UpdateOverload6dBState()
		{
			if (isCurrentlyOverload6dB)
			{
				if (FillOverload6dB.Visibility != Visibility.Visible)
				{
					FillOverload6dB.Visibility = Visibility.Visible;
					OverLimits6dBDisplay.Visibility = Visibility.Visible;
				}
			}
			else
			{
				if (FillOverload6dB.Visibility != Visibility.Hidden)
				{
					FillOverload6dB.Visibility = Visibility.Hidden;
					OverLimits6dBDisplay.Visibility = Visibility.Hidden;
				}
			}
			SetValue(Overload6dBProperty, isCurrentlyOverload6dB);
		}

		/// <summary>
		/// Animation: called by <see cref="OnRenderSizeChanged(SizeChangedInfo)"/>
		/// (and <see cref="dispatcherTimer_Tick(object, EventArgs)"/>)
		/// </summary>
		private void AttachMeterTransform()
		{
			// Each step reads only fields set by the tick and by layout, so together they redraw
			// the whole bar from current state.
			UpdateFillBarSize();
			UpdateDisplayFillMargin();
			UpdateOverload0dBState();
			UpdateOverload6dBState();
		}

		private void OnLoad(object sender, RoutedEventArgs e)
		{
			// Nothing happens while the bar is hidden; OnVisibilityChanged subscribes once
			// IsVisible becomes true.
			if (IsVisible)
			{
				// Resets the level and peak to the floor before the first redraw, so the bar
				// starts empty.
				dbLevel = InitDisplayDbVal;
				currentPeak = InitDisplayDbVal;

				AttachMeterTransform();

				if (refreshTimer != null)
					refreshTimer.Tick += dispatcherTimer_Tick;
			}
		}

		private void OnUnload(object sender, RoutedEventArgs e)
		{
			// Detaching stops the static timer from calling this control and from referencing it.
			if (refreshTimer != null)
				refreshTimer.Tick -= dispatcherTimer_Tick;
		}

		private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// When the bar stops being visible the handler is removed, so hidden bars do no work
			// per tick.
			if (IsVisible)
			{
				// First refresh the local values,
				dispatcherTimer_Tick(sender, null);
				// then attach to the shared timer.

				if (refreshTimer != null)
					refreshTimer.Tick += dispatcherTimer_Tick;
			}
			else
			{
				if (refreshTimer != null)
					refreshTimer.Tick -= dispatcherTimer_Tick;
			}
		}

		#endregion

	}
}
