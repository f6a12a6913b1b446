/*
 * Shows one meter reading as formatted text and keeps it current through a single 100 ms
 * dispatcher timer that every instance shares. Changing the meter number, the metered value or the
 * base class's bar list picks which bar feeds the metered value, resets it and redraws. Each tick
 * refreshes and redraws a subscribed instance, but only while it is visible. Instances subscribe
 * on load and when they become visible, and unsubscribe on unload. Subclasses replace the text
 * output by overriding UpdateDisplay.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using PRIRORA.MeterSlotsLib;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    public class TextMeterView : MeterView
    {
        /// <summary>
        /// Static, so one timer serves all instances; it ticks on the dispatcher of the thread that
        /// first uses this type.
        /// </summary>
        private static readonly DispatcherTimer s_refreshTimer;
        /// <summary>
        /// A new meter number picks the bar again and resets the metered value through
        /// RebuildAspect; an index outside the bar list leaves the metered value with no bar info.
        /// </summary>
        public static readonly DependencyProperty MeterNumProperty = DependencyProperty.Register("MeterNum", typeof (int), typeof (TextMeterView), new PropertyMetadata(0, (d, e) => ((TextMeterView) d).RebuildAspect()));
        public static readonly DependencyProperty MeterForegroundProperty = DependencyProperty.Register("MeterForeground", typeof (SolidColorBrush), typeof (TextMeterView), new PropertyMetadata(Brushes.Transparent));
        public static readonly DependencyProperty MeterBackgroundProperty = DependencyProperty.Register("MeterBackground", typeof (SolidColorBrush), typeof (TextMeterView), new PropertyMetadata(Brushes.Transparent));
        /// <summary>
        /// Value and ValueText are outputs written by UpdateDisplay and have no change callbacks of
        /// their own.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof (double), typeof (TextMeterView), new PropertyMetadata(0.0));
        public static readonly DependencyProperty ValueTextProperty = DependencyProperty.Register("ValueText", typeof (string), typeof (TextMeterView), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty ValueTextStyleProperty = DependencyProperty.Register("ValueTextStyle", typeof (Style), typeof (TextMeterView), new PropertyMetadata(null));
        public static readonly DependencyProperty LabelTextProperty = DependencyProperty.Register("LabelText", typeof (string), typeof (TextMeterView), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty LabelTextStyleProperty = DependencyProperty.Register("LabelTextStyle", typeof (Style), typeof (TextMeterView), new PropertyMetadata(null));
        /// <summary>
        /// Standard numeric format for the reading: with the default F2, 3.14159 shows as 3.14. It
        /// has no callback, so a new format appears only on the next tick or rebuild.
        /// </summary>
        public static readonly DependencyProperty DisplayFormatProperty = DependencyProperty.Register("DisplayFormat", typeof (string), typeof (TextMeterView), new PropertyMetadata("F2"));
        /// <summary>
        /// The callback redraws at once, so a new placeholder shows without waiting for a timer
        /// tick.
        /// </summary>
        public static readonly DependencyProperty NullValueDisplayProperty = DependencyProperty.Register("NullValueDisplay", typeof (string), typeof (TextMeterView), new PropertyMetadata("---", (d, e) => ((TextMeterView) d).UpdateDisplay()));
        /// <summary>
        /// A new metered value is bound to the currently selected bar and reset before it is drawn.
        /// </summary>
        public static readonly DependencyProperty MeteredValueProperty = DependencyProperty.Register("MeteredValue", typeof (MeteredValue), typeof (TextMeterView), new PropertyMetadata(null, (d, e) => ((TextMeterView) d).RebuildAspect()));

        static TextMeterView()
        {
            // Send is the highest dispatcher priority, so ticks are not queued behind
            // lower-priority work such as rendering or input.
            s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send)
            {
                Interval = TimeSpan.FromMilliseconds(100),
                IsEnabled = true
            };
        }

        public TextMeterView()
        {
            // The timer subscription follows these events, so a view gets ticks only while it is
            // in the tree, and the static timer stops referencing it once it is unloaded.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            IsVisibleChanged += OnIsVisibleChanged;
        }

        public int MeterNum
        {
            get { return (int) GetValue(MeterNumProperty); }
            set { SetValue(MeterNumProperty, value); }
        }

        public SolidColorBrush MeterForeground
        {
            get { return (SolidColorBrush) GetValue(MeterForegroundProperty); }
            set { SetValue(MeterForegroundProperty, value); }
        }

        public SolidColorBrush MeterBackground
        {
            get { return (SolidColorBrush) GetValue(MeterBackgroundProperty); }
            set { SetValue(MeterBackgroundProperty, value); }
        }

        public double Value
        {
            get { return (double) GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public string ValueText
        {
            get { return (string) GetValue(ValueTextProperty); }
            set { SetValue(ValueTextProperty, value); }
        }

        public Style ValueTextStyle
        {
            get { return (Style) GetValue(ValueTextStyleProperty); }
            set { SetValue(ValueTextStyleProperty, value); }
        }

        public string LabelText
        {
            get { return (string) GetValue(LabelTextProperty); }
            set { SetValue(LabelTextProperty, value); }
        }

        public Style LabelTextStyle
        {
            get { return (Style) GetValue(LabelTextStyleProperty); }
            set { SetValue(LabelTextStyleProperty, value); }
        }

        public string DisplayFormat
        {
            get { return (string) GetValue(DisplayFormatProperty); }
            set { SetValue(DisplayFormatProperty, value); }
        }

        public string NullValueDisplay
        {
            get { return (string) GetValue(NullValueDisplayProperty); }
            set { SetValue(NullValueDisplayProperty, value); }
        }

        public MeteredValue MeteredValue
        {
            get { return (MeteredValue) GetValue(MeteredValueProperty); }
            set { SetValue(MeteredValueProperty, value); }
        }

        protected override void OnSingleMeterBarsPropertyChanged()
        {
            RebuildAspect();
        }

        private void RebuildAspect()
        {
            var meteredValue = MeteredValue;
            if (meteredValue != null)
            {
                // Uses the bar at MeterNum only when it exists: with 4 bars, MeterNum 2 selects
                // the third bar, while 4 or -1 gives null.
                meteredValue.MeterInfo = (SingleMeterBars == null || MeterNum < 0 || MeterNum >= SingleMeterBars.Count) ? null : SingleMeterBars[MeterNum];
                meteredValue.Reset();
            }
            UpdateDisplay();
        }

        protected virtual void UpdateDisplay()
        {
            var meteredValue = MeteredValue;
            // With no metered value only the text changes, and Value keeps its previous number.
            if (meteredValue == null)
            {
                ValueText = NullValueDisplay;
                return;
            }

            var meterValue = meteredValue.Value;
            Value = meterValue;
            // Equals compares exactly against the sentinel, so only a reading equal to NullValue
            // shows the placeholder.
            ValueText = meterValue.Equals(meteredValue.NullValue) ? NullValueDisplay : meterValue.ToString(DisplayFormat);
        }

        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            // OnLoaded subscribes even a hidden view, so this check keeps hidden views from
            // refreshing or redrawing.
            if (IsVisible)
            {
                var meteredValue = MeteredValue;
                if (meteredValue != null)
                    meteredValue.Refresh();
                UpdateDisplay();
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var meteredValue = MeteredValue;
            if (meteredValue != null)
                meteredValue.Reset();
            UpdateDisplay();

            if (s_refreshTimer != null)
            {
                // Removing first leaves exactly one subscription after repeated Loaded events,
                // because removing a handler that is absent does nothing.
                s_refreshTimer.Tick -= s_refreshTimer_Tick;
                s_refreshTimer.Tick += s_refreshTimer_Tick;
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Detaching lets the static timer drop its reference to this view.
            if (s_refreshTimer != null)
                s_refreshTimer.Tick -= s_refreshTimer_Tick;
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                // Always detach first and reattach only when visible, so visibility toggles never
                // stack duplicate handlers.
                s_refreshTimer.Tick -= s_refreshTimer_Tick;
                if (IsVisible)
                {
                    s_refreshTimer.Tick += s_refreshTimer_Tick;
                }
            }
        }
    }
}
