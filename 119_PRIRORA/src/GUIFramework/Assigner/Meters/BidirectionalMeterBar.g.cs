#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using SingleMeterBarInfo = PRIRORA.DisplayUtils.MeterFormatConverter.SingleMeterBarInfo;
using MeterDisplayType = PRIRORA.MeterSlotsLib.MeterDisplayType;

namespace GUIFramework.Assigner.Meters {
    
    
    /// <summary>
    /// MeterBarControl
    /// </summary>
    internal class MeterBarControl : PRIRORA.GUIFramework.Assigner.Meters.MeterBarControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 17 "..\..\BidirectionalMeterBar.xaml"
        internal GUIFramework.Assigner.Meters.MeterBarControl MeterBarControlName;
        
        #line default
        #line hidden
        
        
        #line 18 "..\..\BidirectionalMeterBar.xaml"
        internal System.Windows.Controls.Border LayoutRoot;
        
        #line default
        #line hidden
        
        
        #line 20 "..\..\BidirectionalMeterBar.xaml"
        internal System.Windows.Controls.Primitives.UniformGrid MeterBarGrid;
        
        #line default
        #line hidden
        
        
        #line 26 "..\..\BidirectionalMeterBar.xaml"
        internal System.Windows.Controls.Image MaskImage;
        
        #line default
        #line hidden
        
        
        #line 36 "..\..\BidirectionalMeterBar.xaml"
        internal global::PRIRORA.WpfCustomControls.OpacityRectangle Positive0db;
        
        #line default
        #line hidden
        
        
        #line 37 "..\..\BidirectionalMeterBar.xaml"
        internal System.Windows.Controls.Image FillImage;
        
        #line default
        #line hidden
        
        
        #line 52 "..\..\BidirectionalMeterBar.xaml"
        internal global::PRIRORA.WpfCustomControls.OpacityRectangle Negative0db;
        
        #line default
        #line hidden
        
        
        #line 59 "..\..\BidirectionalMeterBar.xaml"
        internal System.Windows.Controls.Border ValueLabelBorder;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;

        #region Fields.

        private const double INIT_DISPLAY_DB_VAL = 0.0;

        /// <summary>
        /// Index of this bar in the source data.
        /// </summary>
        private int barNo = -1;

        private double db = INIT_DISPLAY_DB_VAL;

        /// <summary>
        /// Half of the height of the meter bar grid.
        /// </summary>
        private double halfOfActualHeight;

        /// <summary>
        /// Value shown by the positive 0 dB rectangle.
        /// </summary>
        private double heightOnBarOrigin;

        /// <summary>
        /// Value shown by the negative 0 dB rectangle.
        /// </summary>
        private double heightOnMaskOrigin;

        /// <summary>
        /// Source data storage.
        /// </summary>
        private List<SingleMeterBarInfo> meterCache = new List<SingleMeterBarInfo>();

        /// <summary>
        /// The bar height, limited to half of the grid height.
        /// </summary>
        private double positiveBarRectHeight;

        /// <summary>
        /// The part of half of the grid height that the bar covers.
        /// </summary>
        private double positiveMaskRectHeight;

        /// <summary>
        /// Meter data change flag. If this flag is set to true then the mask height and bar height should be 
        /// refreshed.
        /// </summary>
        private bool refreshPositiveHeight;

        /// <summary>
        /// Meter mode.
        /// </summary>
        private MeterDisplayType s_meterDisplayType = MeterDisplayType.Threshold6dB;

        #endregion

        #region Constructors.

        public MeterBarControl()
        {
            InitializeComponent();

            if (s_refreshTimer == null)
            {
                s_refreshTimer = new DispatcherTimer(DispatcherPriority.Send);
                s_refreshTimer.Interval = TimeSpan.FromMilliseconds(MeterSlots.EmulatorContextServerLayout.firstLockAndsyncObjectCache);

                // Enable the timer.
                s_refreshTimer.IsEnabled = true;
            }
        }

        #endregion

        #region Properties

        public static readonly DependencyProperty BarNoProperty = DependencyProperty.Register("BarNo", typeof(int),
            typeof(MeterBarControl), new UIPropertyMetadata(-1, new PropertyChangedCallback(OnBarNoPropertyChanged)));

        public static readonly DependencyProperty SingleMeterBarsProperty = DependencyProperty.Register("SingleMeterBars", typeof(List<SingleMeterBarInfo>), typeof(MeterBarControl), new PropertyMetadata(new PropertyChangedCallback(OnSingleMeterBarsPropertyChanged)));

        private SingleMeterBarInfo MeterInfo
        {
            get
            {
                if (barNo >= 0 && barNo < meterCache.Count)
                {
                    return meterCache[barNo];
                }

                return null;
            }
        }
        private static DispatcherTimer s_refreshTimer = null;

        #endregion





        #region Methods.

        public int BarNo
        {
            get
            {
                return (int) this.GetValue(BarNoProperty);
            }
            set
            {
                this.SetValue(BarNoProperty, value);
            }
        }

        public List<SingleMeterBarInfo> SingleMeterBars
        {
            get
            {
                return (List<SingleMeterBarInfo>) this.GetValue(SingleMeterBarsProperty);
            }
            set
            {
                this.SetValue(SingleMeterBarsProperty, value);
            }
        }

        /// <summary>
        /// BarNo is the index to query the data source to get value
        /// We do not parse the data here, we store the bar number and re-apply any source data already set.
        /// </summary>
        private static void OnBarNoPropertyChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            MeterBarControl userCtrl = source as MeterBarControl;

            userCtrl.barNo = userCtrl.BarNo;

