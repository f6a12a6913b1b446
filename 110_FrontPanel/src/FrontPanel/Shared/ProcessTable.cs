/*
 * Shows the local time as text in a TimeOfDay status function, refreshed by a System.Timers.Timer
 * that fires every second. Elapsed runs on a thread-pool thread, so the display update happens off
 * the thread that created the function. Received input is ignored. Dispose stops and releases the
 * timer, and only the first call does this.
 */
using System;
using System.Timers;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
    public class ProcessTable : AssignerFunction, IDisposable
    {
        private bool rootUri;
        /// <summary>
        /// Set to null once disposed.
        /// </summary>
        private Timer activeCaption;

        public ProcessTable()
            : base("TimeOfDay", AssignerRegularity.StatusFunctions, 0, 0,
            DisplayAs.Text, new TextValueEventArgs(""),
            InputValidity.Enabled, OutputValidity.Enabled, DisplayUnits.Leds,
            LedColourType.Lamp, true)
        {

            // Set up a timer that triggers every second.
            activeCaption = new Timer(1000);
            activeCaption.Elapsed += PublishBuilder;
            activeCaption.Start();
        }

        /// <summary>
        /// Standard dispose pattern
        /// </summary>
        public void Dispose()
        {
            // Passing true makes the timer itself be stopped and disposed.
            ConnectProject(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void ConnectProject(bool nextPropStore)
        {
            // The flag makes repeated Dispose calls do nothing after the first.
            if (!rootUri)
            {
                // With false the object is only marked disposed, and the timer keeps running.
                if (nextPropStore)
                {
                    // get rid of call to windows timer
                    activeCaption.Stop();
                    activeCaption.Dispose();
                    activeCaption = null;
                }
                // The flag is set whatever the argument, so a later call with true will not
                // release the timer.
                rootUri = true;
            }
            return;
        }

        #region Timer

        private void PublishBuilder(object nextPropStore, ElapsedEventArgs syncObjectCache)
        {
            // Example: at 14:05:37 this sends "14:05"; with one-second ticks the same text is sent
            // about sixty times a minute.
            SendToDisplays(new TextValueEventArgs(DateTime.Now.ToString("HH:mm")));
        }

        #endregion

        #region Assigner Function Overrides

        protected override void Input(ValueEventArgs e) { }

        #endregion
    }
}
