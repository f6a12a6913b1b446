namespace PRIRORA.BrariTor.Views
{
    using System;
    using System.Windows;
    using PRIRORA.GUIFramework.Assigner;
    using PRIRORA.ViewModel.StatusBar;
    using System.Timers;
    using PRIRORA.Severity;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for StatusBarDisplay.xaml
    /// </summary>
    public partial class StatusBarDisplay : AssignerControlView
    {
        /// <summary>
        /// Created in the constructor and fixed as the DataContext; single taps acknowledge through
        /// this instance even if the DataContext is replaced later.
        /// </summary>
        private readonly StatusBarViewModel statusBarViewModel;
        /// <summary>
        /// Each press restarts it, so it elapses 300 ms after the last press, and that one tick
        /// decides between a single and a double tap.
        /// </summary>
        private readonly Timer timer;
        /// <summary>
        /// Number of presses since the last evaluation. Input handlers and the timer callback both
        /// write it, on the UI thread.
        /// </summary>
        private int leftMouseButtomDown;


        /// <summary>
        /// Raised only for a double tap, never for a single tap.
        /// </summary>
        public static readonly RoutedEvent StatusBarClickedEvent =
           EventManager.RegisterRoutedEvent(
             "StatusBarClicked",
             RoutingStrategy.Bubble,
             typeof(RoutedEventHandler), typeof(StatusBarDisplay));

        public event RoutedEventHandler StatusBarClicked
        {
            add
            {
                this.AddHandler(StatusBarClickedEvent, value);
            }
            remove
            {
                this.RemoveHandler(StatusBarClickedEvent, value);
            }
        }

        public StatusBarDisplay()
        {
            this.statusBarViewModel = new StatusBarViewModel();
            this.DataContext = this.statusBarViewModel;
            // This System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread.
            this.timer = new Timer(300);
            this.timer.Elapsed += this.EvaluateMouseClicks;
            this.InitializeComponent();
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Stop then Start restarts the 300 ms window, so quick successive presses are counted
            // together.
            this.timer.Stop();
            this.leftMouseButtomDown++;
            this.timer.Start();
        }

        /// <summary>
        /// Touch is counted the same as a mouse press. The touch is marked handled, so no promoted
        /// mouse press adds to the count.
        /// </summary>
        private void Border_TouchDown(object sender, System.Windows.Input.TouchEventArgs e)
        {
            e.Handled = true;
            this.timer.Stop();
            this.leftMouseButtomDown++;
            this.timer.Start();
        }

        private void EvaluateMouseClicks(object source, ElapsedEventArgs e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(() => this.EvaluateMouseClicks(source, e)));
                return;
            }

            // Stopped so this window produces only this one evaluation.
            this.timer.Stop();
            // Counts above two match neither branch and are dropped silently.
            if (this.leftMouseButtomDown == 1)
            {
                // Called on the UI thread.
                this.statusBarViewModel.AcknowledgeMessage();
            }
            else if (this.leftMouseButtomDown == 2)
            {
                // RaiseEvent needs the UI thread, which this evaluation already runs on; Invoke
                // runs the call directly until handlers finish.
                this.Dispatcher.Invoke(new Action(this.RaiseStatusBarClickedEvent));
            }
            // Reset after every evaluation so the next press starts a fresh count.
            this.leftMouseButtomDown = 0;
        }

        public void RaiseStatusBarClickedEvent()
        {
            var args = new RoutedEventArgs(StatusBarClickedEvent);
            this.RaiseEvent(args);
        }
    }
}
