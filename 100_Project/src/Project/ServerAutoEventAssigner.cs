/*
 * Watches an automatic assigner control bound to the Console Config In Progress function and
 * mirrors its LED into a locked flag that other threads can read. Initialise must be called before
 * any change is seen. It creates the control, subscribes to its display changes and assigns it by
 * function ID.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

namespace Project
{
    internal class ServerAutoEventAssigner
    {
        private AutoEventAssignerControl control;
        private readonly Server server;
        private bool consoleConfigInProgress;
        private readonly object syncLock = new object();

        public ServerAutoEventAssigner(Server server)
        {
            this.server = server;
        }

        public bool ConsoleConfigInProgress
        {
            get
            {
                lock (syncLock)
                {
                    return consoleConfigInProgress;
                }
            }
            private set
            {
                lock (syncLock)
                {
                    consoleConfigInProgress = value;
                }
            }
        }

        public void Initialise()
        {
            control = new AutoEventAssignerControl("Automatic", AssignerRegularity.EdgeTriggered, 0, 0);
            control.DisplayChanged += OnDisplayChanged;
            Assigner.TheAssigner.AssignById(control, new FunctionId("Console Config In Progress", AssignerRegularity.Latching, 0, 0), AssignerFunctionLocation.BottomLocation);
        }

        private void OnDisplayChanged(object sender, ValueEventArgs args)
        {
            if (args is LedValueEventArgs e)
            {
                // A red LED means configuration is in progress, and any other status clears the
                // flag; each red report also calls IncreaseProject on the server.
                ConsoleConfigInProgress = e.LedStatus.Equals(LedStatus.Red);
                if (e.LedStatus.Equals(LedStatus.Red)) 
                    server.IncreaseProject();
            }
        }
    }
}
