/*
 * Drives a vertical signal level meter from polled meter values. A shared dispatcher timer makes
 * each loaded, visible instance read the selected bar's meter entries and convert the loudest raw
 * and peak amplitudes to dB. It then moves the displayed level toward that target at a rate
 * limited by elapsed time and tracks a 6 dB overload with a hold time. The level is drawn by
 * sizing two masks over an upper and a lower grid, and the peak by moving one of two markers.
 * BarNo selects an entry from a private copy of SingleMeterBars, and a change to either property
 * collapses or resets and redraws the control.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.MeterSlotsLib;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Constants;
using PRIRORA.UtilsLib;
using System.Linq;
using System.Diagnostics;
using PRIRORA.WpfCustomControls;
using System.Windows.Threading;
using PRIRORA.UtilsLib.Ranges;
using PRIRORA.GUIFramework.Assigner.Meters;

namespace GUIFramework.Assigner.Meters
{
   /// <summary>
   ///    Signal level meter bar with peak hold and 0 dB / +6 dB overload indicators.
   /// </summary>
   internal partial class OverloadableSignalMeterBar : MeterBarControl
   {

      #region Constants
      /// <summary>
      /// Scale type passed to every MeterTableScale call, so range, fill and movement rate all
      /// follow the same scale.
      /// </summary>
      private const MeterDisplayType DisplayType = MeterDisplayType.AudioSignalLevel;
      /// <summary>
      /// Floor level in dB, used for NaN or non-positive readings and as the starting level after a
      /// reset.
      /// </summary>
      private const double InitDisplayDbVal = -43.0;
      #endregion

      #region Fields

      /// <summary>
      /// Cached copy of BarNo; a negative or too-large value makes MeterInfo return null.
      /// </summary>
      private int barIndex;
      private readonly List<SingleMeterBarInfo> meterBars = new List<SingleMeterBarInfo>();
      /// <summary>
      /// Last applied masked length in pixels, so mask values are only written when the rounded
      /// length changes.
      /// </summary>
      private double lastMaskOutside;
      private bool overload0dB;
      private bool overload6dB;
      /// <summary>
      /// Shared by all instances: created once and never stopped, while each instance only adds or
      /// removes its own Tick handler.
      /// </summary>
      private static DispatcherTimer s_refreshTimer;
      /// <summary>
      /// Stopwatch timestamp of the previous tick; starting at zero makes the first dt very large,
      /// so the first tick jumps straight to the target level.
      /// </summary>
      private long lastTickTime;
      private double displayDbVal = InitDisplayDbVal;
      private double peakDbVal = InitDisplayDbVal;
      private long lastOverloadTime;
      private double lowerHeight;
      private double maskSize;
      private double upperHeight;


      /// <summary>
      /// Scale bounds converted from dB to linear amplitude as 10^(dB/20), e.g. -60 dB gives 0.001;
      /// raw readings are clamped to these before conversion back to dB.
      /// </summary>
      private readonly double minDisplayAmp = Math.Pow(10.0, 0.05 * MeterTableScale.MinScaleVal(DisplayType));
      private readonly double maxDisplayAmp = Math.Pow(10.0, 0.05 * MeterTableScale.MaxScaleVal(DisplayType));


      private bool isPeakHoldVisible = true;


      /// <summary>
      /// Reused struct whose Bottom alone changes; it is assigned to whichever marker is currently
      /// shown.
      /// </summary>
      private Thickness peakHoldMargin = new Thickness(2, 0, 2, 0);
      #endregion

      public OverloadableSignalMeterBar()
      {
         InitializeComponent();
         // Only the first instance creates the timer; Send priority puts its ticks ahead of other
         // dispatcher work.
         if (s_refreshTimer == null)
         {
            s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
            {
               Interval = TimeSpan.FromMilliseconds(MeterSettings.MeterUpdateMs),
               IsEnabled = true,
            };
         }
      }


      /// <summary>
      /// Returns null when the cached index lies outside the copied list, which makes the tick fall
      /// back to the floor level.
      /// </summary>
      private SingleMeterBarInfo MeterInfo
      {
         get
         {
            if (barIndex >= 0 && barIndex < meterBars.Count)
            {
               return meterBars[barIndex];
            }
            else
            {
               return null;
            }
         }
      }



      /// <summary>
      ///    BarNo Dependency Property
      /// </summary>
      public static readonly DependencyProperty BarNoProperty =
          DependencyProperty.Register("BarNo", typeof(int), typeof(OverloadableSignalMeterBar),
                  new UIPropertyMetadata(-1, OnBarNoPropertyChanged));

      private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
      {
         OverloadableSignalMeterBar ctrl = (OverloadableSignalMeterBar)source;
         // The index is cached; when a list is already set, visibility and values are re-evaluated
         // against it.
         ctrl.barIndex = ctrl.BarNo;
         if (ctrl.SingleMeterBars != null)
         {
            // The BarNo event args are passed on, but the handler reads only the control's current
            // properties.
            OnSingleMeterBarsPropertyChanged(source, e);
         }
      }

      /// <summary>
      ///    Gets or sets the index of the displayed meter bar.
      /// </summary>
      public int BarNo
      {
         get { return (int)GetValue(BarNoProperty); }
         set { SetValue(BarNoProperty, value); }
      }

      /// <summary>
      ///    SingleMeterBars Dependency Property
      /// </summary>
      public static readonly DependencyProperty SingleMeterBarsProperty =
          DependencyProperty.Register("SingleMeterBars", typeof(List<SingleMeterBarInfo>), typeof(OverloadableSignalMeterBar),
                  new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

      private static void OnSingleMeterBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
      {
         OverloadableSignalMeterBar ctrl = (OverloadableSignalMeterBar)source;
         ctrl.meterBars.Clear();
         if (ctrl.SingleMeterBars == null)
         {
            ctrl.Visibility = Visibility.Collapsed;
            return;
         }

         // Later additions or removals in the bound list are not seen until the property is
         // assigned again.
         ctrl.meterBars.AddRange(ctrl.SingleMeterBars.ToArray()); // copy outer list
         // An index outside the list hides the control instead of drawing a bar.
         if (ctrl.barIndex < 0 || ctrl.barIndex >= ctrl.meterBars.Count)
         {
            ctrl.Visibility = Visibility.Collapsed;
            return;
         }

         // A new source starts from the floor with no overload timing; peakDbVal is not reset here
         // but is recomputed on the next tick.
         ctrl.lastOverloadTime = 0;
         ctrl.displayDbVal = InitDisplayDbVal;

         ctrl.UpdateMeter();
         ctrl.Visibility = Visibility.Visible;
      }

      /// <summary>
      ///    Gets or sets the meter bars this control can display.
      /// </summary>
      public List<SingleMeterBarInfo> SingleMeterBars
      {
         get { return (List<SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty); }
         set { SetValue(SingleMeterBarsProperty, value); }
      }


      /// <summary>
      ///    Overload0dB Dependency Property
      /// </summary>
      public static readonly DependencyProperty Overload0dBProperty =
          DependencyProperty.Register("Overload0dB", typeof(bool), typeof(OverloadableSignalMeterBar),
                  new UIPropertyMetadata(false));

      /// <summary>
      /// Read-only from outside; UpdateOverloadIndicators pushes the value on every redraw.
      /// </summary>
      public bool Overload0dB
      {
         get { return (bool)GetValue(Overload0dBProperty); }
      }

      /// <summary>
      ///    Overload6dB Dependency Property
      /// </summary>
      public static readonly DependencyProperty Overload6dBProperty =
          DependencyProperty.Register("Overload6dB", typeof(bool), typeof(OverloadableSignalMeterBar),
                  new UIPropertyMetadata(false));

      public bool Overload6dB
      {
         get { return (bool)GetValue(Overload6dBProperty); }
      }


      /// <summary>
      ///    PeakHoldVisibility Dependency Property
      /// </summary>
      public static readonly DependencyProperty PeakHoldVisibilityProperty =
          DependencyProperty.Register("PeakHoldVisibility", typeof(Visibility), typeof(OverloadableSignalMeterBar),
                  new UIPropertyMetadata(Visibility.Visible, OnPeakHoldVisibilityChanged));

      private static void OnPeakHoldVisibilityChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
      {
         OverloadableSignalMeterBar ctrl = (OverloadableSignalMeterBar)source;
         // Cached as a bool for the per-tick redraw; when false the markers are left where they
         // were.
         ctrl.isPeakHoldVisible = ctrl.PeakHoldVisibility == Visibility.Visible;
      }

      public Visibility PeakHoldVisibility
      {
         get { return (Visibility)GetValue(PeakHoldVisibilityProperty); }
         set { SetValue(PeakHoldVisibilityProperty, value); }
      }

      protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
      {
         base.OnRenderSizeChanged(sizeInfo);
         // Every redraw reads these cached heights; until the first size change maskSize is zero,
         // so mask and marker positions stay at zero.
         lowerHeight = grdLower.ActualHeight;
         upperHeight = grdUpper.ActualHeight;
         maskSize = lowerHeight + upperHeight;
         UpdateMeter();
      }
      private void s_refreshTimer_Tick(object sender, EventArgs e)
      {
         double newDisplayDbVal = InitDisplayDbVal;
         double newPeakDbVal = InitDisplayDbVal;
         // Without a selected bar, or when hidden, the targets stay at the floor so the level
         // falls, and overload0dB keeps its previous value.
         if (MeterInfo != null && IsVisible)
         {
            overload0dB = false;
            foreach (MeterEntry meterEntry in MeterInfo.MeterEntries)
            {
               // Both elements are treated as linear amplitudes: element 0 feeds the bar, element
               // 1 the peak marker.
               double[] meterValues = MeterSlots.GetRawAndPeakMeterValue(meterEntry);

               double v;
               if (Double.IsNaN(meterValues[0]) || meterValues[0] <= 0.0)
               {
                  v = InitDisplayDbVal;
               }
               else
               {
                  // Clamped before the log so the bar value stays within the scale; the peak value
                  // below is not clamped.
                  v = 20.0 * Math.Log10(RangeLimitHelper.RangeLimit(meterValues[0], minDisplayAmp, maxDisplayAmp));
               }
               double p;
               if (Double.IsNaN(meterValues[1]) || meterValues[1] <= 0.0)
               {
                  p = InitDisplayDbVal;
               }
               else
               {
                  p = 20.0 * Math.Log10(meterValues[1]);
               }

               // The loudest entry wins, e.g. entries at -12 dB and -3 dB give a target of -3 dB.
               newDisplayDbVal = Math.Max(newDisplayDbVal, v);
               newPeakDbVal = Math.Max(newPeakDbVal, p);

               if (!overload0dB)
               {
                  // One entry reporting overload is enough; once set, later entries are not
                  // queried this tick.
                  overload0dB = MeterSlots.GetMeterOverload(meterEntry);
               }
            }
         }

         long now = Stopwatch.GetTimestamp();
         // Elapsed seconds since the previous tick, so the movement speed does not depend on the
         // timer interval.
         double dt = (double)(now - lastTickTime) / Stopwatch.Frequency;
         lastTickTime = now;
         bool goingUp = newDisplayDbVal >= displayDbVal;
         // Rate in dB per second for the current level and direction, turned into a step by
         // multiplying with dt.
         double maxDeltaDb = MeterTableScale.GetScaledDeltaDb(goingUp, displayDbVal, DisplayType);
         maxDeltaDb *= dt;
         if (goingUp)
         {
            // Caps a rise at the remaining gap, e.g. a 1.5 dB step toward a target 0.5 dB higher
            // moves only 0.5 dB.
            maxDeltaDb = Math.Min(maxDeltaDb, newDisplayDbVal - displayDbVal);
         }
         else
         {
            // Math.Max with the negative gap keeps a fall from passing below the target.
            maxDeltaDb = Math.Max(maxDeltaDb, newDisplayDbVal - displayDbVal);
         }
         displayDbVal += maxDeltaDb;

         // The peak marker is never drawn below the bar and follows the newest peak reading with
         // no hold or decay.
         peakDbVal = Math.Max(newPeakDbVal, displayDbVal);

         // Overload
         if (newDisplayDbVal >= 6.0)
         {
            // Uses the clamped bar target, so this can only trigger if the scale maximum reaches 6
            // dB; each qualifying tick restarts the hold time.
            overload6dB = true;
            lastOverloadTime = now;
         }
         else if (overload6dB)
         {
            double ohd = Singleton<MeterSettings>.Instance.OverloadHoldDuration;
            bool isInfinity = RealValueConstants.IsPseudoInfinity(ohd);
            // Hold duration is in seconds; a pseudo-infinite setting becomes Int32.MaxValue
            // seconds, so the indicator then stays on in practice.
            if (now - lastOverloadTime > Stopwatch.Frequency * (isInfinity ? Int32.MaxValue : ohd))
            {
               overload6dB = false;
            }
         }

         UpdateMeter();
      }

      private void UpdateMask()
      {
         double meterFill = MeterTableScale.GetMeterFill(displayDbVal, DisplayType);
         var newPosition = meterFill * maskSize;
         // Position is clamped to the range 0 to maskSize - 1, so at least one pixel stays masked.
         if (newPosition > maskSize - 1.0)
         {
            newPosition = maskSize - 1.0;
         }
         if (newPosition < 0.0)
         {
            newPosition = 0.0;
         }

         // The masked length above the level is rounded up to whole pixels and fills the upper
         // grid first, then spills into the lower one; e.g. maskSize 200, upperHeight 50 and fill
         // 0.6 give position 120, outside 80, upper mask 50, lower mask 30.
         double newMaskOutside = Math.Ceiling(maskSize - newPosition);
         if (newMaskOutside != lastMaskOutside)
         {
            lastMaskOutside = newMaskOutside;
            if (lastMaskOutside > upperHeight)
            {
               upperMask.Value = upperHeight;
               lowerMask.Value = lastMaskOutside - upperHeight;
            }
            else
            {
               upperMask.Value = lastMaskOutside;
               lowerMask.Value = 0.0;
            }
         }
      }

      private void UpdatePeakHold()
      {
         if (isPeakHoldVisible)
         {
            // Marker offset from the bottom of the whole bar, one pixel below the fill position.
            double p = MeterTableScale.GetMeterFill(peakDbVal, DisplayType) * maskSize - 1.0;
            if (p < 0.0)
            {
               p = 0.0;
            }

            // Offsets inside the lower grid move the lower marker; higher ones move the upper
            // marker by p minus lowerHeight, e.g. lowerHeight 150 and p 170 give 20. Only one
            // marker is opaque at a time.
            if (p <= lowerHeight - 1.0)
            {
               // Nothing is written when the offset has not changed.
               if (peakHoldMargin.Bottom != p)
               {
                  upperPeakHold.Opacity = 0.0;
                  lowerPeakHold.Opacity = 1.0;
                  peakHoldMargin.Bottom = p;
                  lowerPeakHold.Margin = peakHoldMargin;
               }
            }
            else
            {
               if (peakHoldMargin.Bottom != p - lowerHeight)
               {
                  upperPeakHold.Opacity = 1.0;
                  lowerPeakHold.Opacity = 0.0;
                  peakHoldMargin.Bottom = p - lowerHeight;
                  upperPeakHold.Margin = peakHoldMargin;
               }
            }
         }
      }

      private void UpdateOverloadIndicators()
      {
         if (overload0dB)
         {
            // Visibility is only assigned on a change; Hidden keeps the indicator's layout space.
            if (overloadRect0dB.Visibility != Visibility.Visible)
            {
               overloadRect0dB.Visibility = Visibility.Visible;
               txt0dB.Visibility = Visibility.Visible;
            }
         }
         else
         {
            if (overloadRect0dB.Visibility != Visibility.Hidden)
            {
               overloadRect0dB.Visibility = Visibility.Hidden;
               txt0dB.Visibility = Visibility.Hidden;
            }
         }

         // Published on each redraw so bindings see the current state.
         this.SetValue(Overload0dBProperty, overload0dB);


         if (overload6dB)
         {
            if (overloadRect6dB.Visibility != Visibility.Visible)
            {
               overloadRect6dB.Visibility = Visibility.Visible;
               txt6dB.Visibility = Visibility.Visible;
            }
         }
         else
         {
            if (overloadRect6dB.Visibility != Visibility.Hidden)
            {
               overloadRect6dB.Visibility = Visibility.Hidden;
               txt6dB.Visibility = Visibility.Hidden;
            }
         }
         this.SetValue(Overload6dBProperty, overload6dB);
      }

      /// <summary>
      /// Redraws from cached fields only; called after each tick, size change, list change and
      /// load.
      /// </summary>
      private void UpdateMeter()
      {
         UpdateMask();
         UpdatePeakHold();
         UpdateOverloadIndicators();
      }

      private void OnLoad(object sender, RoutedEventArgs e)
      {
         // Only a visible control subscribes on load; a hidden one subscribes later through
         // OnVisibilityChanged.
         if (IsVisible)
         {
            displayDbVal = InitDisplayDbVal;
            peakDbVal = InitDisplayDbVal;
            UpdateMeter();
            if (s_refreshTimer != null)
            {
               s_refreshTimer.Tick += s_refreshTimer_Tick;
            }
         }
      }

      private void OnUnload(object sender, RoutedEventArgs e)
      {
         if (s_refreshTimer != null)
         {
            // Removing the handler stops ticks reaching an unloaded control while the shared timer
            // keeps running.
            s_refreshTimer.Tick -= s_refreshTimer_Tick;
         }
      }

      private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
      {
         if (IsVisible)
         {
            // An immediate tick redraws with current values instead of waiting a full interval;
            // because dt since the last tick may be large, the level can jump straight to the
            // target.
            s_refreshTimer_Tick(sender, null);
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
