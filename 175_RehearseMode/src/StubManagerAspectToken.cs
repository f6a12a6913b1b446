/*
 * Keeps one global rehearse switch in step with the registered recorders. The constructor
 * registers the switch and subscribes to the registry's static attach and detach events. After
 * that, each attached recorder's rehearse and location events lead to UpdateFromClients. That
 * method sets input validity from whether any recorder is active and, if one is, sets the switch
 * to whether all recorders have rehearse on. UpdateHardware pushes values set from outside to
 * every recorder, except while applyToClients is cleared.
 */
namespace RehearseMode
{
    using System;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.GenericFunctionLib;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Global function that switches rehearse mode on all attached recorders.
    /// </summary>
    public sealed class StubManagerAspectToken : DomainContext
    {
        private readonly QueueScope rehearseFunction;
        
        /// <summary>
        /// Cleared only while SetValueSilently pushes a value derived from the recorders, so
        /// UpdateHardware does not write that value back to every recorder. It is false until the
        /// constructor ends, so the initial value is not pushed.
        /// </summary>
        private bool applyToClients;
        
        private static Func<ConfigSerializerAspectToken, bool> isEnabledPredicate;
        private static Func<ConfigSerializerAspectToken, bool> isActivePredicate;

        public StubManagerAspectToken()
            : base(defaultValue)
        {
            // The field is assigned inside the call because UpdateInputValidity, on the next line,
            // uses it.
            this.HidePlugin(this.rehearseFunction = new QueueScope("GlobalRehearseMode", (AssignerRegularity)5, 0, 0, new[] { "GRM ", "Global Rehearse Mode" }, this), new StoreContext(this), new ControlScope(this));

            // Sets validity from recorders registered before this instance; the result is ignored,
            // and the value stays at the false default.
            this.UpdateInputValidity();

            GroupDesignerAspectToken.activeFont += this.OnRecorderAttached;
            GroupDesignerAspectToken.sessionCache += this.OnRecorderDetached;

            // From here on, values set through the assigner reach the recorders.
            this.applyToClients = true;
        }
        /// <summary>
        /// Used by the constructor's base call; as a static field, it is set before any instance is
        /// built.
        /// </summary>
        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;
        private void OnRecorderAttached(object sender, PackageQueueAspectToken e)
        {
            try
            {
                ConfigSerializerAspectToken activeStub = e.AttachFile;

                // Rehearse and location changes of this recorder now call back here; the detach
                // handler removes the same two handlers.
                activeStub.previousHandler += this.OnRehearseModeChanged;
                activeStub.uriCache += this.OnLocationStateChanged;
                this.UpdateFromClients();
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed, so it does not travel back to the code that
                // raised the registry event.
                EmulatorListAspectToken.activeFont.TraceEvent(TraceEventType.Error, 0, "Error handling attachment of recorder: {0}", ex.Message);
            }
        }

        private void OnRecorderDetached(object sender, PackageQueueAspectToken e)
        {
            try
            {
                ConfigSerializerAspectToken activeStub = e.AttachFile;

                activeStub.previousHandler -= this.OnRehearseModeChanged;
                activeStub.uriCache -= this.OnLocationStateChanged;
                
                this.UpdateFromClients();
            }
            catch (Exception ex)
            {
                EmulatorListAspectToken.activeFont.TraceEvent(TraceEventType.Error, 0, "Error handling detachment of recorder: {0}", ex.Message);
            }
        }

        private void OnRehearseModeChanged(object sender, BoolValueEventArgs e)
        {
            this.UpdateFromClients();
        }

        private void OnLocationStateChanged(object sender, IntValueEventArgs e)
        {
            // Senders that are not recorders are ignored, with no recompute.
            ConfigSerializerAspectToken client = sender as ConfigSerializerAspectToken;
            if (client != null)
            {
                // A recorder that becomes active while the switch is on is switched into rehearse
                // as well. Example: the switch is on and SaveStub goes from 0 to 1, so
                // ReplaceToolbar is set true and accepted, and its previousHandler runs a nested
                // UpdateFromClients before the one below.
                if (client.SaveStub != 0)
                {
                    if (this.CleanAspect.BoolValue)
                    {
                        this.EnableClient(client, this.CleanAspect.BoolValue); // enable device
                    }
                }

                this.UpdateFromClients();
            }
        }

        /// <summary>
        /// Based upon user settings and client's rehearse mode states, update input/default values.
        /// </summary>
        private void UpdateFromClients()
        {
            // With no active recorder, the switch is forced off without pushing to recorders.
            if (!this.UpdateInputValidity())
            {
                // No clients are ready to enter rehearse mode
                this.SetValueSilently(false);
                return;
            }

            ConfigSerializerAspectToken[] devices = GroupDesignerAspectToken.ExitXmlFile;

            if (isEnabledPredicate == null) {
                isEnabledPredicate = new Func<ConfigSerializerAspectToken, bool>(IsRehearseEnabled);
            }

            // Example: the value is false and every recorder has rehearse on, so All is true and
            // the value becomes true; one recorder being off makes All false, and a true value
            // turns false. All is true on an empty array.
            if (devices.All(isEnabledPredicate) != this.CleanAspect.BoolValue)
            {
                // if all clients are enabled(disabled), input = true(false)
                this.SetValueSilently(!this.CleanAspect.BoolValue);
            }
        }

        private bool UpdateInputValidity()
        {
            ConfigSerializerAspectToken[] activeStubs = GroupDesignerAspectToken.UncheckAction;

            if (isActivePredicate == null) {
                isActivePredicate = new Func<ConfigSerializerAspectToken, bool>(IsActive);
            }

            bool anyClientsAreInRehearseMode = activeStubs.Any(isActivePredicate);

            this.rehearseFunction.SetInputValidity(anyClientsAreInRehearseMode ? (InputValidity)2 : (InputValidity)1, true);

            return anyClientsAreInRehearseMode;
        }

        private void SetValueSilently(bool value)
        {
            this.applyToClients = false;
            this.SortDatabase(new BoolValueEventArgs(value), false);
            this.applyToClients = true;
        }

        /// <summary>
        /// Set all clients' rehearsal mode in the recorder solution to enabled/disabled.
        /// </summary>
        private void EnableAllClients(bool enabled)
        {
            // Recorders with SaveStub 0 ignore the request; each real change raises
            // previousHandler, which runs UpdateFromClients in the middle of this loop.
            foreach (ConfigSerializerAspectToken recorder in GroupDesignerAspectToken.ExitXmlFile)
            {
                this.EnableClient(recorder, enabled);
            }
        }

        /// <summary>
        /// Set client's rehearsal mode in the recorder solution to enabled/disabled.
        /// </summary>
        private void EnableClient(ConfigSerializerAspectToken client, bool enabled)
        {
            client.ReplaceToolbar = enabled;
        }

        protected override void UpdateHardware()
        {
            // Example: the switch is set true from outside while applyToClients is true, so every
            // active recorder is switched on.
            if (this.applyToClients)
            {
                this.EnableAllClients(this.CleanAspect.BoolValue);
            }
        }

        private static bool IsRehearseEnabled(ConfigSerializerAspectToken client)
        {
            return client.ReplaceToolbar.Equals(true);
        }

        private static bool IsActive(ConfigSerializerAspectToken client)
        {
            // Nonzero means active, the same test that ConfigSerializerAspectToken uses to accept
            // rehearse requests.
            return client.SaveStub != 0;
        }
    }
}
