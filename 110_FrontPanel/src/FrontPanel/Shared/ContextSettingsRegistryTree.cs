namespace FrontPanel.Shared
{
    using System;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    /**
     * <summary>
     * Class which implements the virtual assigner store assigner control.
     * </summary>
     * <remarks>
     * <para>
     * This class is somewhat unusual in that it plugs into a not-quite-matching couple
     * of physical/logical assigner controls. Normally the physical assigner is a
     * (switch) button and the logical control is automatic.
     * </para>
     * 
     * <para>
     * Here however this class uses a couple of controls configured to the same physical
     * location as one another. One is physical and implements a switch, triggered by a
     * press action, and one is a logical virtual control which is always valid and
     * outputs a listing of Function Group assigner addresses currently defined for the
     * session.
     * </para>
     * </remarks>
     */
    public class ContextSettingsRegistryTree : AssignerFunction
    {
        /// <summary>
        /// Physical store control, a switch at the header location.
        /// </summary>
        private readonly SolutionEditorRegistryTree activeName;
        /// <summary>
        /// Logical control at the same location that supplies the list of preset names.
        /// </summary>
        private readonly PageTokenRegistryTree parentId;
        private readonly string pathPosition;
        /// <summary>
        /// Last list received from the logical control; stays null until one arrives.
        /// </summary>
        private ValueEventArgs currentSession;

        /**
        <summary>
        Initializes a new instance of the ContextSettingsRegistryTree class.
        </summary>
        <param name="urlList">
        The header path.
        </param>
        <param name="cancelInitialized">
        The header function group.
        </param>
        <param name="parentVersion">
        The header function logical part of the location.
        </param>
        <param name="childUrl">
        The header function physical part of the location.
        </param>
        <param name="userDataID">
        The user data ID.
        </param>
        <param name="categoryID">
        The category ID.
        </param>
        <param name="keywordsCount">
        The keywords count.
        </param>
        */
        public ContextSettingsRegistryTree(NetworkFunctionId urlList, NetworkFunctionId cancelInitialized, string parentVersion, AssignerRegularity childUrl, int userDataID, int categoryID, string keywordsCount = null)
                    : base(parentVersion, childUrl, userDataID, categoryID, DisplayAs.LabelTruncateRight, null, InputValidity.AlwaysValid, OutputValidity.ShowAll)
        {
            // Both control paths share the header path, suffixed "StoreCtrl" and "RecallCtrl".
            this.activeName = new SolutionEditorRegistryTree(parentVersion + "StoreCtrl", childUrl, userDataID, categoryID);
            this.parentId = new PageTokenRegistryTree(this, parentVersion + "RecallCtrl", childUrl, userDataID, categoryID);
            // Registration runs inside the constructor, so both controls are assigned before the
            // first input.
            RegisterClientAndTestStream(urlList, cancelInitialized);
            this.pathPosition = keywordsCount;
        }

        /**
        <summary>
        Occurs when the user selects a store preset, and the assigner store preset
        needs to change to reflect the new preset being stored.
        </summary>
        */
        public EventHandler pathSet;

        /// <summary>
        /// Method to implement virtual method InputValue().
        /// </summary>
        /// <param name="e">Input value.</param>
        protected override void Input(ValueEventArgs e)
        {
            // Simulate a press to refresh the values in this assigner
            SwitchValueEventArgs d = e as SwitchValueEventArgs;

            // Input the 'state' value from the physical value (which will have
            // a switch value of On or Off) as the 'store ctrl' control is hardwired as a switch
            if (d != null && d.SwitchValue == SwitchEventType.On)
            {
                // Send a (Virtual) switch press to refresh our values
                this.activeName.CheckActivity(this.currentSession);

                // Send a message through to the view model to change the current preset name
                EventHandler e2 = this.pathSet;
                // The preset-name event fires only when a name was given; a null or empty name
                // skips it.
                if (e2 != null && !string.IsNullOrEmpty(this.pathPosition))
                {
                    // The name travels as text value args in the event's args slot.
                    e2(this, new TextValueEventArgs(this.pathPosition));
                }
            }
        }

        /// <summary>
        /// Registers the preset functions with the assigner.
        /// </summary>
        /// <param name="urlList">Function address of the physical store control.</param>
        /// <param name="cancelInitialized">Function address of the logical control used to determine store state.</param>
        public void RegisterClientAndTestStream(NetworkFunctionId urlList, NetworkFunctionId cancelInitialized)
        {
            // Each control is assigned at the location carried by its own address.
            Assigner.TheAssigner.AssignById(this.activeName, urlList, urlList.Location);
            Assigner.TheAssigner.AssignById(this.parentId, cancelInitialized, cancelInitialized.Location);
        }

        /// <summary>
        /// The physical control to which, when it is pressed, the logical virtual control
        /// is connected.
        /// </summary>
        private class SolutionEditorRegistryTree : AssignerControl
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="SolutionEditorRegistryTree"/> class.
            /// </summary>
            /// <param name="urlList">The header path.</param>
            /// <param name="cancelInitialized">The header function address.</param>
            /// <param name="parentVersion">The header function logical address.</param>
            /// <param name="childUrl">The header function physical address.</param>
            public SolutionEditorRegistryTree(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl)
                : base(urlList, cancelInitialized, parentVersion, childUrl)
            {
            }

            public override void Prepare(PrepareEventArgs e)
            {
                // Ignore any prepare data
            }

            /// <summary>
            /// Display method
            /// </summary>
            /// <param name="e">Display data.</param>
            public override void Display(ValueEventArgs e)
            {
                // Ignore any display data, we output a list of preset names         
            }

            internal void CheckActivity(ValueEventArgs c)
            {
                // Nothing is sent until a list has been received.
                if (c != null)
                {
                    this.Send(c);
                }
            }
        }

        /// <summary>
        /// The logical virtual control associated with the physical control, whose
        /// virtual displaying part forwards any list of preset names produced by any
        /// listing part in the information command which is currently selected.
        /// </summary>
        private class PageTokenRegistryTree : AssignerControl
        {
            private readonly ContextSettingsRegistryTree rootWrapper;

            public PageTokenRegistryTree(ContextSettingsRegistryTree urlList, string cancelInitialized, AssignerRegularity parentVersion, int childUrl, int userDataID)
                : base(cancelInitialized, parentVersion, childUrl, userDataID)
            {
                // Back reference used to cache the preset list on the owner.
                this.rootWrapper = urlList;
            }

            /// <summary>
            /// Prepare method
            /// </summary>
            /// <param name="e">Prepare data.</param>
            public override void Prepare(PrepareEventArgs e)
            {
                // Not used as this a virtual assigner control - the physical part
                // is the control which handles the physical location.
            }

            /// <summary>
            /// Display a list of preset names.
            /// </summary>
            /// <param name="e">Display data.</param>
            public override void Display(ValueEventArgs e)
            {
                // Cache the value so we can reuse it when we refresh
                this.rootWrapper.currentSession = e;
            }
        }
    }
}
