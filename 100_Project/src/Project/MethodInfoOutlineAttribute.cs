/*
 * Tracks whether console configuration is in progress by listening to the LED state of the
 * "Console Config In Progress" assigner input. RegisterTreeNode must be called to start listening.
 * Each LED event updates CopyBuilder, and an On status also tells the server to AttachComponent.
 * CopyBuilder is read and written under syncLock because the events and the readers may be on
 * different threads.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes;

namespace Project
{
    class MethodInfoOutlineAttribute
    {
        /// <summary>
        /// Kept in a field so the control and its DisplayChanged subscription stay referenced after
        /// RegisterTreeNode returns.
        /// </summary>
        private AutoEventAssignerControl autoControl;
        private readonly Server server;
        private bool configInProgress;
        private readonly object syncLock = new object();

        public MethodInfoOutlineAttribute(Server server)
        {
            this.server = server;
        }

        public bool CopyBuilder
        {
            get { lock (syncLock) { return configInProgress; } }
            private set { lock (syncLock) { configInProgress = value; } }
        }

        public void RegisterTreeNode()
        {
            // Register to changes of console configuration state and act on them
            autoControl = new AutoEventAssignerControl("Automatic",
                AssignerRegularity.InOutBoth, 0, 0);
            autoControl.DisplayChanged += new EventHandler<ValueEventArgs>(OnConsoleConfigChanged);
            Assigner.TheAssigner.AssignById(autoControl,
                new FunctionId("Console Config In Progress",
                    AssignerRegularity.Input, 0, 0),
                AssignerFunctionLocation.Any);
        }

        private void OnConsoleConfigChanged(object sender, ValueEventArgs value)
        {
            // Value events that are not LED events are ignored and leave CopyBuilder unchanged.
            if (value is LedValueEventArgs led)
            {
                // Any status other than LedStatus.On sets this false; every On event calls
                // AttachComponent, even when the flag was already true.
                CopyBuilder = led.LedStatus.Equals(LedStatus.On);

                if (led.LedStatus.Equals(LedStatus.On))
                {
                    server.AttachComponent();
                }
            }
        }
    }
}
