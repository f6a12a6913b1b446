using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using PRIRORA.Severity;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.UtilsLib;

namespace SystemStartSequencer
{
    /// <summary>
    /// Interaction logic for mainwindow.xaml
    /// </summary>
    public class DialogInvoker : Window, INotifyPropertyChanged, System.Windows.Markup.IComponentConnector
    {
        #region Fields 

        private BitmapImage m_BackgroundImage;
        private Grid m_SplashLoadingBar;
        private ScreenSettings m_ScreenSettings;
        private readonly SeverityTraceSource m_ScreenConfigurationFile;
        private PropertyChangedEventHandler m_PropertyChangedEventHandler;
        internal Grid color;
        private bool m_InitializeComponentCall;
        private double m_WpfScaleFactor = 1.0;
        private double m_WpfScaleFactorY = 1.0;

        #endregion

      #region Constuctors

        public DialogInvoker(SeverityTraceSource screenConfigurationFile, ScreenSettings screenSettings, double width, double height)
        {
            m_ScreenConfigurationFile = screenConfigurationFile;
            m_ScreenSettings = screenSettings;
            InitializeComponent();
            
            Width = width;
            Height = height;

            if (ProcessUtil.Check)
            {
                Topmost = true;
            }
        }

        #endregion


      #region Region Public Events

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler handler = m_PropertyChangedEventHandler;
                PropertyChangedEventHandler assumed;

