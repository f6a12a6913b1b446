/*
 * Shows a metered reading as separate hours, minutes and seconds strings, using the view model in
 * the DataContext to turn the reading into a duration. It inherits the shared-timer refresh from
 * TextMeterView. Each tick and rebuild there calls the sealed UpdateDisplay here, which fills
 * these three fields and leaves ValueText unset.
 */
using System;
using System.Windows;
using PRIRORA.MeterSlotsLib;
using PRIRORA.UIFramework.Assigner;


namespace PRIRORA.GUIFramework.Assigner.Meters
{
    /// <summary>
    /// Interaction logic for TimerMeter.xaml
    /// </summary>
    public partial class TimerMeter : TextMeterView
    {
        /// <summary>
        /// Hours, Minutes and Seconds start as BlankDisplay until the first update with a view
        /// model and a real reading.
        /// </summary>
        public static readonly DependencyProperty HoursProperty = DependencyProperty.Register(
            "Hours", typeof(String),
            typeof(TimerMeter),
            new PropertyMetadata(BlankDisplay));

        public static readonly DependencyProperty MinutesProperty = DependencyProperty.Register(
            "Minutes", typeof(String),
            typeof(TimerMeter),
            new PropertyMetadata(BlankDisplay));

        public static readonly DependencyProperty SecondsProperty = DependencyProperty.Register(
            "Seconds", typeof(String),
            typeof(TimerMeter),
            new PropertyMetadata(BlankDisplay));

        private const String BlankDisplay = "--";

        public String Hours
        {
            get { return (String)GetValue(HoursProperty); }
            set { SetValue(HoursProperty, value); }
        }

        public String Minutes
        {
            get { return (String)GetValue(MinutesProperty); }
            set { SetValue(MinutesProperty, value); }
        }

        public String Seconds
        {
            get { return (String)GetValue(SecondsProperty); }
            set { SetValue(SecondsProperty, value); }
        }

        public TimerMeter()
        {
            // Set before NullValueDisplay. Its callback already redraws with no DataContext and
            // writes the inherited "---" placeholder, then the next line's callback redraws with
            // "--". The 0.0 sentinel means a reading of exactly zero shows blank.
            MeteredValue = new MeteredValue
                               {
                                   NullValue = 0.0,
                                   ConversionMethod = MeteredValue.SlotValueConversionMethod.None,
                                   CombinationMethod = MeteredValue.MultiSlotCombinationMethod.Max
                               };
            NullValueDisplay = BlankDisplay;
            InitializeComponent();
        }

        private TimerMeterViewModel ViewModel
        {
            get { return DataContext as TimerMeterViewModel; }
        }

        protected sealed override void UpdateDisplay()
        {
            var vm = ViewModel;
            var mv = MeteredValue;
            if (vm != null && mv != null)
            {
                double meterValue = mv.Value;
                if (meterValue.Equals(mv.NullValue))
                {
                    Hours = Minutes = Seconds = NullValueDisplay;
                    return;
                }

                // Hours is the TimeSpan hour component, 0 to 23, so whole days are dropped: a
                // 26-hour duration shows 2 hours.
                var timespan = vm.GetTimerDuration(mv.Value);
                // The integer parts use the inherited DisplayFormat, so the default F2 would
                // render 5 seconds as 5.00.
                Seconds = timespan.Seconds.ToString(DisplayFormat);
                Minutes = timespan.Minutes.ToString(DisplayFormat);
                Hours = timespan.Hours.ToString(DisplayFormat);
            }
            else
            {
                // With no view model or no metered value, all three fields show the placeholder.
                Hours = Minutes = Seconds = NullValueDisplay;
            }
        }
    }
}
