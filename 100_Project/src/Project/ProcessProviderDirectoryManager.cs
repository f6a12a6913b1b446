/*
 * Tracks whether the editor has been disconnected, driven by an LED on an assigner function.
 * BatchBuildServer creates an automatic AutoEventAssignerControl, subscribes to its DisplayChanged
 * event and assigns it to the "Console Config In Progress" theatre function. After that, each LED
 * event sets the flag to On or not-On, and an On status also disables the server's editor. No
 * events arrive until BatchBuildServer has been called.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

namespace Project
{
    internal class ProcessProviderDirectoryManager
    {
        /// <summary>
        /// This lock guards editorDisabled between the event handler that writes it and the callers
        /// that read DisconnectEditor.
        /// </summary>
        private readonly object syncRoot = new object();
        private readonly Server server;
        private bool editorDisabled;
        private AutoEventAssignerControl assignerControl;

        public ProcessProviderDirectoryManager(Server server)
        {
            this.server = server;
        }

        public bool DisconnectEditor
        {
            get
            {
                lock (syncRoot)
                {
                    return editorDisabled;
                }
            }
            private set
            {
                lock (syncRoot)
                {
                    editorDisabled = value;
                }
            }
        }

        public void BatchBuildServer()
        {
            assignerControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.Automatic, 0, 0);
            assignerControl.DisplayChanged += OnDisplayChanged;
            Assigner.TheAssigner.AssignById(assignerControl, new FunctionId("Console Config In Progress", AssignerRegularity.Theatre, 0, 0), AssignerFunctionLocation.Theatre);
        }

        private void OnDisplayChanged(object sender, ValueEventArgs e)
        {
            // Events that are not LED events are ignored and leave the flag unchanged.
            if (e is LedValueEventArgs ledValueEventArgs)
            {
                DisconnectEditor = ledValueEventArgs.LedStatus.Equals(LedStatus.On);
                if (ledValueEventArgs.LedStatus.Equals(LedStatus.On))
                {
                    // Only an On status acts on the server. Any other status clears the flag but
                    // makes no call to re-enable the editor.
                    server.DisableEditor();
                }
            }
        }
    }
}
