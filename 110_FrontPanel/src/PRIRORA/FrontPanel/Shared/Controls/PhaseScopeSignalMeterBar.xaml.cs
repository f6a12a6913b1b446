/*
 * Drives one vertical level bar of a phase scope: it takes its signal and peak-hold meter entries
 * from the LegNum-th element of SourceInfoList, then, while visible, polls their raw values on two
 * dispatcher timers shared by every instance. The fast timer turns raw values into dB, applies
 * attack and release ballistics (correlation values pass straight through), clamps to the -120 to
 * 0 dB range and publishes mask and peak proportions for the view to bind. The slower timer copies
 * the smoothed level into MeterReading and colours it against ReferenceDb. Property-changed
 * callbacks reset the levels, or recompute rates and the reference fill, when their inputs change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums.Displays;

namespace PRIRORA.FrontPanel.Shared.Controls
{
	/// <summary>
	/// This is a full metre bar for the phase scope component
	/// </summary>
	public partial class PhaseScopeSignalMeterBar
	{
		public PhaseScopeSignalMeterBar ()
		{
			InitializeComponent ();

			IsVisibleChanged += OnVisibilityChanged;

			// The timers are static, so the first bar constructed creates them and every later bar
			// reuses them; each bar adds its own Tick handlers only while it is visible.
			if ( PhaseScopeSignalMeterBar.s_refreshTimer == null ) {
				// Send priority and IsEnabled = true start the timer at once, even before any
				// handler is attached.
				PhaseScopeSignalMeterBar.s_refreshTimer = new DispatcherTimer (DispatcherPriority.Send)
				{
					Interval = TimeSpan.FromMilliseconds (MeterSettings.MeterUpdateMs),
					IsEnabled = true
				};
			}

			if ( PhaseScopeSignalMeterBar.s_refreshMeterReadingTimer == null ) {
				// This interval is MeterReadingUpdateFactor times the fast one, so the numeric
				// readout changes at a quarter of the bar's rate; with a 50 ms update, for
				// instance, the readout would refresh every 200 ms.
				PhaseScopeSignalMeterBar.s_refreshMeterReadingTimer = new DispatcherTimer (DispatcherPriority.Send)
				{
					Interval = TimeSpan.FromMilliseconds (MeterSettings.MeterUpdateMs * MeterReadingUpdateFactor),
					IsEnabled = true
				};
			}
		}

		#region Dependency Properties

		/// <summary>
		/// Only the element at index LegNum is used; a change to this property is what applies
		/// LegNum, so LegNum must be set before the list is assigned.
		/// </summary>
		public static readonly DependencyProperty SourceInfoListProperty = DependencyProperty.Register (nameof (SourceInfoList),
		                                                                                                typeof (List<MeterPrepareEventArgs.DspPeakSourceInfo>),
		                                                                                                typeof (PhaseScopeSignalMeterBar),
		                                                                                                new PropertyMetadata (OnSourceInfoListChanged));

		/// <summary>
		/// The callback runs only when the value changes, so the field defaults for the attack rate
		/// stay in effect until Attack is set to a different value.
		/// </summary>
		public static readonly DependencyProperty AttackProperty = DependencyProperty.Register (nameof (Attack),
		                                                                                        typeof (double),
		                                                                                        typeof (PhaseScopeSignalMeterBar),
		                                                                                        new PropertyMetadata (OnAttackChanged));

		/// <summary>
		/// As with Attack, the default release rate in its field applies until Release changes.
		/// </summary>
		public static readonly DependencyProperty ReleaseProperty = DependencyProperty.Register (nameof (Release),
		                                                                                         typeof (double),
		                                                                                         typeof (PhaseScopeSignalMeterBar),
		                                                                                         new PropertyMetadata (OnReleaseChanged));

		/// <summary>
		/// Switching type rescales the dB conversion, so the callback restarts both levels from the
		/// floor.
		/// </summary>
		public static readonly DependencyProperty MeterTypeProperty = DependencyProperty.Register (nameof (MeterType),
		                                                                                           typeof (PhaseScopeMeterType),
		                                                                                           typeof (PhaseScopeSignalMeterBar),
		                                                                                           new PropertyMetadata
		                                                                                                   (PhaseScopeMeterType.Amplitude, OnMeterTypeChanged));

		/// <summary>
		/// The callback collapses the peak-hold indicator when the hold time is InfS.
		/// </summary>
		public static readonly DependencyProperty PeakHoldTimeProperty = DependencyProperty.Register (nameof (PeakHoldTime),
		                                                                                             typeof (PhaseScopePeakHoldTime),
		                                                                                             typeof (PhaseScopeSignalMeterBar),
		                                                                                             new PropertyMetadata
		                                                                                                     (PhaseScopePeakHoldTime.OneS, OnPeakHoldTimeChanged));

		/// <summary>
		/// Holds negative infinity instead of -120 when the smoothed level sits exactly at the
		/// display floor.
		/// </summary>
		public static readonly DependencyProperty MeterReadingProperty = DependencyProperty.Register (nameof (MeterReading),
		                                                                                              typeof (double),
		                                                                                              typeof (PhaseScopeSignalMeterBar),
		                                                                                              new PropertyMetadata (0.0));

		public static readonly DependencyProperty MeterReadingColourProperty = DependencyProperty.Register (nameof (MeterReadingColour),
		                                                                                                    typeof (LedColourType),
		                                                                                                    typeof (PhaseScopeSignalMeterBar),
		                                                                                                    new PropertyMetadata
		                                                                                                            (LedColourType.White));

		public static readonly DependencyProperty ReferenceColourProperty = DependencyProperty.Register (nameof (ReferenceColour),
		                                                                                                 typeof (LedColourType),
		                                                                                                 typeof (PhaseScopeSignalMeterBar),
		                                                                                                 new PropertyMetadata
		                                                                                                         (LedColourType.Yellow));

		/// <summary>
		/// Changing it moves the upper fill boundary and re-evaluates the peak colour immediately
		/// rather than waiting for a tick.
		/// </summary>
		public static readonly DependencyProperty ReferenceDbProperty = DependencyProperty.Register (nameof (ReferenceDb),
		                                                                                             typeof (double),
		                                                                                             typeof (PhaseScopeSignalMeterBar),
		                                                                                             new PropertyMetadata (OnReferenceDbChanged));

		public static readonly DependencyProperty PeakColourProperty = DependencyProperty.Register (nameof (PeakColour),
		                                                                                            typeof (LedColourType),
		                                                                                            typeof (PhaseScopeSignalMeterBar),
		                                                                                            new PropertyMetadata
		                                                                                                    (LedColourType.Green));

		public static readonly DependencyProperty LabelProperty = DependencyProperty.Register (nameof (Label),
		                                                                                       typeof (string),
		                                                                                       typeof (PhaseScopeSignalMeterBar),
		                                                                                       new PropertyMetadata (string.Empty));

		public static readonly DependencyProperty PhaseScopeMeterBarLabelTextStyleProperty =
			DependencyProperty.Register (nameof (PhaseScopeMeterBarLabelTextStyle), typeof (Style), typeof (PhaseScopeSignalMeterBar), new PropertyMetadata (null));

		public static readonly DependencyProperty PhaseScopeMeterBarLabelRowHeightProperty =
			DependencyProperty.Register (nameof (PhaseScopeMeterBarLabelRowHeight), typeof (int), typeof (PhaseScopeSignalMeterBar), new PropertyMetadata (13));

		public static readonly DependencyProperty PeakHoldVisibilityProperty = DependencyProperty.Register (nameof (PeakHoldVisibility),
		                                                                                                    typeof (Visibility),
		                                                                                                    typeof (PhaseScopeSignalMeterBar),
		                                                                                                    new PropertyMetadata (Visibility.Visible));

		/// <summary>
		/// Fraction from 0 to 1 of the bar height at which the peak-hold marker sits; forced to 0
		/// while the marker is not visible.
		/// </summary>
		public static readonly DependencyProperty PeakHoldLevelProportionProperty =
			DependencyProperty.Register (nameof (PeakHoldLevelProportion), typeof (double), typeof (PhaseScopeSignalMeterBar), new PropertyMetadata (0.0));

		/// <summary>
		/// One minus the fill fraction of the smoothed level, so it measures the unlit part of the
		/// bar; a fill of 0.75 gives a mask of 0.25.
		/// </summary>
		public static readonly DependencyProperty PlotMaskProportionProperty = DependencyProperty.Register (nameof (PlotMaskProportion),
		                                                                                                    typeof (double),
		                                                                                                    typeof (PhaseScopeSignalMeterBar),
		                                                                                                    new PropertyMetadata (0.0));

		/// <summary>
		/// One minus the fill fraction at ReferenceDb, the portion of the bar above the reference
		/// level.
		/// </summary>
		public static readonly DependencyProperty UpperFillProportionProperty = DependencyProperty.Register (nameof (UpperFillProportion),
		                                                                                                     typeof (double),
		                                                                                                     typeof (PhaseScopeSignalMeterBar),
		                                                                                                     new PropertyMetadata (0.0));

		public static readonly DependencyProperty PhaseScopeSignalMeterBarBorderStyleProperty =
			DependencyProperty.Register (nameof (PhaseScopeSignalMeterBarBorderStyle),
			                             typeof (Style),
			                             typeof (PhaseScopeSignalMeterBar),
			                             new PropertyMetadata (null));

		#endregion

		//this is used for binding.

		#region Properties

		public int LegNum
		{
			// Index into SourceInfoList; it is read only when SourceInfoList changes, so changing
			// it later has no effect until the list is assigned again.
			get; set;
		}

		/// <summary>
		/// Entry whose raw value drives the smoothed bar level.
		/// </summary>
		private MeterEntry SignalMeterEntry { get; set; }

		/// <summary>
		/// Entry whose raw value drives the peak-hold marker.
		/// </summary>
		private MeterEntry PeakHoldMeterEntry { get; set; }

		public List<MeterPrepareEventArgs.DspPeakSourceInfo> SourceInfoList
		{
			get => (List<MeterPrepareEventArgs.DspPeakSourceInfo>) GetValue (SourceInfoListProperty);
			set => SetValue (SourceInfoListProperty, value);
		}

		public double Attack
		{
			get => (double) GetValue (AttackProperty);
			set => SetValue (AttackProperty, value);
		}

		public double Release
		{
			get => (double) GetValue (ReleaseProperty);
			set => SetValue (ReleaseProperty, value);
		}

		public PhaseScopeMeterType MeterType
		{
			get => (PhaseScopeMeterType) GetValue (MeterTypeProperty);
			set => SetValue (MeterTypeProperty, value);
		}

		public PhaseScopePeakHoldTime PeakHoldTime
		{
			get => (PhaseScopePeakHoldTime) GetValue (PeakHoldTimeProperty);
			set => SetValue (PeakHoldTimeProperty, value);
		}

		public double MeterReading
		{
			get => (double) GetValue (MeterReadingProperty);
			set => SetValue (MeterReadingProperty, value);
		}

		public LedColourType MeterReadingColour
		{
			get => (LedColourType) GetValue (MeterReadingColourProperty);
			set => SetValue (MeterReadingColourProperty, value);
		}

		public LedColourType ReferenceColour
		{
			get => (LedColourType) GetValue (ReferenceColourProperty);
			set => SetValue (ReferenceColourProperty, value);
		}

		public double ReferenceDb
		{
			get => (double) GetValue (ReferenceDbProperty);
			set => SetValue (ReferenceDbProperty, value);
		}

		public LedColourType PeakColour
		{
			get => (LedColourType) GetValue (PeakColourProperty);
			set => SetValue (PeakColourProperty, value);
		}

		public string Label
		{
			get => (string) GetValue (LabelProperty);
			set => SetValue (LabelProperty, value);
		}

		public Style PhaseScopeMeterBarLabelTextStyle
		{
			get => (Style) GetValue (PhaseScopeMeterBarLabelTextStyleProperty);
			set => SetValue (PhaseScopeMeterBarLabelTextStyleProperty, value);
		}

		public int PhaseScopeMeterBarLabelRowHeight
		{
			get => (int) GetValue (PhaseScopeMeterBarLabelRowHeightProperty);
			set => SetValue (PhaseScopeMeterBarLabelRowHeightProperty, value);
		}

		public Visibility PeakHoldVisibility
		{
			get => (Visibility) GetValue (PeakHoldVisibilityProperty);
			set => SetValue (PeakHoldVisibilityProperty, value);
		}

		public double PeakHoldLevelProportion
		{
			get => (double) GetValue (PeakHoldLevelProportionProperty);
			set => SetValue (PeakHoldLevelProportionProperty, value);
		}

		public double PlotMaskProportion
		{
			get => (double) GetValue (PlotMaskProportionProperty);
			set => SetValue (PlotMaskProportionProperty, value);
		}

		public double UpperFillProportion
		{
			get => (double) GetValue (UpperFillProportionProperty);
			set => SetValue (UpperFillProportionProperty, value);
		}

		public Style PhaseScopeSignalMeterBarBorderStyle
		{
			get => (Style) GetValue (PhaseScopeSignalMeterBarBorderStyleProperty);
			set => SetValue (PhaseScopeSignalMeterBarBorderStyleProperty, value);
		}

		#endregion

		private void ApplySourceInfo ()
		{
			// Out-of-range indices and null elements fall through to the hidden case; a null list
			// never reaches here because the caller returns first.
			if ( LegNum >= 0 && LegNum < SourceInfoList.Count && SourceInfoList [ LegNum ] != null ) {
				SignalMeterEntry = SourceInfoList [ LegNum ].MeterEntry;
				PeakHoldMeterEntry = SourceInfoList [ LegNum ].DspPeakMeterEntry;
				Label = SourceInfoList [ LegNum ].FormattingInfo.Label;

				// The entries are set before the bar becomes visible, so the Tick handlers
				// attached on becoming visible already read the new source.
				Visibility = Visibility.Visible;
			}
			else {
				Label = string.Empty;
				// Hidden keeps the bar's layout space, and the earlier meter entries stay
				// assigned; losing visibility also detaches the timer handlers.
				Visibility = Visibility.Hidden;
			}
		}

		private void OnVisibilityChanged (object sender, DependencyPropertyChangedEventArgs e)
		{
			// Design-time instances never attach to the timers, so a designer view shows a static
			// bar.
			if ( IsVisible && !DesignerProperties.GetIsInDesignMode (this) ) {
				// Restarting at the floor and taking a fresh timestamp stops the first tick from
				// using the time spent hidden as dt, which would make the bar jump.
				m_currentDisplayValue = MinDisplayDbVal;
				m_syncObject = Stopwatch.GetTimestamp ();
				// Paints the floor level at once instead of leaving the last frame shown before
				// the bar was hidden.
				DisplayUpdate ();

				
				if ( s_refreshTimer != null ) {
					s_refreshTimer.Tick += s_refreshTimer_Tick;
				}

				if ( s_refreshMeterReadingTimer != null )
				{
					s_refreshMeterReadingTimer.Tick += s_refreshMeterReadingTimer_Tick;
				}
			}
			else {
				// Detaching on hide stops hidden bars from polling the meter slots, and it pairs
				// with the attach above so handlers are not added twice.
				if ( s_refreshTimer != null ) {
					s_refreshTimer.Tick -= s_refreshTimer_Tick;
				}

				if ( s_refreshMeterReadingTimer != null )
				{
					s_refreshMeterReadingTimer.Tick -= s_refreshMeterReadingTimer_Tick;
				}
			}
		}

		#region Update Meter Settings

		/// <summary>
		/// Stopwatch timestamp of the previous ballistics step; the elapsed time since it scales
		/// the per-tick change of the level.
		/// </summary>
		private long m_syncObject;
		private static DispatcherTimer s_refreshTimer;
		private static DispatcherTimer s_refreshMeterReadingTimer;
		/// <summary>
		/// Caps the raw signal before the logarithm, so an amplitude reading can reach at most 20 ×
		/// log10(1e10) = 200 dB before the 0 dB clamp.
		/// </summary>
		private const double MaxSignalLevel = 10000000000;
		private const double MeterReadingUpdateFactor = 4;

		private const MeterDisplayType DisplayType = MeterDisplayType.Signal;
		/// <summary>
		/// Display range in dB; every published level is clamped into -120 to 0.
		/// </summary>
		private const double MinDisplayDbVal = -120;
		private const double MaxDisplayDbVal = 0;
		private double m_currentDisplayValue = MinDisplayDbVal;
		private double m_currentPeakHoldValue = MinDisplayDbVal;
		/// <summary>
		/// Starting attack and release rates, converted once by MeterSettings.RateToDelta and
		/// replaced when Attack or Release changes.
		/// </summary>
		private double m_activeAttack = MeterSettings.RateToDelta (10, true);
		private double m_activeRelease = MeterSettings.RateToDelta (500, false);

		private void s_refreshTimer_Tick (object sender, EventArgs e)
		{
			// Both values stay at the floor when the bar is not visible or a raw value is NaN.
			var valueDB = MinDisplayDbVal;
			var peakValueDB = MinDisplayDbVal;

			if ( IsVisible ) {
				var signalValue = MeterSlots.GetRawMeterValue (SignalMeterEntry);
				if ( double.IsNaN (signalValue) ) {
					valueDB = MinDisplayDbVal;
				}
				else {
					// Amplitude readings use 20 × log10 and other types use 10 × log10; a raw
					// value of 0.1 gives -20 dB as amplitude and -10 dB otherwise.
					valueDB = (MeterType == PhaseScopeMeterType.Amplitude)
						? 20.0 * Math.Log10 (Math.Min (MaxSignalLevel, signalValue))
						: 10.0 * Math.Log10 (Math.Min (MaxSignalLevel, signalValue));
				}

				var peakValue = MeterSlots.GetRawMeterValue (PeakHoldMeterEntry);
				if ( double.IsNaN (peakValue) ) {
					peakValueDB = MinDisplayDbVal;
				}
				else {
					// Unlike the signal path, the peak value is not capped by MaxSignalLevel, but
					// the 0 dB clamp below still bounds the result.
					peakValueDB = (MeterType == PhaseScopeMeterType.Amplitude) ? 20.0 * Math.Log10 (peakValue) : 10.0 * Math.Log10 (peakValue);
				}
			}

			// Correlation levels jump straight to the new value with no ballistics.
			if ( MeterType == PhaseScopeMeterType.Correlation ) {
				m_currentDisplayValue = valueDB;
			}
			else {
				var curTime = Stopwatch.GetTimestamp ();
				// Elapsed seconds since the previous step, so the movement per tick depends on
				// real time rather than on how regularly the timer fires.
				var dt = (curTime - m_syncObject) / (double)Stopwatch.Frequency;
				m_syncObject = curTime;

				var increasing = valueDB >= m_currentDisplayValue;
				// The scaled rate for the current level and direction, using attack when rising
				// and release when falling, is multiplied by dt to get this tick's change in dB.
				var displayDelta = MeterTableScale.GetScaledDeltaDb (increasing, m_currentDisplayValue, DisplayType, null, m_activeAttack, m_activeRelease) *
				                   dt;
				// Stops the step from overshooting the target: at -60 dB with a target of -20 dB
				// and a computed rise of 50 dB, the step is cut to 40 dB and the level lands on
				// -20.
				displayDelta = (increasing) ? Math.Min (displayDelta, valueDB - m_currentDisplayValue) : Math.Max (displayDelta, valueDB - m_currentDisplayValue);
				m_currentDisplayValue = m_currentDisplayValue + displayDelta;
			}

			// Clamping also lifts a negative-infinity level from a zero reading back to -120.
			m_currentDisplayValue = Math.Max (MinDisplayDbVal, m_currentDisplayValue);
			m_currentDisplayValue = Math.Min (MaxDisplayDbVal, m_currentDisplayValue);
			// The peak is rebuilt on every tick from the peak source, and it is never drawn below
			// the current bar level.
			m_currentPeakHoldValue = Math.Max (peakValueDB, m_currentDisplayValue);
			m_currentPeakHoldValue = Math.Min (MaxDisplayDbVal, m_currentPeakHoldValue);
			DisplayUpdate ();
		}

		private void s_refreshMeterReadingTimer_Tick (object sender, EventArgs e)
		{
			// Exact comparison with the floor works because the clamp stores -120 itself whenever
			// the level bottoms out.
			MeterReading = m_currentDisplayValue.Equals(MinDisplayDbVal) ? double.NegativeInfinity : m_currentDisplayValue;

			// Below ReferenceDb the readout is white; from ReferenceDb up to just under 0 dB it
			// takes ReferenceColour; since the level is clamped to 0, red appears only at exactly
			// 0 dB; with ReferenceDb at -18, a level of -10 gives ReferenceColour.
			if ( m_currentDisplayValue < ReferenceDb )
			{
				MeterReadingColour = LedColourType.White;
			}
			else if ( m_currentDisplayValue < 0 )
			{
				MeterReadingColour = ReferenceColour;
			}
			else
			{
				MeterReadingColour = LedColourType.Red;
			}
		}

		private void DisplayUpdate ()
		{
			// The mask is updated first, then the peak marker and its colour.
			UpdatePlotMask ();
			RefreshPeakHold ();
		}

		private void UpdatePlotMask ()
		{
			PlotMaskProportion = 1 - MeterTableScale.GetMeterFill (m_currentDisplayValue, DisplayType);
		}

		private void RefreshPeakHold ()
		{
			// With the marker collapsed the proportion is zeroed and PeakColour is left as it was.
			if ( PeakHoldVisibility != Visibility.Visible ) {
				PeakHoldLevelProportion = 0;
				return;
			}

			PeakHoldLevelProportion = MeterTableScale.GetMeterFill (m_currentPeakHoldValue, DisplayType);
			DisplayRefData ();
		}

		private void DisplayRefData ()
		{
			// Strictly above the reference the peak takes ReferenceColour; at or below it the peak
			// is green.
			PeakColour = m_currentPeakHoldValue > ReferenceDb ? ReferenceColour : LedColourType.Green;
		}

		private static void OnSourceInfoListChanged (DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			var meter = source as PhaseScopeSignalMeterBar;
			if ( meter == null ) {
				return;
			}

			// A null list is ignored, so the bar keeps its earlier source, label and visibility.
			if ( meter.SourceInfoList == null ) {
				return;
			}

			meter.ApplySourceInfo ();
			// The display reset must come before the peak reset, because the peak copies the
			// display level and so also drops to the floor.
			meter.ResetDisplayLevel ();
			meter.ResetPeakLevel ();
		}

		private static void OnAttackChanged (DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			var meter = source as PhaseScopeSignalMeterBar;
			if ( meter == null || !(e.NewValue is double) ) {
				return;
			}

			// The new value is converted once here rather than on every tick; true selects the
			// attack conversion.
			meter.m_activeAttack = MeterSettings.RateToDelta ((double)e.NewValue, true);
		}

		private static void OnReleaseChanged (DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			var meter = source as PhaseScopeSignalMeterBar;
			if ( meter == null || !(e.NewValue is double) ) {
				return;
			}

			// Same conversion as for attack, with false selecting the release conversion.
			meter.m_activeRelease = MeterSettings.RateToDelta ((double)e.NewValue, false);
		}

		private static void OnMeterTypeChanged (DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			var meter = source as PhaseScopeSignalMeterBar;
			if ( meter == null || !(e.NewValue is PhaseScopeMeterType) ) {
				return;
			}

			meter.ResetDisplayLevel ();
			meter.ResetPeakLevel ();
		}

		private static void OnPeakHoldTimeChanged (DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			var meter = source as PhaseScopeSignalMeterBar;
			if ( meter == null ) {
				return;
			}

			// Every other hold time shows the marker; while collapsed, RefreshPeakHold keeps
			// PeakHoldLevelProportion at 0.
			meter.PeakHoldVisibility = meter.PeakHoldTime == PhaseScopePeakHoldTime.InfS ? Visibility.Collapsed : Visibility.Visible;
		}

		private static void OnReferenceDbChanged (DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			var meter = source as PhaseScopeSignalMeterBar;
			if ( meter == null ) {
				return;
			}

			// The upper fill is recomputed only here, so it stays at its default of 0 until
			// ReferenceDb changes.
			meter.UpdateUpperFill ();
			meter.DisplayRefData ();
		}

		private void ResetDisplayLevel ()
		{
			// Restarting the timestamp with the level keeps the next dt measured from the reset
			// rather than from an older tick.
			m_currentDisplayValue = MinDisplayDbVal;
			m_syncObject = Stopwatch.GetTimestamp ();
		}

		public void ResetPeakLevel ()
		{
			// Drops the held peak to the present bar level; the next tick rebuilds it from the
			// peak-hold source.
			m_currentPeakHoldValue = m_currentDisplayValue;
		}

		private void UpdateUpperFill ()
		{
			// GetMeterFill gives the fill fraction at ReferenceDb, and subtracting it from 1 gives
			// the height above the reference.
			UpperFillProportion = 1.0 - MeterTableScale.GetMeterFill (ReferenceDb, DisplayType);
		}

		#endregion
	}
}
