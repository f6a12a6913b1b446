/*
 * Shows the current decibel level of one meter bar as text in LevelText. The bar is the entry at
 * m_barNo in SingleMeterBars, which OnDataContextChanged binds, together with MaxDisplayBars, to
 * properties of the same names on the data context. A static 100 ms DispatcherTimer shared by all
 * instances calls s_refreshTimer_Tick. The tick converts each entry's raw MeterSlots reading to
 * decibels, keeps the highest and formats it through UpdateMeterText. Load, unload and visibility
 * changes attach or detach each instance's Tick handler, and a hidden display clears its text
 * instead of reading meters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using PRIRORA.NetworkTypes.Enums.Displays;
using PRIRORA.MeterSlotsLib;
using System.Windows.Threading;
using PRIRORA.DisplayUtils;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    public partial class FenledexMeterTextDisplay : MeterTextDisplayControl
    {

        #region Member data

        /// <summary>
        /// No default value is given, so the int default of 0 applies, and the change callback
        /// first runs only when a different value arrives.
        /// </summary>
        public static readonly DependencyProperty MaxDisplayBarsProperty =
            DependencyProperty.Register("MaxDisplayBars",
                typeof(int), typeof(FenledexMeterTextDisplay), new PropertyMetadata(OnMaxDisplayBarsPropertyChanged));
        
        public static readonly DependencyProperty SingleMeterBarsProperty =
            DependencyProperty.Register("SingleMeterBars",
                typeof(List<MeterFormatConverter.SingleMeterBarInfo>), typeof(FenledexMeterTextDisplay),
                new PropertyMetadata(OnSingleMeterBarsPropertyChanged));

        public static readonly DependencyProperty LevelTextProperty =
            DependencyProperty.Register("LevelText",
                typeof(string), typeof(FenledexMeterTextDisplay),
                new UIPropertyMetadata("", OnLevelTextPropertyChanged));

        public static readonly DependencyProperty FenledexTextProperty =
            DependencyProperty.Register("FenledexText",
                typeof(string), typeof(FenledexMeterTextDisplay),
                new UIPropertyMetadata("", OnFenledexTextPropertyChanged));

        public static readonly DependencyProperty FrWeightTextProperty =
            DependencyProperty.Register("FrWeightText",
                typeof(string), typeof(FenledexMeterTextDisplay),
                new UIPropertyMetadata("Flat", OnFrWeightTextPropertyChanged));

        /// <summary>
        /// Latest level in dB. The tick writes it, and load, visibility and list changes reset it
        /// to INIT_DISPLAY_DB_VAL; UpdateMeterText formats it.
        /// </summary>
        private double m_meterBarNum;
        private string m_levelText;
        private string m_fenledexText;
        private string m_frWeightText;
        private List<int> activeKeywords;
        private int m_barNo;
        private List<MeterFormatConverter.SingleMeterBarInfo> m_meterBarInfoList =
            new List<MeterFormatConverter.SingleMeterBarInfo>();

        /// <summary>
        /// 0 also marks "no reading", since UpdateMeterText shows exactly 0 as empty text.
        /// </summary>
        private const double INIT_DISPLAY_DB_VAL = 0;
        /// <summary>
        /// Levels above this are shown as "&gt;140" instead of a number.
        /// </summary>
        private const double MAX_DISPLAY_DB_VAL = 140;
        private const double UPDATE_MS = 100;

        // timer to update display
        private static DispatcherTimer s_refreshTimer = null;

        #endregion
        // ===========================================================

        #region Construction

        public FenledexMeterTextDisplay()
        {
            activeKeywords = new List<int>();
            InitializeComponent();

            // A separate static timer from FenledexMeterBar's, at a fixed 100 ms, shared by every text
            // display.
            if (s_refreshTimer == null)
            {
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send);

                s_refreshTimer.Interval = TimeSpan.FromMilliseconds(UPDATE_MS);
                s_refreshTimer.IsEnabled = true;
            }

            // Bindings are made in OnDataContextChanged rather than here, so they are set again
            // each time the data context changes.
            DataContextChanged += new DependencyPropertyChangedEventHandler(OnDataContextChanged);
        }

        #endregion
        // ===========================================================

        #region Data Context Changed

        void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // A binding without a Source resolves against DataContext, and calling SetBinding
            // again replaces the earlier binding on the same property.
            SetBinding(SingleMeterBarsProperty, new Binding("SingleMeterBars"));
            SetBinding(MaxDisplayBarsProperty, new Binding("MaxDisplayBars"));
        }

        #endregion // Data Context Changed

        #region Max Display Dependancy property

        
        private static void OnMaxDisplayBarsPropertyChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
        FenledexMeterTextDisplay mb = (FenledexMeterTextDisplay)source;
        // Only a MeterViewModel data context receives the value. With any other data context, or
        // none, the new value stays on this control.
        var meterViewModel = mb.DataContext as MeterViewModel;

        if (meterViewModel != null)
        {
            meterViewModel.MaxDisplayBars = mb.MaxDisplayBars;
        }
    }

        public int MaxDisplayBars
        {
            get { return (int)GetValue(MaxDisplayBarsProperty); }
            set { SetValue(MaxDisplayBarsProperty, value); }
        }
        #endregion

        #region Dependancy properties

        private MeterFormatConverter.SingleMeterBarInfo MeterInfo
        {
            get
            {
                // Null when m_barNo is outside the copied list; the tick then computes a level of
                // 0, which shows as empty text.
                if (m_barNo >= 0 && m_barNo < m_meterBarInfoList.Count)
                {
                    return m_meterBarInfoList[m_barNo];
                }
                return null;
            }
        }

        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            FenledexMeterTextDisplay mb = (FenledexMeterTextDisplay)source;
            // remove old items
            mb.m_meterBarInfoList.Clear();
            
            if (null == mb.SingleMeterBars)
            {
                mb.Visibility = Visibility.Collapsed;
                return;
            }

            mb.m_meterBarInfoList.AddRange(mb.SingleMeterBars.ToArray()); // copy contents.
                        
            // A null list or an out-of-range bar number collapses the display before any level is
            // computed.
            if (mb.m_barNo < 0 || mb.m_barNo >= mb.m_meterBarInfoList.Count)
            {
                mb.Visibility = Visibility.Collapsed;
                return;
            }

            if (mb.MeterInfo != null)
            {
                mb.activeKeywords.Clear();
                foreach (var meterInfo in mb.MeterInfo.MeterEntries)
                {
                    mb.activeKeywords.Add(meterInfo.MeterNum);
                }                
            }

            // The text starts empty until the next tick computes the level for the new list.
            mb.m_meterBarNum = INIT_DISPLAY_DB_VAL;
            mb.UpdateMeterText();  
            mb.Visibility = Visibility.Visible;
        }

        public List<MeterFormatConverter.SingleMeterBarInfo> SingleMeterBars
        {
            get { return (List<MeterFormatConverter.SingleMeterBarInfo>)GetValue(SingleMeterBarsProperty); }
            set { SetValue(SingleMeterBarsProperty, value); }
        }

        private static void OnLevelTextPropertyChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            FenledexMeterTextDisplay mb = (FenledexMeterTextDisplay)source;
            mb.m_levelText = mb.LevelText;
        }

        public string LevelText
        {
            get { return (string)GetValue(LevelTextProperty); }
            set { SetValue(LevelTextProperty, value); }
        }


        private static void OnFenledexTextPropertyChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            FenledexMeterTextDisplay mb = (FenledexMeterTextDisplay)source;
            mb.m_fenledexText = mb.FenledexText;
        }

        public string FenledexText
        {
            get { return (string)GetValue(FenledexTextProperty); }
            set { SetValue(FenledexTextProperty, value); }
        }


        private static void OnFrWeightTextPropertyChanged(DependencyObject source,
          DependencyPropertyChangedEventArgs e)
        {
            FenledexMeterTextDisplay mb = (FenledexMeterTextDisplay)source;
            mb.m_frWeightText = mb.FrWeightText;
        }

        public string FrWeightText
        {
            get { return (string)GetValue(FrWeightTextProperty); }
            set { SetValue(FrWeightTextProperty, value); }
        }

        #endregion
        // ===========================================================

        #region Info

        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            // Unlike FenledexMeterBar, a hidden display clears its text rather than computing a level.
            if (IsVisible)
            {
                // Because the level starts at 0, readings below 0 dB never show: a raw value of
                // 0.5 gives about -6.02 dB, Math.Max keeps 0, and the text is empty.
                double displayDB = 0;
                if (MeterInfo != null)
                {
                    foreach (var meterInfo in MeterInfo.MeterEntries)
                    {
                        double rawMeterVal = MeterSlots.GetRawMeterValue(meterInfo);
                        double meterVal;
                        // if the value is not a number, assume -Infinity dB
                        if (double.IsNaN(rawMeterVal) || rawMeterVal <= 0)
                        {
                            // Non-positive and NaN readings give 0, the same value the level
                            // starts from, so they never raise the shown level.
                            meterVal = 0;
                        }
                        else
                        {
                            // Example: a raw value of 1000 gives 60 dB, shown as "60.0".
                            meterVal = 20 * Math.Log10(rawMeterVal);
                        }

                        // With several entries, the highest reading among them is shown.
                        displayDB = Math.Max(displayDB, meterVal);
                    }
                }
                m_meterBarNum = displayDB;
                UpdateMeterText();
            }
            else
            {
                // LevelText is cleared only when it holds text, so a hidden display does not set
                // the property on every tick.
                if (!LevelText.Equals(""))
                {
                    ClearMeterText();
                }                
            }
        }

        private void UpdateMeterText()
        {
            // Example: 150 dB shows ">140", exactly 0 shows nothing, and 93.46 shows "93.5".
            if (m_meterBarNum > MAX_DISPLAY_DB_VAL)
            {
                LevelText = ">" + MAX_DISPLAY_DB_VAL.ToString("0");
            }
            else if (m_meterBarNum == 0)
            {
                LevelText = "";
            }
            else
            {
                LevelText = m_meterBarNum.ToString("0.0");
            }            
        }

        private void ClearMeterText()
        {
            LevelText = "";
        }

        #endregion

        #region Control events

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            // A display that is hidden at load gets no handler here; OnVisibilityChanged attaches
            // one when it becomes visible.
            if (IsVisible)
            {
                m_meterBarNum = INIT_DISPLAY_DB_VAL;
                UpdateMeterText();

                // set up timer to update the display
                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick += new EventHandler(s_refreshTimer_Tick);
                }
            }
        }

        private void OnUnload(object sender, RoutedEventArgs e)
        {
            if (s_refreshTimer != null)
            {
                // Removing a handler that was never attached does nothing, so unloading a display
                // that was hidden at load does not fail.
                s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
            }
        }

        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                // Unlike FenledexMeterBar, becoming visible does not force a tick, so the text
                // stays empty until the timer next fires, up to 100 ms later.
                m_meterBarNum = INIT_DISPLAY_DB_VAL;
                UpdateMeterText();

                if (s_refreshTimer != null)
                {
                    s_refreshTimer.Tick += new EventHandler(s_refreshTimer_Tick);
                }
            }
            else
            {
                if (s_refreshTimer != null)
                {
                    // Detaching the handler stops the meter reads for a hidden display.
                    s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
                }
            }
        }

        #endregion
    }
}
