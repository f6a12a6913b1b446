using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    /// <summary>
    /// Allows a disable-capable Function to be informed about editor state,
    /// and to modify the enabled status of the control appropriately. Clients
    /// of a DisableableAssignerFunction will be disabled when the editor
    /// is open (PrintEditorAndTestStream) and enabled when the editor is closed (unless other
    /// optional factors indicate the control should be disabled)
    /// </summary>
    public class OutlineCollectionRegistryTree : DisableableAssignerFunction
    {
        #region Fields
        /// <summary>
        /// Both actions can be null, and a null action is simply skipped. Each action can be
        /// replaced at any time through its property.
        /// </summary>
        private Action editorOpenedAction;
        private Action editorClosedAction;
        #endregion Fields

        #region Constructor
        /// <summary>Constructor</summary>
        /// <param name="name">RCP Registered String</param>
        /// <param name="regularity">RCP registered Assigner Regularity</param>
        /// <param name="groupId">RCP registered Group Id</param>
        /// <param name="reference">RCP registered Reference</param>
        public OutlineCollectionRegistryTree(
            string name,
            AssignerRegularity regularity,
            int groupId,
             int reference)
            : base(name, regularity, groupId, reference,
               DisplayAs.NotSet)
        {
        }
        #endregion Constructor


        #region Properties
        /// <summary>
        /// If not null, this event handler is invoked when the
        /// editor is open. You can use this to force your refresh function
        /// and other prep code to run when the editor is turned on.
        /// </summary>
        public Action PrintEditorAndTestStream
        {
            get { return editorOpenedAction; }
            set { editorOpenedAction = value; }
        }

        /// <summary>
        /// If not null, this event handler is invoked when the
        /// editor is closed. You can use this to force your refresh function
        /// and other prep code to run when the editor is turned off.
        /// </summary>
        public Action CleanOutlineAndTestStream
        {
            get { return editorClosedAction; }
            set { editorClosedAction = value; }
        }
        #endregion Properties


        #region Event Handlers
        /// <summary>
        /// Handles switch value events, forwards them to the <see cref="PrintEditorAndTestStream"/> and
        /// <see cref="CleanOutlineAndTestStream"/> properties.
        /// </summary>
        /// <param name="e">Event Data</param>
        protected override void Input(ValueEventArgs e)
        {
            // Events that are not switch events are ignored, as are switch values other than Valid
            // or Invalid.
            SwitchValueEventArgs switchArgs = e as SwitchValueEventArgs;
            if (switchArgs != null)
            {
                // A Valid switch value means the editor has opened, and an Invalid value means it
                // has closed.
                if (switchArgs.SwitchValue == SwitchEventType.Valid)
                {
                    if (editorOpenedAction != null)
                    {
                        // The action runs on the thread that delivered the input. No open or
                        // closed state is recorded, so a repeated Valid runs the open action
                        // again.
                        editorOpenedAction();
                    }
                }
                else if (switchArgs.SwitchValue == SwitchEventType.Invalid)
                {
                    // Closing runs only the closed action. Any enabled-state handling is left to
                    // the DisableableAssignerFunction base class.
                    if (editorClosedAction != null)
                    {
                        editorClosedAction();
                    }
                }
            }
        }
        #endregion Event Handlers
    }
}
