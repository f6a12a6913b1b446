/*
 * Shows the current date and time by binding the control's XAML to its own `CurrentDateAndTime`
 * property. While the control is loaded, a dispatcher timer updates the property once a second and
 * raises `PropertyChanged`. The timer is created on `Loaded` and stopped, unhooked and released on
 * `Unloaded`. In the designer no timer is made, so the value stays at its default.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.Controls
{
    /// <summary>
    /// Interaction logic for ClockControl.xaml
    /// </summary>
    public partial class ClockControl : INotifyPropertyChanged
    {
        #region Fields

        private DispatcherTimer m_dayTimer;

        #endregion

        #region Constructors (1)

        /// <summary>
        /// Initializes a new instance of the <see cref="ClockControl"/> class.
        /// </summary>
        public ClockControl()
        {
            InitializeComponent();
            // Bindings in the control's XAML therefore resolve against this control's own
            // properties.
            DataContext = this;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        #endregion

        #region Events (1)

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion Events

        #region Properties (1)

        /// <summary>
        /// The setter raises no notification; the timer tick is the only place that notifies
        /// bindings.
        /// </summary>
        public DateTime CurrentDateAndTime { get; set; }

        #endregion Properties

        #region Methods (4)

        #region Private Methods (4)

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // A fresh timer is made on each load because unload throws the previous one away.
                m_dayTimer = new DispatcherTimer();
                m_dayTimer.Interval = TimeSpan.FromMilliseconds(1000);
                m_dayTimer.Tick += dayTimer_Tick;
                m_dayTimer.Start();
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            if (m_dayTimer != null)
            {
                m_dayTimer.Stop();
                m_dayTimer.Tick -= dayTimer_Tick;
                m_dayTimer = null;
            }
        }

        private void dayTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // The thread debug name applies only while the tick runs, and the finally block
                // clears it even if the update or notification throws.
                ThreadManager.AddAndSetDebugName("ClockControl.TimerTick");

                CurrentDateAndTime = DateTime.Now;

                PropertyChanged(this, new PropertyChangedEventArgs("CurrentDateAndTime"));
            }
            finally
            { 
                ThreadManager.ClearDebugName();
            }
        }
        #endregion Private Methods
        #endregion Methods
    }
}