                do
                {
                    assumed = handler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler) Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref m_PropertyChangedEventHandler, newHandler, assumed);
                } while (handler != assumed);
            }

            remove
            {
                PropertyChangedEventHandler handler = m_PropertyChangedEventHandler;
                PropertyChangedEventHandler assumed;

                do
                {
                    assumed = handler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler) Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref m_PropertyChangedEventHandler, newHandler, assumed);
                } while (handler != assumed);
            }
        }

        #endregion

       #region Properties

        public BitmapImage BackgroundImage
        {
            get => m_BackgroundImage;
            set
            {
                if (m_BackgroundImage == value)
                {
                    return;
                }

                m_BackgroundImage = value;
                OnPropertyChanged();
            }
        }

        private void SetLogo()
        {
            System.Drawing.Bitmap bitmap;

            if (this.Width == 480 && this.Height == 800)
            {
                bitmap = TemplateToken.PRIRORALogo_480x800;
            }
            else
            {
                double ar = (double)m_ScreenSettings.Bounds.Width / (double)m_ScreenSettings.Bounds.Height;
                m_ScreenConfigurationFile.TraceEvent(TraceEventType.Information, 0, $"MainWindow: Aspect ratio: {ar}");
                if (Math.Abs(ar - 16.0/9) < 0.1)
                {
                    bitmap = TemplateToken.PRIRORALogo_HD1;
                }
                else
                {
                    bitmap = TemplateToken.PRIRORALogo_SD1;
                }
            }

            using (MemoryStream memory = new MemoryStream())
            {
                bitmap.Save(memory, ImageFormat.Bmp);
                memory.Position = 0;
                BitmapImage b = new BitmapImage();
                b.BeginInit();
                b.StreamSource = memory;
                b.CacheOption = BitmapCacheOption.OnLoad;
                b.EndInit();
                BackgroundImage = b;
            }
        }

        protected virtual void OnPropertyChanged( [CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = m_PropertyChangedEventHandler;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public Grid SplashLoadingBar
        {
            get => m_SplashLoadingBar;
            set
            {
                if (m_SplashLoadingBar == value)
                {
                    return;
                }
                m_SplashLoadingBar = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Methods

        public void RemoveView(int percentage)
        {
            int numberOfColumns = (int)((Width / 14.5) * m_WpfScaleFactor);

            // First initialization of the progressbar
            if (SplashLoadingBar == null)
            {
                Grid grid = new Grid();
                for (int i = 0; i < numberOfColumns; ++i)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition());
                }
                grid.RowDefinitions.Add((new RowDefinition()));
                Border border = new Border();
                border.BorderThickness = new Thickness(1);
                border.BorderBrush = Brushes.Silver;
                Grid.SetRow(border, 0);
                Grid.SetColumn(border, 0);
                Grid.SetColumnSpan(border, numberOfColumns);
                grid.Children.Add(border);

                for (int i = 0; i < numberOfColumns; ++i)
                {
                    Rectangle rect = new Rectangle();
                    rect.Fill = Brushes.Silver;
                    rect.Visibility = (i < (int) ((percentage - 0) / 100.0f * numberOfColumns))
                        ? Visibility.Visible
                        : Visibility.Hidden;
                    Grid.SetColumn(rect, i);
                    Grid.SetRow(rect, 0);
                    if(i == 0)
                        rect.Margin = new Thickness(2, 2, 0/m_WpfScaleFactor, 2);
                    else if (i == numberOfColumns - 1)
                        rect.Margin = new Thickness(2/m_WpfScaleFactor, 2, 2/m_WpfScaleFactor, 2);
                    else
                        rect.Margin = new Thickness(2/m_WpfScaleFactor, 2, 0, 2);

                    grid.Children.Add(rect);
                }

                SplashLoadingBar = grid;
                return;
            }

            // Update progress bar:
            Grid gridCurrent = SplashLoadingBar;
            numberOfColumns = gridCurrent.ColumnDefinitions.Count;
            for (int i = 0; i < numberOfColumns; ++i)
            {
                (gridCurrent.Children.Cast<UIElement>().Where(e => Grid.GetRow(e) == 0 && Grid.GetColumn(e) == i).First(e => e is Rectangle) as Rectangle).Visibility = (i < (int) ((percentage - 0) / 100.0f * numberOfColumns)) ? Visibility.Visible : Visibility.Hidden;
            }
            SplashLoadingBar = gridCurrent;
        }

        public void BatchBuildNetwork(int percentage)
        {
            RemoveView(percentage);
        }

        #endregion

       #region Private Methods

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters")]
        private void MainWindow_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (m_ScreenSettings != null)
                SetLogo();
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters")]
        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            var source = PresentationSource.FromVisual(this);
            var target = source?.CompositionTarget;
            if (target != null)
            {
                m_WpfScaleFactor = target.TransformToDevice.M11;
                m_WpfScaleFactorY = target.TransformToDevice.M22;
            }

            // Scale size of rows in loading bar container
            Grid loadingBarContainerGrid = (Grid)this.FindName("LoadingBarContainerGrid");
            if (loadingBarContainerGrid != null)
            {
                loadingBarContainerGrid.RowDefinitions[1].Height = new GridLength((int)(loadingBarContainerGrid.RowDefinitions[1].Height.Value / m_WpfScaleFactorY));
                loadingBarContainerGrid.RowDefinitions[2].Height = new GridLength((int)(loadingBarContainerGrid.RowDefinitions[2].Height.Value / m_WpfScaleFactorY));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCode()]
        public void InitializeComponent()
        {
            if (m_InitializeComponentCall)
            {
                return;
            }
            m_InitializeComponentCall = true;
            System.Uri resourceLocater = new System.Uri("/SystemStartSequencer;component/mainwindow.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        /// <summary>
        /// Connect
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object sender)
        {
            switch (connectionId)
            {
                case 1:
                    ((SystemStartSequencer.DialogInvoker) (sender)).SizeChanged += new System.Windows.SizeChangedEventHandler(this.MainWindow_OnSizeChanged);
                    ((SystemStartSequencer.DialogInvoker) (sender)).Loaded += new System.Windows.RoutedEventHandler(this.MainWindow_OnLoaded);
                    return;
                case 2:
                    this.color = ((System.Windows.Controls.Grid) (sender));
                    return;
                default:
                    m_InitializeComponentCall = true;
                    return;
            }
        }

        #endregion
       }
}
