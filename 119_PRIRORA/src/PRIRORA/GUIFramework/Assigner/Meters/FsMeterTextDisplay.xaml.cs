/*
 * Shows one meter's current peak level as text such as "-6.0dBFS" in LevelText. When
 * SingleMeterBars changes, the list is copied and the entry at m_indexInBarInfosList is selected.
 * A static DispatcherTimer then ticks every 100 ms, and each visible instance that has attached
 * its handler reads the raw values of that entry's meters, converts them to dB, keeps the largest
 * and formats it. Instances attach to the timer's Tick when loaded or made visible and detach when
 * unloaded or hidden. A DataContext change re-creates the SingleMeterBars and MaxDisplayBars
 * bindings.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using static PRIRORA.DisplayUtils.MeterFormatConverter;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;


namespace PRIRORA.GUIFramework.Assigner.Meters
{
    /// <summary>
    /// UserControl of the meter display for the fs meter particularl for the button display
    /// </summary>
    public partial class FsMeterTextDisplay
    {
        /// <summary>
        /// Floor of the displayed range: the starting peak of each tick, the value for silent or
        /// invalid samples, and the reset value on load, on becoming visible and on new bar data.
        /// </summary>
        private const double INIT_DISPLAY_DB_VAL = -120;
        private const double MAX_DISPLAY_DB_VAL = 0;

        #region Dependency Properties

        /// <summary>
        /// This property sets the maximum value of the display bars
        /// </summary>
        public static readonly DependencyProperty MaxDisplayBarsProperty =
            DependencyProperty.Register("MaxDisplayBars", typeof(int), typeof(FsMeterTextDisplay),
                                        new PropertyMetadata(OnMaxDisplayBarsPropertyChanged));

        public static readonly DependencyProperty SingleMeterBarsProperty =
            DependencyProperty.Register("SingleMeterBars", typeof(List<SingleMeterBarInfo>),
                                        typeof(FsMeterTextDisplay), new PropertyMetadata(OnSingleMeterBarsPropertyChanged));
        public static readonly DependencyProperty LevelTextProperty = DependencyProperty.Register(
            "LevelText", typeof(string), typeof(FsMeterTextDisplay), new UIPropertyMetadata("", OnLevelTextPropertyChanged));

        #endregion


        private double m_displayDbValue = INIT_DISPLAY_DB_VAL;
        private string m_textToShow;
        /// <summary>
        /// Private copy of SingleMeterBars taken on each change, so the timer reads a stable list
        /// even if the bound list is altered later.
        /// </summary>
        private List<SingleMeterBarInfo> m_activeMeterBarInfos = new List<SingleMeterBarInfo>();
        /// <summary>
        /// Meter numbers of the selected entry's meters, rebuilt whenever new bar data arrives.
        /// </summary>
        private readonly List<int> m_activeMeterBarIndices;
        /// <summary>
        /// Selects which entry of the copied list is shown; MeterInfo returns null when the index
        /// is outside the list.
        /// </summary>
        private int m_indexInBarInfosList;

        //timer to refresh meter bars
        //100ms = 10Hz is fast enough, faster produces no visible difference.
        private const double UPDATE_MS = 100;
        /// <summary>
        /// One timer for all instances, created by the first constructor; each instance adds its
        /// own Tick handler to it.
        /// </summary>
        private static DispatcherTimer s_refreshTimer;

        #region constructor

        public FsMeterTextDisplay()
        {
            m_activeMeterBarIndices = new List<int>();
            InitializeComponent();

            if (s_refreshTimer == null)
            {
                // Send is the highest dispatcher priority, so ticks are handled ahead of other
                // queued work; the timer runs from creation on, whether or not any handler is
                // attached.
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send);
                s_refreshTimer.Interval = TimeSpan.FromMilliseconds(UPDATE_MS);
                s_refreshTimer.IsEnabled = true;
            }

            DataContextChanged += OnDataContextChanged;
        }

        #endregion

        private void OnDataContextChanged(object sender,
                                              DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            //When DataContext is chacnged (eg. on Transfer from one channel to anotehr)
            //Rebind all the Bindings and let them take the values depending on the new context
            SetBinding(SingleMeterBarsProperty, new Binding("SingleMeterBars"));
            SetBinding(MaxDisplayBarsProperty, new Binding("MaxDisplayBars"));
        }

        #region OnPropertyChanged handlers

        private static void OnMaxDisplayBarsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            FsMeterTextDisplay meterDisplay = (FsMeterTextDisplay)source;

            // Writes the value back to the data context only when it is a MeterViewModel; any
            // other context is left as it is.
            MeterViewModel targetModel = meterDisplay.DataContext as MeterViewModel;
            if (targetModel != null)
            {
                targetModel.MaxDisplayBars = meterDisplay.MaxDisplayBars;
            }
        }

        public int MaxDisplayBars
        {
            get { return (int)GetValue(MaxDisplayBarsProperty); }
            set { SetValue(MaxDisplayBarsProperty, value); }
        }

        private SingleMeterBarInfo MeterInfo
        {
            get { 
                if (m_indexInBarInfosList >= 0 && m_indexInBarInfosList < m_activeMeterBarInfos.Count)
                {
                    return m_activeMeterBarInfos[m_indexInBarInfosList];
                }
                else
                    return null;
            }
        }
        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source,
                                                             DependencyPropertyChangedEventArgs e)
        {
            FsMeterTextDisplay meterDisplay = (FsMeterTextDisplay)source;

            // Cleared first, so a null list leaves nothing stale for the timer to read.
            meterDisplay.m_activeMeterBarInfos.Clear();

            if (meterDisplay.SingleMeterBars == null)
            {
                meterDisplay.Visibility = Visibility.Collapsed;
                return;
            }

            meterDisplay.m_activeMeterBarInfos.AddRange(meterDisplay.SingleMeterBars.ToArray());

            // An index outside the list, for example index 0 with an empty list, hides the display
            // instead of showing a level for no meter.
            if (meterDisplay.m_indexInBarInfosList < 0 || meterDisplay.m_indexInBarInfosList >= meterDisplay.m_activeMeterBarInfos.Count)
            {
                meterDisplay.Visibility = Visibility.Collapsed;
                return;
            }

            if (meterDisplay.MeterInfo != null)
            {
                meterDisplay.m_activeMeterBarIndices.Clear();
                foreach (var meterEntry in meterDisplay.MeterInfo.MeterEntries)
                {
                    meterDisplay.m_activeMeterBarIndices.Add(meterEntry.MeterNum);
                }
            }

            // New data starts again from the floor and blanks the text; the next timer tick fills
            // in a real reading.
            meterDisplay.m_displayDbValue = INIT_DISPLAY_DB_VAL;
            meterDisplay.UpdateOutput();
            meterDisplay.Visibility = Visibility.Visible;

        }
        public List<SingleMeterBarInfo> SingleMeterBars
        {
            get { return (List<SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty); }
            set { SetValue(SingleMeterBarsProperty, value); }
        }
     
     
        private static void OnLevelTextPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            FsMeterTextDisplay meterDisplay = (FsMeterTextDisplay)source;
            meterDisplay.m_textToShow = meterDisplay.LevelText;
        }

        public string LevelText
        {
            get { return (string)GetValue(LevelTextProperty); }
            set { SetValue(LevelTextProperty, value); }
        }

        #endregion
        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            if (IsVisible)
            {

                double displayedDb = INIT_DISPLAY_DB_VAL;

                // With no selected entry the loop is skipped and the display shows the floor,
                // "-120.0dBFS".
                if (MeterInfo != null)
                {
                    foreach (MeterEntry meterEntry in MeterInfo.MeterEntries)
                    {
                        double raw = MeterSlots.GetRawMeterValue(meterEntry);
                        double db;
                        // Raw values are treated as linear amplitude: 0.5 gives 20*log10(0.5),
                        // about -6.02 dB, and 1.0 gives 0 dB. NaN, zero and negative values map to
                        // the floor because the logarithm is undefined for them.
                        if (double.IsNaN(raw) || raw <= 0)
                            db = INIT_DISPLAY_DB_VAL;
                        else
                            db = 20 * Math.Log10(raw);
                        // The loudest meter in the entry wins; meters at -12 dB and -6 dB show -6
                        // dB.
                        displayedDb = Math.Max(displayedDb, db);
                    }
                }

                m_displayDbValue = displayedDb;

                UpdateLevelText();
            } else
            {
                // A hidden display blanks its text once; later hidden ticks find it empty and do
                // nothing.
                if (!LevelText.Equals(""))
                {
                    UpdateOutput();
                }
            }
        }

        private void UpdateLevelText()
        {
            // Readings above 0 dB are clamped, so a raw 1.2 (about +1.6 dB) shows "0.0dBFS"; other
            // readings are rounded to one decimal, so -6.0206 shows "-6.0dBFS".
            if (m_displayDbValue > 0)
            {
                LevelText = 0.ToString("0.0") + "dBFS";
            }
            else
            {
                LevelText = m_displayDbValue.ToString("0.0") + "dBFS";
            }
        }


        private void UpdateOutput()
        {
            LevelText = "";
        }

        #region wiring events
        /// <summary>
        /// Attaches to the shared timer only when the control is already visible; a control that
        /// loads hidden attaches later through OnVisibilityChanged.
        /// </summary>
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            if (IsVisible)
            {
                m_displayDbValue = INIT_DISPLAY_DB_VAL;
                UpdateOutput();

                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick += s_refreshTimer_Tick;
                }
            }
        }

        /// <summary>
        /// Detaching matters because the static timer's Tick event holds a reference to this
        /// instance and would keep updating it after removal.
        /// </summary>
        private void OnUnload(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                s_refreshTimer.Tick -= s_refreshTimer_Tick;
            }
        }

        /// <summary>
        /// Becoming visible resets the display to the floor, shows "-120.0dBFS" at once and then
        /// attaches; becoming hidden detaches so no further ticks reach this instance.
        /// </summary>
        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                m_displayDbValue = INIT_DISPLAY_DB_VAL;
                UpdateLevelText();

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
        #endregion
    }
}
