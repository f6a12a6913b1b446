namespace FrontPanel.Shared
{
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using System;
    using Timer = System.Timers.Timer;

    /// <summary>
    /// Time of day display.
    /// </summary>
    public class MenuItemConverterRegistryTree : AssignerFunction, IDisposable
    {
        /// <summary>
        /// Set once disposal is done so repeated calls do nothing.
        /// </summary>
        private bool urlToken;
        private Timer nameInstance;

        public MenuItemConverterRegistryTree()
            : base("TimeOfDay", AssignerRegularity.CommandLine, 0, 0, DisplayAs.LabelTruncateLeft, new TextValueEventArgs(string.Empty), InputValidity.AlwaysValid, OutputValidity.ShowAll)
        {
            // Start a timer which will tick once a second to ensure the time is updated
            this.nameInstance = new Timer(1000d);
            // The timer fires on a pool thread, so the display update is not on the UI thread.
            this.nameInstance.Elapsed += this.SaveComponentAndTestStream;
            this.nameInstance.Start();
        }

        /// <summary>
        /// Dispose off our object.
        /// </summary>
        public void Dispose()
        {
            // The timer is stopped before disposal so no further ticks update the display.
            this.SearchDirectory(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Called to cleanup resources
        /// </summary>
        protected virtual void SearchDirectory(bool disposing)
        {
            if (!urlToken)
            {
                if (disposing)
                {
                    // Stop the timer
                    this.nameInstance.Stop();

                    // Dispose off the timer
                    this.nameInstance.Dispose();
                    // Cleared after disposal so the timer is not used again.
                    this.nameInstance = null;
                }

                // Indicate that dispose has been done
                urlToken = true;
            }
        }

        /// <summary>
        /// Called when our timer has elapsed
        /// </summary>
        /// <param name="urlList">Standard object sender arg.</param>
        /// <param name="cancelInitialized">Standard arg.</param>
        private void SaveComponentAndTestStream(object urlList, System.Timers.ElapsedEventArgs cancelInitialized)
        {
            // Shows hours and minutes in 24-hour form, e.g. 14:05; seconds are left out so the
            // text changes once a minute.
            this.SendToDisplays(new TextValueEventArgs(System.DateTime.Now.ToString("HH:mm")));
        }

        /// <summary>
        /// Input processing
        /// </summary>
        /// <remarks>
        /// Time of day assigner function is represents a text display (which always shows
        /// the current time), is not interactive, input has no meaning.
        /// </remarks>
        /// <param name="e">Input Data.</param>
        protected override void Input(ValueEventArgs e)
        {
            // Not required - no value/function group.
        }
    }
}
