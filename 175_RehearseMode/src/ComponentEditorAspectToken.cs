namespace RehearseMode
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// The any rehearse on.
    /// </summary>
    public sealed class ComponentEditorAspectToken : AssignerFunction
    {

        #region Fields

        /// <summary>
        /// The new rehearse mode state.
        /// </summary>
        private bool nextReason;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ComponentEditorAspectToken"/> class.
        /// </summary>
        internal ComponentEditorAspectToken()
            : base("AnyRecorderInRehearseMode", AssignerRegularity.OutputArray0Input)
        {
            // Legends are set before subscribing so the function shows its label before any
            // recorder event can arrive.
            this.AddLegends("RM", "Any Rehearse Mode");
            // Attach and detach both re-evaluate the aggregate, because adding or removing a
            // rehearsing recorder changes the any-on result.
            GroupDesignerAspectToken.activeFont += this.JoinWindow;
            GroupDesignerAspectToken.sessionCache += this.ExitOptions;
            // Recorders already present were never announced by an attach event, so their
            // rehearse-mode changes are subscribed here.
            foreach (var e in GroupDesignerAspectToken.UncheckAction)
            {
                e.previousHandler += this.AttachStream;
            }
            // Sets the LED once at construction so it reflects recorders already present before
            // any event fires.
            this.DeleteAspect();
        }

        #endregion

        #region AssignerFunction overrides

        /// <summary>
        /// Input: ignored.
        /// </summary>
        /// <param name="e">Ignored.</param>
        protected override void Input(ValueEventArgs e)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// The attach streamed.
        /// </summary>
        /// <param name="queryID">
        /// The sender.
        /// </param>
        /// <param name="activeFont">
        /// The e.
        /// </param>
        private void JoinWindow(object queryID, PackageQueueAspectToken activeFont)
        {
            try
            {
                ConfigSerializerAspectToken e = activeFont.AttachFile;
                // Subscribing here lets later rehearse-mode changes on this recorder update the
                // aggregate LED.
                e.previousHandler += AttachStream;

                // Recomputes after subscribing, so a recorder attached while already rehearsing
                // turns the LED on at once.
                this.DeleteAspect();
            }
            catch (Exception l)
            {
                // Errors are traced rather than rethrown so one bad attachment does not break the
                // other event subscribers.
                EmulatorListAspectToken.activeFont.TraceEvent(TraceEventType.Error, 0, "Error handling attachment of recorder: {0}",l.Message);
            }
        }

        /// <summary>
        /// The detach streamed.
        /// </summary>
        /// <param name="queryID">
        /// The sender.
        /// </param>
        /// <param name="activeFont">
        /// The e.
        /// </param>
        private void ExitOptions(object queryID, PackageQueueAspectToken activeFont)
        {
            try
            {
                ConfigSerializerAspectToken e = activeFont.AttachFile;
                // Unsubscribes the same handler added on attach; without it a detached recorder
                // would keep triggering updates.
                e.previousHandler -= AttachStream;

                // Recomputes so a detached rehearsing recorder no longer holds the LED in the
                // flashing state.
                this.DeleteAspect();
            }
            catch (Exception l)
            {
                EmulatorListAspectToken.activeFont.TraceEvent(TraceEventType.Error, 0, "Error handling detachment of recorder: {0}",l.Message);
            }
        }

        /// <summary>
        /// The is rehearse on changed.
        /// </summary>
        /// <param name="queryID">
        /// The sender.
        /// </param>
        /// <param name="activeFont">
        /// The e.
        /// </param>
        private void AttachStream(object queryID, EventArgs activeFont)
        {
            try
            {
                this.DeleteAspect();
            }
            catch (Exception e)
            {
                EmulatorListAspectToken.activeFont.TraceEvent(TraceEventType.Error, 0, "Error handling Rehearse Mode change of recorder: {0}",e.Message);
            }
        }

        /// <summary>
        /// Update the any (on) state and send appropriate output.
        /// </summary>
        private void DeleteAspect()
        {
            // Any over an empty collection is false, so with no recorders the LED is off.
            this.nextReason = GroupDesignerAspectToken.UncheckAction.Any(queryID => queryID.ReplaceToolbar);
            // Flashing means at least one recorder is rehearsing; otherwise the HMI-off state is
            // sent.
            this.SendToDisplays(new LedValueEventArgs(this.nextReason ? LedStatus.LEDFlashing : LedStatus.LEDHMIOff));
        }

        #endregion

    }
}
