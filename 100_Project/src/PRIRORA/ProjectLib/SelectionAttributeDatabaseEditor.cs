/*
 * Tracks whether a console configuration is in progress, based on the LED state of an assigner
 * function. After Initialize runs, each LED notification updates a flag guarded by a lock. An "On"
 * state also calls the server's SystemWaitForConsoleConfig. The flag stays false until Initialize
 * has been called and a first LED update has arrived.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
namespace PRIRORA.ProjectLib
{
    internal class ConfigMonitor
    {
        #region Constructors and Destructors

        public ConfigMonitor(Server owner)
        {
            server = owner;
        }
        #endregion

        #region Public Properties

        public bool IsConfigInProgress
        {
            get
            {
                // The flag is set on the thread that raises DisplayChanged and read from others,
                // so both the read and the write go through syncRoot.
                lock (syncRoot)
                {
                    return ledOnStatus;
                }
            }

            private set
            {
                lock (syncRoot)
                {
                    ledOnStatus = value;
                }
            }
        }
        #endregion

        #region Public Methods

        public void Initialize()
        {
            statusBarFunction = new AutoEventAssignerControl(
                "Automatic", 
                AssignerRegularity.PerConsole, 
                0, 
                0);
            // The handler is attached before AssignById, so a display change raised during
            // assignment is not missed.
            statusBarFunction.DisplayChanged += this.SortStream;
            Assigner.TheAssigner.AssignById(
                statusBarFunction, 
                new FunctionId("Console Config In Progress", AssignerRegularity.PerConsole, 0, 0),
                AssignerFunctionLocation.AudioServer);
        }
        #endregion

        #region Methods

        private void SortStream(object sender, ValueEventArgs e)
        {
            // Notifications that are not LED values are ignored and leave the flag unchanged.
            LedValueEventArgs args = e as LedValueEventArgs;
            if (args != null)
            {
                IsConfigInProgress = args.LedStatus.Equals(LedStatus.On);
                if (args.LedStatus.Equals(LedStatus.On))
                {
                    // Called on every "On" notification, after the flag is set, and on the
                    // notifying thread. Turning the LED off only clears the flag.
                    server.SystemWaitForConsoleConfig();
                }
            }
        }
        #endregion

        #region Fields

        private bool ledOnStatus;

        private AutoEventAssignerControl statusBarFunction;

        private readonly Server server;

        private readonly object syncRoot = new object();

        #endregion
    }
}
