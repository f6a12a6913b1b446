namespace Project
{
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.ProjectLib;
    using System;

    /// <summary>
    /// Represents a dummy control that will be assigned to a host control when (1) the host's action
    /// is in progress and (2) when the host is not in the Driving regularity.
    /// It assigns an appropriate function ID.
    /// </summary>
    class OutlineAttributeEditorSerializer
    {
        /// <summary>
        /// The temporary dummy control.
        /// </summary>
        private AutoEventAssignerControl automaticControl;

        /// <summary>
        /// The server.
        /// </summary>
        private readonly Server server;

        /// <summary>
        /// Local storage of the assigned state, which can be set by another thread.
        /// </summary>
        private bool isAssigned;

        /// <summary>
        /// Guards local storage of the is assigned state.
        /// </summary>
        private readonly object assignedLock = new object();


        /// <summary>
        /// Initializes a new instance of the <see cref="OutlineAttributeEditorSerializer"/> class.
        /// </summary>
        /// <param name="server">The server.</param>
        public OutlineAttributeEditorSerializer(Server server)
        {
            this.server = server;
        }


        /// <summary>
        /// Gets or sets a value indicating whether the assigner is assigned.
        /// </summary>
        public bool LoadMenu
        {
            get
            {
                bool assigned;

                // The flag is locked because another thread can change it through the
                // display-change handler.
                lock (assignedLock)
                {
                    assigned = isAssigned;
                }

                return assigned;
            }

            private set
            {
                lock (assignedLock)
                {
                    isAssigned = value;
                }
            }
        }


        /// <summary>
        /// Sets up the automatic assigner
        /// </summary>
        public void GenerateAssembly()
        {
            // The control must exist and have its handler attached before it is assigned, so no
            // display change is missed.
            automaticControl = new AutoEventAssignerControl("Automatic",
                AssignerRegularity.DirectMovement, 0, 0);

            automaticControl.DisplayChanged += OnDisplayChanged;
            Assigner.TheAssigner.AssignById(automaticControl,
                new FunctionId("Console Config In Progress", AssignerRegularity.ClientData, 0, 0),
                AssignerFunctionLocation.Placeholder);
        }


        /// <summary>
        /// Act on changes to the host control's action.
        /// </summary>
        private void OnDisplayChanged(object sender, ValueEventArgs e)
        {
            // Events that are not LED events are ignored, so they never change the assigned state.
            if (e is LedValueEventArgs ledValueEventArgs)
            {
                // The flag is true only while the LED is blinking yellow, and falls back to false
                // on any other LED status.
                LoadMenu = ledValueEventArgs.LedStatus.Equals(LedStatus.YellowBlink);

                // Don't allow shutdown magnet while completion states is changing.
                if (ledValueEventArgs.LedStatus.Equals(LedStatus.YellowBlink))
                {
                    server.FreeContext();
                }
            }
        }
    }
}
