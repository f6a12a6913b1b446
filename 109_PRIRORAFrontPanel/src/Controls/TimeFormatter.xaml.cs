/*
 * Keeps a frame rate and a drop-frame flag, taken from the system settings for the received
 * timecode, in two dependency properties that subclasses can react to. When the control loads, it
 * reads the current frame rate from the settings viewer, copies it into both properties and
 * subscribes to the viewer's ValueChanged so later changes are copied the same way. Unloading
 * removes that subscription. Both properties marshal to the dispatcher thread: reads wait for the
 * value, but writes are only queued. A bubbling TimeChanged routed event is declared for
 * subclasses to raise.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.AssignerLib.FunctionViewer;

namespace PRIRORA.FrontPanel.Controls
{
    public class TimeFormatter : UserControl
    {
        /// <summary>
        /// Settings viewer whose ValueChanged this control listens to between Loaded and Unloaded;
        /// stays null until Loaded runs outside design mode.
        /// </summary>
        private FrameRateSettingViewer m_frameRateViewer;
        /// <summary>
        /// Last frame rate read from the viewer; both properties are copied from it.
        /// </summary>
        private CFrameRate m_frameRate;

        public TimeFormatter()
        {
        }

        #region properties

        /// <summary>
        /// Defaults to 25, so the change callback fires only once a different rate is set.
        /// </summary>
        public static readonly DependencyProperty FrameRateProperty =
            DependencyProperty.Register("FrameRate", typeof(int), typeof(TimeFormatter),
                                            new FrameworkPropertyMetadata(
                                            25,
                                                new PropertyChangedCallback(OnFrameRateProperty)));

        #endregion

        #region call backs

        /// <summary>
        /// Empty hook that subclasses override to react to a new frame rate.
        /// </summary>
        protected virtual void FrameRateChanged(int frameRate)
        {
        }

        private static void OnFrameRateProperty(DependencyObject source,
                              DependencyPropertyChangedEventArgs e)
        {
            var c = source as TimeFormatter;
            // Reads the new value back through the FrameRate wrapper instead of e.NewValue.
            c.FrameRateChanged(c.FrameRate);
        }

        #endregion

        public int FrameRate
        {
            get
            {
                // Dispatcher.Invoke blocks the calling thread until the dispatcher thread has read
                // the value, so any thread gets the current value.
                return (int)Dispatcher.Invoke(
                            (Func<object, object>)((obj) =>
                            {
                                return (int)GetValue(FrameRateProperty);
                            }), FrameRateProperty);
            }
            set
            {
                int tempFrameRate = value;
                // Copies value into a local that the queued callback captures.
                SendOrPostCallback method = (state) =>
                {
                    SetValue(FrameRateProperty, tempFrameRate);
                };
                // BeginInvoke returns before SetValue runs, so a read straight after a set from
                // another thread can still see the previous value.
                Dispatcher.BeginInvoke(method, tempFrameRate);
            }
        }

        #region properties

        public static readonly DependencyProperty DropFrameProperty =
                DependencyProperty.Register("DropFrame", typeof(bool), typeof(TimeFormatter),
                                                new FrameworkPropertyMetadata(false,
                                                    new PropertyChangedCallback(OnDropFrameProperty)));

        #endregion

        #region call backs

        /// <summary>
        /// Empty hook that subclasses override to react to a new drop-frame flag.
        /// </summary>
        protected virtual void DropFrameChanged(bool dropFrame)
        {
        }

        private static void OnDropFrameProperty(DependencyObject source,
                              DependencyPropertyChangedEventArgs e)
        {
            var c = source as TimeFormatter;
            c.DropFrameChanged(c.DropFrame);
        }

        #endregion

        public bool DropFrame
        {
            get
            {
                return (bool)Dispatcher.Invoke(
                            (Func<object, object>)((obj) =>
                            {
                                return (bool)GetValue(DropFrameProperty);
                            }), DropFrameProperty);
            }
            set
            {
                bool tempDropFrame = value;
                SendOrPostCallback method = (state) =>
                {
                    SetValue(DropFrameProperty, tempDropFrame);
                };
                Dispatcher.BeginInvoke(method, tempDropFrame);
            }
        }

        #region events

        /// <summary>
        /// Bubbles, so parent elements can handle TimeChanged raised here.
        /// </summary>
        public static readonly RoutedEvent TimeChangedEvent =
            EventManager.RegisterRoutedEvent("TimeChanged", RoutingStrategy.Bubble,
                                              typeof(RoutedEventHandler), typeof(Automation.CueDetails.CueNotesControl));

        // Provide CLR accessors for the event
        public event RoutedEventHandler TimeChanged
        {
            add { AddHandler(TimeChangedEvent, value); }
            remove { RemoveHandler(TimeChangedEvent, value); }
        }

        // This method raises the TimeChanged event
        protected void RaiseTimeChangedEvent(Object source)
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(TimeChangedEvent);
            // Callers pick the reported source, which may differ from this control.
            newEventArgs.Source = source;
            RaiseEvent(newEventArgs);
        }

        #endregion

        protected void TimeFormatter_Loaded(object sender, RoutedEventArgs e)
        {
            // In the designer the settings viewer is not touched and both properties keep their
            // defaults.
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                m_frameRateViewer = SystemSettingsViewer.TheSettingsViewer.CurrentReceivedTimecodeFrameRate;
                m_frameRate = m_frameRateViewer.GetFrameRate();
                // DropFrame is queued before FrameRate, so at equal dispatcher priority
                // DropFrameChanged runs before FrameRateChanged.
                DropFrame = m_frameRate.IsDropFrame;
                FrameRate = m_frameRate.FrameRate;

                ((FunctionViewerControl)m_frameRateViewer).ValueChanged -= m_frameRateViewer_ValueChanged;
                ((FunctionViewerControl)m_frameRateViewer).ValueChanged += new EventHandler(m_frameRateViewer_ValueChanged);
                // Detaching before attaching keeps a single handler for both events if Loaded
                // fires more than once.
                Unloaded -= TimeFormatter_Unloaded;
                Unloaded += TimeFormatter_Unloaded;
            }
        }

        private void TimeFormatter_Unloaded(object sender, RoutedEventArgs e)
        {
            Unloaded -= TimeFormatter_Unloaded;
            // Removes the viewer's reference to this handler so the unloaded control stops
            // receiving frame rate updates.
            if (m_frameRateViewer != null)
                ((FunctionViewerControl)m_frameRateViewer).ValueChanged -= m_frameRateViewer_ValueChanged;
        }

        private void m_frameRateViewer_ValueChanged(object sender, EventArgs e)
        {
            // Same steps and order as in Loaded, applied on each settings change.
            m_frameRate = m_frameRateViewer.GetFrameRate();
            DropFrame = m_frameRate.IsDropFrame;
            FrameRate = m_frameRate.FrameRate;
        }
    }
}
