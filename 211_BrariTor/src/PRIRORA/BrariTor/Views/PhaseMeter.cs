using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using System.Collections.Generic;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using System.Globalization;
using System.ComponentModel;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.NetworkTypes;
using PRIRORA.MeterSlotsLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.BrariTor.Views
{
    /// <summary>
    /// Class for a meter display which is used for phase or pan.  Multiple meters stack, and values sum, as 
    /// in TBarMeterDisplay.
    /// </summary>
    public class PhaseMeter : AssignerControlView
    {
        #region Private Members
        /// <summary>
        /// The numeric reading refreshes at a quarter of the marker rate: a 50 ms tick gives a 200
        /// ms reading.
        /// </summary>
        private const double MeterReadingUpdateFactor = 4;
        private const double InitDisplayVal = 0.0;
        /// <summary>
        /// Readings smaller than this in magnitude are shown as exactly zero, so the colour goes
        /// Off instead of flickering between positive and negative near silence.
        /// </summary>
        private const double MinSignalLevel = 0.005;
        private double m_meterValue;
        /// <summary>
        /// Both timers are static and shared by all instances; the first constructor sets their
        /// intervals.
        /// </summary>
        private static DispatcherTimer s_refreshTimer;
        private static DispatcherTimer s_refreshMeterReadingTimer;
        private int m_barNum;
        /// <summary>
        /// Held in a plain field, not a dependency property, because meter display types cannot be
        /// data-bound.
        /// </summary>
        private SingleMeterBarInfo m_meterInfo;
        #endregion

        #region Dependency properties (to be bound to slot meters)
        public static readonly DependencyProperty SingleMeterBarsProperty =
            DependencyProperty.Register(
                "SingleMeterBars",
                typeof(List<SingleMeterBarInfo>),
                typeof(PhaseMeter),
                new PropertyMetadata(
                    new PropertyChangedCallback(OnSingleMeterBarsPropertyChanged)));

        // Information for dependency properties that extract information from
        // slot meters.
        public static readonly DependencyProperty LevelMarkerColourProperty =
            DependencyProperty.Register(
                "LevelMarkerColour",
                typeof(LedColourType),
                typeof(PhaseMeter),
                new PropertyMetadata(LedColourType.Off));
        public static readonly DependencyProperty MeterReadingProperty =
            DependencyProperty.Register(
                "MeterReading",
                typeof(double),
                typeof(PhaseMeter),
                new PropertyMetadata(InitDisplayVal));

        public static readonly DependencyProperty MeterReadingColourProperty =
            DependencyProperty.Register(
                "MeterReadingColour",
                typeof(LedColourType),
                typeof(PhaseMeter),
                new PropertyMetadata(LedColourType.Off));

        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register(
                "Label",
                typeof(string),
                typeof(PhaseMeter),
                new PropertyMetadata(""));

        public static readonly DependencyProperty LevelProportionProperty =
            DependencyProperty.Register(
                "LevelProportion",
                typeof(double),
                typeof(PhaseMeter),
                new PropertyMetadata(InitDisplayVal));
        public static readonly DependencyProperty ScaleProperty =
            DependencyProperty.Register(
                "Scale",
                typeof(double),
                typeof(PhaseMeter),
                new PropertyMetadata(1.0));

        // Whether "positive" values are cyan and "negative" values are magenta.
        public static readonly DependencyProperty PositiveColourProperty =
            DependencyProperty.Register(
                "PositiveColour",
                typeof(LedColourType),
                typeof(PhaseMeter),
                new PropertyMetadata(LedColourType.LightBlue));
        public static readonly DependencyProperty NegativeColourProperty =
            DependencyProperty.Register(
                "NegativeColour",
                typeof(LedColourType),
                typeof(PhaseMeter),
                new PropertyMetadata(LedColourType.Magenta));
        #endregion
        #region Properties
        /// <summary>
        /// What meter bar we are showing.
        /// </summary>
        public int BarNum
        {
            get
            {
                return m_barNum;
            }
            set
            {
                // Setting BarNum does not reconnect the meter; the new bar takes effect only when
                // SingleMeterBars changes and ConnectMeter runs.
                m_barNum = value;
            }
        }

        /// <summary>
        /// The meter information of the bar being shown.  Must not push to dependency
        /// property, as meter display types cannot be data-bound.
        /// </summary>
        public SingleMeterBarInfo MeterInfo
        {
            get
            {
                return m_meterInfo;
            }
            set
            {
                m_meterInfo = value;
            }
        }

        /// <summary>
        /// Meter bars from which the one to show is selected by BarNum.
        /// </summary>
        public List<SingleMeterBarInfo> SingleMeterBars
        {
            get { return (List<SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty); }
            set { SetValue(SingleMeterBarsProperty, value); }
        }
        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            PhaseMeter meterDisplay = source as PhaseMeter;
            if (meterDisplay == null)
            {
                return;
            }
            meterDisplay.ConnectMeter();
        }

        /// <summary>
        /// Colour of line marking the actual level.
        /// </summary>
        public LedColourType LevelMarkerColour
        {
            get { return (LedColourType)GetValue(LevelMarkerColourProperty); }
            set { SetValue(LevelMarkerColourProperty, value); }
        }

        /// <summary>
        /// Numeric value of the meter level ("positive" or "negative" phase, i.e. ignoring any additional
        /// sign indicating in/out of phase).
        /// </summary>
        public double MeterReading
        {
            get { return (double)GetValue(MeterReadingProperty); }
            set { SetValue(MeterReadingProperty, value); }
        }

        /// <summary>
        /// Colour of the numeric meter level (cyan or magenta).
        /// </summary>
        public LedColourType MeterReadingColour
        {
            get { return (LedColourType)GetValue(MeterReadingColourProperty); }
            set { SetValue(MeterReadingColourProperty, value); }
        }

        /// <summary>
        /// String to show under the meter (probably "Phase").
        /// </summary>
        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        /// <summary>
        /// How far down the meter to show the input level, as a proportion between 0.0
        /// (top) and 1.0 (bottom).
        /// </summary>
        public double LevelProportion
        {
            get { return (double)GetValue(LevelProportionProperty); }
            set { SetValue(LevelProportionProperty, value); }
        }

        /// <summary>
        /// Maximum value of scale marking top ("in phase") of the meter.
        /// </summary>
        public double Scale
        {
            get { return (double)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }

        /// <summary>
        /// Colour to show "positive" numbers as (cyan).  User must choose LedColourType.
        /// </summary>
        public LedColourType PositiveColour
        {
            get { return (LedColourType)GetValue(PositiveColourProperty); }
            set { SetValue(PositiveColourProperty, value); }
        }

        /// <summary>
        /// Colour to show "negative" numbers as (magenta).  User must choose LedColourType.
        /// </summary>
        public LedColourType NegativeColour
        {
            get { return (LedColourType)GetValue(NegativeColourProperty); }
            set { SetValue(NegativeColourProperty, value); }
        }
        #endregion
        #region Constructor
        /// <summary>
        /// Constructor that initialises the refresh timers and binds standard properties
        /// that don't usually change (changes in marker and label colour we just accept being slightly 
        /// out of synch).
        /// </summary>
        public PhaseMeter()
        {
            IsVisibleChanged += new DependencyPropertyChangedEventHandler(OnVisibilityChanged);
            // The DataContext must be set before the bindings below, since they resolve
            // SingleMeterBars and MainColour against this view model.
            DataContext = new MeterViewModel();

            if (s_refreshTimer == null)
            {
                // To update the display regularly
                s_refreshTimer =
                    new DispatcherTimer(
                System.Windows.Threading.DispatcherPriority.Send)
                    {
                        Interval = TimeSpan.FromMilliseconds(TeltanexContext.firstTimer),
                        IsEnabled = true
                    };
            }
            if (s_refreshMeterReadingTimer == null)
            {
                // To update the display regularly
                s_refreshMeterReadingTimer =
                    new DispatcherTimer(
                System.Windows.Threading.DispatcherPriority.Send)
                    {
                        Interval = TimeSpan.FromMilliseconds(TeltanexContext.firstTimer * MeterReadingUpdateFactor),
                        IsEnabled = true
                    };
            }
            // OneWay binding, so each time the view model's list changes,
            // OnSingleMeterBarsPropertyChanged reconnects the meter.
            SetBinding(SingleMeterBarsProperty,
                           "SingleMeterBars",
                           BindingMode.OneWay);
            SetBinding(AssignerControlView.MainColourProperty, "MainColour", BindingMode.OneWay);
        }
        #endregion
        #region Event Overrides
        /// <summary>
        /// Handles a timer tick by fetching the (gain offset) value from the SlotMeter and 
        /// pushing it to the DisplayMeter.  
        /// </summary>
        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Catch any DependencyPropertyAssignmentExceptions
                ControlProviderPaneSite.CloseConfig(
                    "PhaseMeter.RefreshTimerTick");

                // Need a slot to display
                if (MeterInfo != null && IsVisible && MeterInfo.MeterEntries.Count == 1)
                {
                    double newVal;
                    MeterEntry entry = MeterInfo.MeterEntries[0];
                    newVal =
                        AddinLayout.AttachAssistant(entry.MeterNum, MeterInfo.MeterEntries[0].MeterType);
                    // NaN is shown as zero so the level and reading never become NaN.
                    m_meterValue = Double.IsNaN(newVal) ? 0.0 : newVal;

                    if (Math.Abs(m_meterValue) < MinSignalLevel)
                    {
                        m_meterValue = 0.0;
                    }
                }
                UpdateLevel();
            }
            finally
            {
                ControlProviderPaneSite.DisableNode();
            }
        }



        /// <summary>
        /// Handles a timer tick by fetching the displayed numeric value from the SlotMeter and pushing
        /// it to the DisplayMeter (similar to s_refreshTimer, but updates less regularly).  
        /// </summary>
        private void s_refreshMeterReadingTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Catch any DependencyPropertyAssignmentExceptions
                ControlProviderPaneSite.CloseConfig(
                    "PhaseMeter.RefreshMeterReadingTimerTick");
                // This takes the value the faster tick last stored and does not read the meter
                // itself, so the number can lag the marker by up to one slow interval.
                MeterReading = m_meterValue;
                // Exact zero, which includes readings snapped below MinSignalLevel, turns the
                // number's colour Off.
                if (m_meterValue.Equals(0.0))
                {
                    MeterReadingColour = LedColourType.Off;
                }
                else
                {
                    MeterReadingColour = m_meterValue > 0.0 ?
                        PositiveColour : NegativeColour;
                }
            }
            finally
            {
                ControlProviderPaneSite.DisableNode();
            }
        }
        #endregion
        /// <summary>
        /// Links meter bar to meter slot(s).
        /// </summary>
        private void ConnectMeter()
        {
            // An unset or out-of-range BarNum hides the control and clears MeterInfo so ticks stop
            // reading meters.
            if (SingleMeterBars == null || BarNum < 0 || BarNum >= SingleMeterBars.Count)
            {
                MeterInfo = null;
                Visibility = Visibility.Collapsed;
                return;
            }
            MeterInfo = SingleMeterBars[BarNum];
            // The value is reset so a newly connected bar does not show the previous bar's
            // reading.
            m_meterValue = 0.0;
            Visibility = MeterInfo == null
                ? Visibility.Collapsed
                : Visibility.Visible;
        }
        /// <summary>
        /// Updates the level proportion and marker colour from the current meter value.
        /// </summary>
        private void UpdateLevel()
        {
            // Maps -Scale..+Scale onto 0..1: with Scale 1, a value of 0 gives 0.5 and -1 gives 0.
            // Values beyond Scale fall outside 0..1 and the converter clamps them.
            LevelProportion = (m_meterValue + Scale) / (2.0 * Scale);
            if (m_meterValue.Equals(0.0))
            {
                LevelMarkerColour = LedColourType.Off;
                return;
            }
            else
            {
                LevelMarkerColour = m_meterValue > 0.0 ?
                    PositiveColour : NegativeColour;
            }
        }

        /// <summary>
        /// Starts or stops listening to the refresh timers as the control is shown or hidden.
        /// </summary>
        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // In the designer no handlers are attached, and the branch below only unsubscribes.
            if (IsVisible && !DesignerProperties.GetIsInDesignMode(this))
            {
                m_meterValue = 0.0;
                UpdateLevel();
                if (s_refreshTimer != null)
                {
                    // Each show adds one handler to each shared timer and each hide removes one.
                    s_refreshTimer.Tick += new EventHandler(s_refreshTimer_Tick);
                }
                if (s_refreshMeterReadingTimer != null)
                {
                    s_refreshMeterReadingTimer.Tick += new EventHandler(s_refreshMeterReadingTimer_Tick);
                }
            }
            else
            {
                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
                }
                if (s_refreshMeterReadingTimer != null)
                {
                    s_refreshMeterReadingTimer.Tick -= new EventHandler(s_refreshMeterReadingTimer_Tick);
                }
            }
        }
    }


    /// <summary>
    /// Converts a level proportion into a thickness, using several pieces of information.
    /// </summary>
    public class PhaseMeterLevelProportionConverter : System.Windows.Data.IMultiValueConverter
    {
        #region Singleton
        /// <summary>
        /// Gets the singleton instance of this converter.
        /// </summary>
        public static PhaseMeterLevelProportionConverter Instance { get { return s_instance; } }
        private static readonly PhaseMeterLevelProportionConverter s_instance = new PhaseMeterLevelProportionConverter();
        #endregion


        #region IMultiValueConverter Members

        /// <summary>
        /// Converts a level proportion into a thickness to be applied as a margin, using several pieces of information.
        /// </summary>
        /// <param name="values">Required: Array of numeric values:
        ///      values[0]: The level Proportion, between 0 and 1.
        ///      values[1]: The height of the element that the meter is to be shown within.
        ///      values[2]: The height of the white marker that is to be displayed at the level.
        /// </param>
        /// <param name="targetType">Ignored, but should be double.</param>
        /// <param name="parameter">Ignored.</param>
        /// <param name="culture">Ignored.</param>
        /// <returns>Thickness, to be applied as a margin to the white marker, to display it at the correct level.</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (Object.ReferenceEquals(values, null))
            {
                throw new ArgumentNullException("values");
            }
            // Values[0] is level proportion, 0 - 1
            // Values[1] is the height of the meter element
            // Values[2] is the height of the level marker
            if (values.Length == 3 && values[0] is double && values[1] is double && values[2] is double)
            {
                double levelProportion = (double)values[0];
                double meterHeight = (double)values[1];
                double markerHeight = (double)values[2];
                // The marker can travel only the space left over by its own height: a 100-high
                // meter with a 10-high marker has a gap of 90, so a proportion of 0.5 gives a
                // bottom margin of 45.
                double gap = meterHeight - markerHeight;
                // Proportions outside 0 - 1 are clamped to the ends of the meter
                if (levelProportion < 0)
                {
                    return new Thickness(0);
                }
                if (levelProportion > 1)
                {
                    return new Thickness(0, 0, 0, gap);
                }
                return new Thickness(0, 0, 0, gap * levelProportion);
            }
            // Wrong value count or non-double inputs, such as an unset binding, place the marker
            // at zero margin and do not throw.
            return new Thickness(0);
        }


        /// <summary>
        /// Converting back is not supported.
        /// </summary>
        /// <param name="value">Ignored.</param>
        /// <param name="targetTypes">Ignored.</param>
        /// <param name="parameter">Ignored.</param>
        /// <param name="culture">Ignored.</param>
        /// <returns>Nothing.</returns>
        /// <exception cref="System.NotSupportedException">Always - converting back is not supported.</exception>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }

        #endregion
    }
}