            if (userCtrl.SingleMeterBars != null)
            {
                OnSingleMeterBarsPropertyChanged(source, e);
            }
        }

        /// <summary>
        /// Copies the new source data into the local cache. The bar is shown only when the data is set
        /// and the bar number lies within it.
        /// </summary>
        private static void OnSingleMeterBarsPropertyChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            MeterBarControl userCtrl = source as MeterBarControl;
            userCtrl.meterCache.Clear();

            if (userCtrl.SingleMeterBars == null)
            {
                userCtrl.Visibility = Visibility.Hidden;
                return;
            }

            userCtrl.meterCache.AddRange(userCtrl.SingleMeterBars.ToArray());

            if (userCtrl.barNo < 0 || userCtrl.barNo >= userCtrl.meterCache.Count)
            {
                userCtrl.Visibility = Visibility.Hidden;
                return;
            }

            userCtrl.db = INIT_DISPLAY_DB_VAL;
            // Set the heights of mask and bar at first time.
            userCtrl.RefreshPositiveHeight();
            userCtrl.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Refresh the height of mask and bar.
        /// </summary>
        private void RefreshPositiveHeight()
        {
            double fractionalDisplayValue;

            // Calculate the mask percentage.
            positiveMaskRectHeight = MeterSlots.ImageScopeServerLayout.ExitPlugin(db, s_meterDisplayType);

            // Get the display scaling factor and set the bar height.
            positiveBarRectHeight = positiveMaskRectHeight * halfOfActualHeight;

            if (positiveBarRectHeight > halfOfActualHeight)
            {
                positiveBarRectHeight = halfOfActualHeight;
            }

            if (positiveBarRectHeight < 0)
            {
                positiveBarRectHeight = 0;
            }

            fractionalDisplayValue = Math.Ceiling(halfOfActualHeight - positiveBarRectHeight);

            // A positive level moves the positive side, a negative level moves the negative side.
            if (db == INIT_DISPLAY_DB_VAL)
            {
                heightOnBarOrigin = halfOfActualHeight;
                heightOnMaskOrigin = halfOfActualHeight;
                refreshPositiveHeight = true;
            }
            else
            {
                bool isPositive = db > INIT_DISPLAY_DB_VAL;

                if (isPositive && fractionalDisplayValue != heightOnBarOrigin)
                {
                    heightOnBarOrigin = fractionalDisplayValue;
                    heightOnMaskOrigin = halfOfActualHeight;
                    refreshPositiveHeight = true;
                }
                else if (!isPositive && fractionalDisplayValue != heightOnMaskOrigin)
                {
                    heightOnBarOrigin = halfOfActualHeight;
                    heightOnMaskOrigin = fractionalDisplayValue;
                    refreshPositiveHeight = true;
                }
            }

            if (refreshPositiveHeight)
            {
                Positive0db.Value = heightOnBarOrigin;
                Negative0db.Value = heightOnMaskOrigin;
                refreshPositiveHeight = false;
            }
        }

        /// <summary>
        /// The size of a control is changed, so the heightOnMaskOrigin and heightOnBarOrigin should be re-calculated 
        /// and reallocate.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            halfOfActualHeight = MeterBarGrid.ActualHeight / 2;

            RefreshPositiveHeight();
        }

        #endregion

        #region Timer related code


        /// <summary>
        /// Takes the level in dB of the meter entry farthest from 0 dB for this bar and refreshes the display.
        /// </summary>
        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            double newDbValue = 0.0;

            if ((MeterInfo != null) && (IsVisible))
            {
                foreach (PRIRORA.NetworkTypes.MeterEntry eachMeterEntry in MeterInfo.MeterEntries)
                {
                    double fraction = MeterSlots.AspectLayoutServerLayout.DeployIcon(eachMeterEntry);
                    double dbValue;
                    if (double.IsNaN(fraction) || fraction <= 0)
                    {
                        dbValue = 0;
                    }
                    else
                    {
                        dbValue = (20 * Math.Log10(fraction));
                    }

                    if (Math.Abs(newDbValue) < Math.Abs(dbValue))
                    {
                        newDbValue = dbValue;
                    }
                }
            }

            db = newDbValue;

            RefreshPositiveHeight();
        }

        #endregion

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            if (IsVisible)
            {
                db = INIT_DISPLAY_DB_VAL;
                RefreshPositiveHeight();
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
                s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
            }
        }
        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                db = INIT_DISPLAY_DB_VAL;
                RefreshPositiveHeight();
                if (s_refreshTimer != null)
                {
                  s_refreshTimer.Tick += new EventHandler(s_refreshTimer_Tick);
                }
            }
            else
            {
                if (s_refreshTimer != null)
                {
                  s_refreshTimer.Tick -= new EventHandler(s_refreshTimer_Tick);
                }
            }
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocator = new System.Uri("/GUIFramework.Assigner.Meters;component/bidirectionalmeterbar.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\BidirectionalMeterBar.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocator);
            
            #line default
            #line hidden
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily")]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.MeterBarControlName = ((GUIFramework.Assigner.Meters.MeterBarControl)(target));
            return;
            case 2:
            this.LayoutRoot = ((System.Windows.Controls.Border)(target));
            return;
            case 3:
            this.MeterBarGrid = ((System.Windows.Controls.Primitives.UniformGrid)(target));
            return;
            case 4:
            this.MaskImage = ((System.Windows.Controls.Image)(target));
            return;
            case 5:
            this.Positive0db = ((global::PRIRORA.WpfCustomControls.OpacityRectangle)(target));
            return;
            case 6:
            this.FillImage = ((System.Windows.Controls.Image)(target));
            return;
            case 7:
            this.Negative0db = ((global::PRIRORA.WpfCustomControls.OpacityRectangle)(target));
            return;
            case 8:
            this.ValueLabelBorder = ((System.Windows.Controls.Border)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
