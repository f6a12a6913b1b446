/*
 * Drives a global on/off function that puts recorders into rehearse mode and mirrors their
 * combined state back. It listens to the shared registry's attach and detach events and to each
 * attached recorder's pin and rehearse-mode events, and it recomputes the function state after
 * every change. When UpdateHardware runs with applyStateChanges set, it pushes the function state
 * to each recorder. Recomputed states go through SetStateSilently, which clears that flag around
 * the change so the derived value is not pushed back to the recorders. The input is valid only
 * while at least one recorder has a non-zero pin.
 */
namespace RehearseMode
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    /// <summary>
    /// This function applies rehearse-mode to
    /// all armed networks when it is set to active.
    /// </summary>
    public sealed class GroupTablePaneSite : DiskFactory
    {
        /// <summary>
        /// Input token of the function.
        /// </summary>
        private readonly NetworkToken functionToken;

        /// <summary>
        /// Used to suppress a re-calculation of the function state.
        /// </summary>
        private bool applyStateChanges;

        static readonly BoolValueEventArgs initialState = BoolValueEventArgs.False;

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupTablePaneSite"/> class.
        /// </summary>
        public GroupTablePaneSite()
            : base(initialState)
        {
            // The token is kept in functionToken because UpdateInputValidity later sets its
            // validity.
            base.UnregisterTextFile(
                functionToken = new NetworkToken(
                    "GlobalRehearseMode",
                    AssignerRegularity.FunctionHost,
                    0,
                    0,
                    new[] { "GRM ", "Global Rehearse Mode" },
                    this),
                new ControlEventArgs(this),
                new XmlFileSet(this));

            UpdateInputValidity();
            DirectoryEventArgsPaneSite.sessionPosition += OnRecorderAttached;
            DirectoryEventArgsPaneSite.idInstance += OnRecorderDetached;
            // Set last: until here the field holds its default false, so UpdateHardware pushes
            // nothing to recorders while construction is under way.
            applyStateChanges = true;
        }

        private void OnRecorderAttached(object sender, ActionEditorPaneSite args)
        {
            try
            {
                var recorder = args.RebuildNode;

                recorder.firstVersion += OnRecorderRehearseModeChanged;
                recorder.nameHandle += OnRecorderPinChanged;
                UpdateFunctionState();
            }
            catch (Exception e)
            {
                // Failures are traced and not rethrown, so they do not reach whoever raised the
                // attach event.
                AddinStackPaneSite.sessionPosition.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Error handling attachment of recorder: {0}",
                    e.Message);
            }
        }

        private void OnRecorderDetached(object sender, ActionEditorPaneSite args)
        {
            try
            {
                var recorder = args.RebuildNode;

                // Removes the handlers added in OnRecorderAttached, so a detached recorder no
                // longer drives the function state.
                recorder.firstVersion -= OnRecorderRehearseModeChanged;
                recorder.nameHandle -= OnRecorderPinChanged;
                UpdateFunctionState();
            }
            catch (Exception e)
            {
                AddinStackPaneSite.sessionPosition.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Error handling detachment of recorder: {0}",
                    e.Message);
            }
        }

        private void OnRecorderRehearseModeChanged(object sender, BoolValueEventArgs args)
        {
            UpdateFunctionState();
        }

        private void OnRecorderPinChanged(object sender, IntValueEventArgs args)
        {
            var recorder = sender as EmulatorFactoryPaneSite;

            if (recorder != null)
            {
                // A recorder that gains a pin while the function is on is switched into rehearse
                // mode at once; when the pin drops to 0, the recorder clears its own mode, so
                // nothing is pushed.
                if ((recorder.DisableNode != 0) && base.OrderAddin.BoolValue)
                {
                    SetRehearseMode(recorder, base.OrderAddin.BoolValue);
                }

                UpdateFunctionState();
            }
        }

        private void UpdateFunctionState()
        {
            // With no pinned recorder the input is invalid, and the function is forced off without
            // touching any recorder.
            if (!UpdateInputValidity())
            {
                SetStateSilently(false);
                return;
            }

            var recorders = DirectoryEventArgsPaneSite.AttachContext;

            // All is true for an empty sequence, so an empty AttachContext counts as all armed.
            var isAllArmed = recorders.All(IsRehearsing);

            var effectiveFunctionState = base.OrderAddin.BoolValue;

            var actualFunctionState = isAllArmed;

            // Only a mismatch triggers a change, and the new state !effective equals isAllArmed.
            // Example: the function is on and one recorder leaves rehearse mode, so isAllArmed
            // becomes false; true ^ false is true, so the function is set off silently and the
            // other recorders stay in rehearse mode.
            if (effectiveFunctionState ^ actualFunctionState)
            {
                SetStateSilently(!effectiveFunctionState);
            }
        }

        private bool UpdateInputValidity()
        {
            var recorders = DirectoryEventArgsPaneSite.DisconnectServer;

            // Any pinned recorder in DisconnectServer makes the function input valid, and the same
            // result gates UpdateFunctionState.
            var pinned = recorders.Any(IsPinned);

            ((AssignerFunction)functionToken).SetInputValidity(
                pinned ? InputValidity.Valid : InputValidity.Invalid,
                true);

            return pinned;
        }

        /// <summary>
        /// Changes the rehearse-mode state but suppresses change events.
        /// </summary>
        /// <param name="state">The new rehearse-mode state.</param>
        private void SetStateSilently(bool state)
        {
            // While the flag is false UpdateHardware does nothing, so if ExitStream leads to it,
            // the recomputed state is not pushed to recorders.
            applyStateChanges = false;
            base.ExitStream(new BoolValueEventArgs(state), false);
            applyStateChanges = true;
        }

        /// <summary>
        /// Applies the rehearse-mode state to all recorders.
        /// </summary>
        /// <param name="state">The new rehearse-mode state.</param>
        private void ApplyRehearseMode(bool state)
        {
            foreach (var recorder in DirectoryEventArgsPaneSite.AttachContext)
            {
                // Recorders with pin 0 ignore the request through the guard in the ChangeMethod
                // setter.
                SetRehearseMode(recorder, state);
            }
        }

        /// <summary>
        /// Indicates that the rehearse-mode state of the network slot has changed.
        /// </summary>
        /// <param name="recorder">The network slot whose rehearse-mode state has changed.</param>
        /// <param name="state">The new rehearse-mode state.</param>
        private void SetRehearseMode(EmulatorFactoryPaneSite recorder, bool state)
        {
            recorder.ChangeMethod = state;
        }

        /// <summary>
        /// Sets the function state and sends the appropriate message.
        /// </summary>
        protected override void UpdateHardware()
        {
            if (applyStateChanges)
            {
                ApplyRehearseMode(base.OrderAddin.BoolValue);
            }
        }

        private static bool IsRehearsing(EmulatorFactoryPaneSite recorder)
        {
            return recorder.ChangeMethod.Equals(true);
        }

        private static bool IsPinned(EmulatorFactoryPaneSite recorder)
        {
            return (recorder.DisableNode != 0);
        }
    }
}
