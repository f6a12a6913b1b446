/*
 * Drives one bar of a digital level meter with overload lamps and a peak-hold marker. A timer
 * shared by all instances reads the meter entries of the selected bar on each tick and converts
 * the readings to dB. It eases a smoothed level toward the loudest entry and redraws through
 * UpdateDisplay. The selected bar comes from SingleMeterBars indexed by BarNo. BarNo must be set
 * before the list is assigned, because the visibility check runs only when the list changes.
 * Render size changes cache the segment heights that all bar and peak math depends on.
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
using PRIRORA.UtilsLib;

namespace BrariTor
{
    /// <summary>
    /// Interaction logic for OverloadableSignalMeterBar.xaml
    /// </summary>
    internal partial class ConditionProviderRegistryTree
    {
        /// <summary>
        /// The default of -1 means no bar is selected. The callback only copies the value into
        /// barIndex, so changing BarNo later does not re-run the range and visibility check.
        /// </summary>
        public static readonly DependencyProperty BarNoProperty =
            DependencyProperty.Register("BarNo", typeof(int), typeof(ConditionProviderRegistryTree), new UIPropertyMetadata(-1,
                OnBarNoPropertyChanged));

        public static readonly
            DependencyProperty SingleMeterBarsProperty =
                DependencyProperty.Register("SingleMeterBars", typeof (List<SingleMeterBarInfo>), typeof (ConditionProviderRegistryTree), new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        public static readonly DependencyProperty Overload0dBProperty =
            DependencyProperty.Register("Overload0dB", typeof (bool), typeof (ConditionProviderRegistryTree), new UIPropertyMetadata(false));

        public static readonly DependencyProperty Overload6dBProperty =
            DependencyProperty.Register("Overload6dB", typeof (bool), typeof (ConditionProviderRegistryTree), new UIPropertyMetadata(false));

        /// <summary>
        /// Mirrored into isPeakHoldVisible so the per-tick drawing path can test a plain bool.
        /// </summary>
        public static readonly DependencyProperty PeakHoldVisibilityProperty =
            DependencyProperty.Register("PeakHoldVisibility", typeof (Visibility), typeof (ConditionProviderRegistryTree),
                new UIPropertyMetadata(Visibility.Visible, OnPeakHoldVisibilityChanged));
        private const MeterDisplayType DisplayType = MeterDisplayType.Digital;
        /// <summary>
        /// The floor used for silence, for NaN or non-positive readings, and for resets. When
        /// nothing is read, the level decays toward this value.
        /// </summary>
        private const double InitDisplayDbVal = -43.0d;
        private int barIndex;
        private Double normalizedLevel, levelHeight, coveredHeight;
        private bool isOverload0dB;
        private bool isOverload6dB;
        private readonly List<SingleMeterBarInfo> meterBars = new List<SingleMeterBarInfo>();
        /// <summary>
        /// Both scaling factors are fixed for the Digital display type when the control is built.
        /// They are passed with each level reading into ConnectWindow before the log conversion.
        /// </summary>
        private readonly double levelExponent = Math.Pow(10, 0.05 *FunctionServiceRegistryTree.PublishDockingPane(MeterDisplayType.Digital));
        private readonly double levelGain = Math.Pow(10, 0.05 *FunctionServiceRegistryTree.AllocateNode(MeterDisplayType.Digital));
        private double dbLevel = InitDisplayDbVal;
        private double peakDbLevel = InitDisplayDbVal;
        /// <summary>
        /// Static, so a single timer serves every instance. Each control adds and removes its own
        /// Tick handler.
        /// </summary>
        private static DispatcherTimer s_refreshTimer;
        /// <summary>
        /// Starts at 0, so the first tick sees a very large elapsed time. The clamp on the step
        /// still keeps the level from passing its target.
        /// </summary>
        private long lastTickTimestamp;
        /// <summary>
        /// Time of the last reading at or above 6 dB, used to decide when the 6 dB lamp may turn
        /// off.
        /// </summary>
        private long overload6dBTimestamp;
        private bool isPeakHoldVisible = true;
        private Thickness needleMargin = new Thickness(2, 0, 2, 0);
        private double totalHeight, lowerHeight, upperHeight;
        /// <summary>
        /// Returns null when barIndex is outside the copied list, which makes a tick read nothing
        /// and let the level fall to the floor.
        /// </summary>
        private SingleMeterBarInfo MeterInfo
	        {
	            get
	            {
	                return barIndex >= 0 && barIndex < meterBars.Count
	                    ? meterBars[barIndex]
	                    : null;
	            }
	        }

	    public ConditionProviderRegistryTree()
        {
            InitializeComponent();

            // Only the first instance creates the timer, and it is enabled at once. Later
            // instances reuse it.
            if (s_refreshTimer == null)
            {
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
                {
                    Interval = TimeSpan.FromMilliseconds(QueueSetRegistryTree.variableCountAndcancelInitialized),
                    IsEnabled = true
                };
            }
        }

        private static void OnBarNoPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var sender = (ConditionProviderRegistryTree)source;

            sender.barIndex = sender.BarNo;
        }

        public int BarNo
        {
            get
            {
                return (int)GetValue(BarNoProperty);
            }

            set { SetValue(BarNoProperty, value); }
        }

        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var sender = (ConditionProviderRegistryTree) source;

            // The list is snapshotted into meterBars, so edits to the bound list are not seen
            // until the property is assigned again.
            sender.meterBars.Clear();

            if (sender.SingleMeterBars == null)
            {
                sender.Visibility = Visibility.Hidden;
                return;
            }

            sender.meterBars.AddRange(sender.SingleMeterBars.ToArray());

            // The default BarNo of -1 lands here, so the bar stays hidden until a valid index is
            // set first.
            if (sender.barIndex < 0 || sender.barIndex >= sender.meterBars.Count)
            {
                sender.Visibility = Visibility.Hidden;
                return;
            }

            // Clearing the hold time and resetting the level makes a newly assigned bar start from
            // the floor.
            sender.overload6dBTimestamp = 0;

            sender.dbLevel = InitDisplayDbVal;
            
            sender.UpdateDisplay();
            

            sender.Visibility = Visibility.Visible;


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
                return (bool)GetValue(Overload6dBProperty);
	        }
	    }

	    private static void OnPeakHoldVisibilityChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
	    {
	        var s = (ConditionProviderRegistryTree) source;
	        s.isPeakHoldVisible = s.PeakHoldVisibility == Visibility.Visible;
	    }

	    public Visibility PeakHoldVisibility
	    {
	        get { return (Visibility) GetValue(PeakHoldVisibilityProperty); }
	        set { SetValue(PeakHoldVisibilityProperty, value); }
	    }

	    /// <summary>
	    /// The setter writes the smoothed level directly, and the next tick eases onward from that
	    /// value.
	    /// </summary>
	    public double DbLevel
	    {
	        get { return dbLevel; }
	        set { dbLevel = value; }
	    }


		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			base.OnRenderSizeChanged(sizeInfo);

			// Save the size of the meter segments for quick access
			lowerHeight = lowerSegment.ActualHeight;
			upperHeight = upperSegment.ActualHeight;
			// Before the first layout these heights are 0, and UpdateBar then clamps the bar
			// height to 0.
			totalHeight = lowerHeight + upperHeight;

            
		    UpdateDisplay();
		}
        
        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            var updatedvalues = InitDisplayDbVal;
            var dblevel = InitDisplayDbVal;

            // isOverload0dB is cleared only inside this branch. While hidden or unassigned, the 0
            // dB lamp keeps its last state.
            if (MeterInfo != null && IsVisible)
            {
                isOverload0dB = false;
                foreach (MeterEntry meterEntry in MeterInfo.MeterEntries)
                {
                    double[] vals = EditorSerializerRegistryTree.UnregisterEditor(meterEntry);

                    double updatedvalue;

                    // vals[0] feeds the bar level, and vals[1] feeds the peak. Each becomes the
                    // floor when NaN or not positive, because the log of such values is undefined.
                    if (double.IsNaN(vals[0]) || vals[0] <= 0)
                    {
                        updatedvalue = InitDisplayDbVal;
                    }
                    else
                    {
                        updatedvalue = 20 * Math.Log10(TextFileInvokerStubLoader.ConnectWindow<double>(vals[0], levelExponent, levelGain));
                    }

                    double db;
                    if (double.IsNaN(vals[1]) || vals[1] <= 0)
                    {
                        db = InitDisplayDbVal;
                    }
                    else
                    {
                        // For example, vals[1] = 1 gives 0 dB and 0.5 gives about -6.02 dB.
                        db = 20*Math.Log10(vals[1]);
                    }

                    // With several entries, the bar follows the loudest one. The 0 dB flag latches
                    // once any entry reports it, and later entries are not asked.
                    updatedvalues = Math.Max(updatedvalues,  updatedvalue);
                    dblevel = Math.Max(dblevel, db);
                    if (!isOverload0dB)
                    {
                        isOverload0dB = EditorSerializerRegistryTree.InsertPane(meterEntry);
                    }
                }
            }

            long timestamp = Stopwatch.GetTimestamp();
            // Stopwatch ticks divided by Frequency give seconds, so the rate from ListMemory is
            // scaled per second.
            double elapsedTime = (double) (timestamp - lastTickTimestamp)/(double) Stopwatch.Frequency;
            lastTickTimestamp = timestamp;

            bool increasing = updatedvalues >= dbLevel;
            double dbui_rate = FunctionServiceRegistryTree.ListMemory(increasing, dbLevel, MeterDisplayType.Digital);
            dbui_rate*= elapsedTime;
            // The clamp stops the step at the target. For example, at -43 dB with a target of -10
            // dB, a step of 20 dB moves the level to -23 dB, while a step of 50 dB stops at -10
            // dB. When falling, Math.Max keeps the step from going below the negative gap.
            if (increasing)
                dbui_rate = Math.Min(dbui_rate, updatedvalues - dbLevel);
            else
                dbui_rate = Math.Max(dbui_rate, updatedvalues - dbLevel);
            dbLevel += dbui_rate;

            // The peak is recomputed on every tick and is never lower than the smoothed level, so
            // it does not hold across ticks by itself.
            peakDbLevel = Math.Max(dblevel, dbLevel);

            // This uses the raw maximum reading, not the smoothed level, so a short burst of 6 dB
            // or more lights the lamp at once.
            if (updatedvalues >= 6)
            {
                isOverload6dB = true;
                overload6dBTimestamp = timestamp;
            }
            else if (isOverload6dB)
            {
                // The flag clears only after the setting's value in seconds has passed since the
                // last 6 dB reading. A setting of exactly 61 uses Int32.MaxValue seconds instead,
                // so the lamp stays on.
                bool sticky = Singleton<QueueSetRegistryTree>.Instance.ChangeSolutionAndTestStream == 61d;
                if (timestamp - overload6dBTimestamp >
                    Stopwatch.Frequency * (sticky ? Int32.MaxValue : Singleton<QueueSetRegistryTree>.Instance.ChangeSolutionAndTestStream))
                    isOverload6dB = false;
            }

            UpdateDisplay();
            

        }

	    private void UpdateBar()
        {
            normalizedLevel = FunctionServiceRegistryTree.SplitStub(dbLevel, MeterDisplayType.Digital);

            // The normalized level is scaled to pixels and kept between 0 and totalHeight - 1.
            levelHeight = normalizedLevel * totalHeight;

            if (levelHeight > totalHeight - 1)
                levelHeight = totalHeight - 1;

            if (levelHeight < 0)
                levelHeight = 0;


            // The covered part is measured from the top. For example, totalHeight 200 and a
            // normalized level of 0.5 give levelHeight 100 and a cover of 100.
            var tempValue = Math.Ceiling(totalHeight - levelHeight);

            // The covers are written only when the rounded value changes, which avoids layout work
            // on ticks where nothing moved.
            if (tempValue != coveredHeight)
            {
                coveredHeight = tempValue;

                // When the cover is deeper than the upper segment, it is split. For example, with
                // upperHeight 60, a cover of 100 sets the upper cover to 60 and the lower cover to
                // 40.
                if (coveredHeight > upperHeight)
                {
                    upperSegmentCover.Value = upperHeight; // first go fill lower region
                    lowerSegmentCover.Value = coveredHeight - upperHeight; // then fill rest in upper region
                }
                else
                {
                    upperSegmentCover.Value = coveredHeight; // fill lower region with value
                    lowerSegmentCover.Value = 0; // hide the needle in the upper region
                }
            }
        }

		private void UpdatePeakHold()
        {
            if (isPeakHoldVisible)
            {
                // The peak is placed in pixels from the bottom and clamped at 0. Inside the lower
                // segment, the needle is moved. Above it, the rectangle is moved by its offset
                // above lowerHeight. For example, lowerHeight 140 and a peak at 150 give a margin
                // of 10. One Thickness is shared by both elements, and each is moved only when the
                // bottom margin differs.
                var tempValue1 = FunctionServiceRegistryTree.SplitStub(peakDbLevel, MeterDisplayType.Digital)*totalHeight - 1;

                if (tempValue1 < 0)
                    tempValue1 = 0;

                // Peakhold - needle display
                if (tempValue1 <= lowerHeight - 1)
                {
                    if (needleMargin.Bottom != tempValue1)
                    {
                        upperPeakRectangle.Opacity = 0; // hide the difference rectangle
                        peakNeedle.Opacity = 1; // show the needle to end the difference

                        needleMargin.Bottom = tempValue1;
                        peakNeedle.Margin = needleMargin;
                    }
                }
                    // Peakhold - difference display
                else
                {
                    if (needleMargin.Bottom != tempValue1 - lowerHeight)
                    {
                        upperPeakRectangle.Opacity = 1; // place the difference rect
                        peakNeedle.Opacity = 0; // hide the needle to end the difference

                        needleMargin.Bottom = tempValue1 - lowerHeight;
                        upperPeakRectangle.Margin = needleMargin;
                    }
                }

            }
        }

        private void UpdateOverloadIndicators()
        {
            if (isOverload0dB)
            {
                if (overload0dBIndicator.Visibility != Visibility.Visible)
                {
                    overload0dBIndicator.Visibility = Visibility.Visible;
                    overload0dBBorder.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (overload0dBIndicator.Visibility != Visibility.Hidden)
                {
                    overload0dBIndicator.Visibility = Visibility.Hidden;
                    overload0dBBorder.Visibility = Visibility.Hidden;
                }
            }

            // These properties have no public setter, so they are published from here on every
            // redraw for bindings to read.
            SetValue(Overload0dBProperty, isOverload0dB);

            if (isOverload6dB)
            {
                if (overload6dBIndicator.Visibility != Visibility.Visible)
                {
                    overload6dBIndicator.Visibility = Visibility.Visible;
                    overload6dBBorder.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (overload6dBIndicator.Visibility != Visibility.Hidden)
                {
                    overload6dBIndicator.Visibility = Visibility.Hidden;
                    overload6dBBorder.Visibility = Visibility.Hidden;
                }
            }
            SetValue(Overload6dBProperty, (isOverload6dB));
        }



        /// <summary>
        /// Bar, peak and lamps are drawn in that order from the current fields. This is called from
        /// ticks, size changes, list changes and load.
        /// </summary>
        private void UpdateDisplay()
        {
            UpdateBar();

            UpdatePeakHold();

            UpdateOverloadIndicators();
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
			// The handler is added only when the control is visible at load. Otherwise
			// OnVisibilityChanged adds it later.
			if (IsVisible)
			{
				dbLevel = InitDisplayDbVal;
				peakDbLevel = InitDisplayDbVal;
				
				UpdateDisplay();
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
                s_refreshTimer.Tick -= s_refreshTimer_Tick;
            }
        }

	    private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
	    {
	        if (IsVisible)
	        {
	            // Running a tick at once refreshes the display on becoming visible without waiting
	            // for the timer. Hiding removes the handler, so hidden bars do no work.
	            s_refreshTimer_Tick(sender, null);
                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick += s_refreshTimer_Tick;
                }
            }
	        else
	        {
                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick -= s_refreshTimer_Tick;
                }
            }
	    }
    }
}
