namespace RehearseMode
{
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RehearseMode;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// Rehearse mode function for one recorder.
    /// </summary>
    class SymbolSetDirectoryManager : DisableableAssignerFunction
    {
        /// <summary>Recorder in rehearse mode.</summary>
        public const string lockIDAndfirstAddress = "RecorderSlotRehearseEngaged";

        /// <summary>Current function.</summary>
        /// <value>Value of type <see cref="Recorder"/>.</value>
        public Recorder ListFunction
        {
            get
            {
                lock (syncObject)
                {
                    return current;
                }
            }

            private set
            {
                lock (syncObject)
                {
                    // Same recorder again: return early, so handlers are not added twice and the
                    // LED and legends are not refreshed needlessly.
                    if (ReferenceEquals(current, value))
                    {
                        return;
                    }

                    // Unhook the old recorder first, or its rehearse and name changes would keep
                    // driving this control after it has been replaced.
                    if (current != null)
                    {
                        current.RehearseModeEngagedChanged -= OnRehearseModeEngagedChanged;
                        current.NameChanged -= OnNameChanged;
                    }

                    current = value;

                    // No recorder has this number, so the function is marked invalid and the
                    // legends fall back to the bare number.
                    if (current == null)
                    {
                        SetValidity(false);
                    }
                    else
                    {
                        // Hook up before showing state, so a change raised after the initial LED
                        // update is not lost.
                        current.RehearseModeEngagedChanged += OnRehearseModeEngagedChanged;
                        current.NameChanged += OnNameChanged;
                        SetValidity(true);
                        // Show the new recorder's state at once; its events only report later
                        // changes.
                        ShowRehearseState(current);
                    }
                }

                // Called outside the lock because GetMachineText takes the same lock to read the
                // name.
                UpdateLegends();
            }
        }

        /// <summary>Store current function.</summary>
        private const int storeCurrentFunction = 1;

        /// <summary>Synchronisation for <see cref="ListFunction"/>.</summary>
        private readonly object syncObject = new object();

        /// <summary>Current recorder (locked on <see cref="syncObject"/>).</summary>
        private Recorder current;

        /// <summary>Create rehearse mode function.</summary>
        /// <param name="index">Numeric suffix for name.</param>
        public SymbolSetDirectoryManager(int index) : base(CreateFunctionId(index))
        {
            // Subscribe before adding legends; the recorder is looked up once the legends exist
            // and again whenever this event is raised.
            FormLayoutDirectoryManager.lastTimer += OnRecordersChanged;
            AddLegends(GetLegends().ToArray());
            UpdateCurrent();
        }

        /// <summary>Create interface item ID.</summary>
        /// <param name="index">Numeric suffix for name.</param>
        private static FunctionId CreateFunctionId(int index) => new FunctionId(lockIDAndfirstAddress, AssignerRegularity.Other, 0, index);

        /// <summary>Output index.</summary>
        /// <value>Position in array, from zero.</value>
        public int OpenProcess => this.Id.Index;

        /// <summary>Find alternatives for legends.</summary>
        /// <returns>Enumerable.</returns>
        private IEnumerable<string> GetLegends()
        {
            // The first alternative is the number alone, e.g. "3"; the second adds the name, e.g.
            // "3 (Studio A)", and is also just "3" when no recorder is found.
            yield return OpenProcess.ToString(CultureInfo.InvariantCulture);
            yield return GetMachineText();
        }

        /// <summary>Find machine string.</summary>
        /// <returns>Text.</returns>
        private string GetMachineText()
        {
            var fileName = OpenProcess.ToString(CultureInfo.InvariantCulture);

            lock (syncObject)
            {
                // Read the current recorder under the lock so that it cannot change between the
                // null check and the name read.
                var controller = current;

                if (controller != null)
                {
                    fileName += $" ({controller.Name})";
                }
            }

            return fileName;
        }

        /// <summary>Recorder rehearse mode has changed.</summary>
        /// <param name="recorder">Recorder.</param>
        private void ShowRehearseState(Recorder recorder) => this.SendToDisplays(recorder.RehearseModeEngaged ? LedValueEventArgs.On : LedValueEventArgs.Off);

        /// <summary>Reassess <see cref="ListFunction"/>.</summary>
        /// <remarks>Thread-safe.</remarks>
        private void UpdateCurrent() => ListFunction = FormLayoutDirectoryManager.SaveReference.FirstOrDefault(IsThisRecorder);

        /// <summary>Input value.</summary>
        /// <param name="e">Event arguments.</param>
        protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
        {
            // Any other kind of value, and any other switch event, is ignored.
            if (e is PRIRORA.NetworkTypes.SwitchValueEventArgs switchArgs)
            {
                switch (switchArgs.SwitchValue)
                {
                    // Close toggles, Login forces rehearse on and Select forces it off.
                    case SwitchEventType.Close:

                        ToggleRehearseMode();
                        break;

                    case SwitchEventType.Login:

                        SetRehearseMode(true);
                        break;

                    case SwitchEventType.Select:

                        SetRehearseMode(false);
                        break;
                }
            }
        }

        /// <summary>Switch rehearse mode.</summary>
        /// <param name="value">Value to set.</param>
        private void SetRehearseMode(bool value)
        {
            // With no recorder found, a press does nothing.
            lock (syncObject)
            {
                if (current != null)
                {
                    current.RehearseModeEngaged = value;
                }
            }
        }

        /// <summary>Toggle rehearse mode.</summary>
        private void ToggleRehearseMode()
        {
            lock (syncObject)
            {
                if (current != null)
                {
                    // The read and write happen under the lock, so the toggle always acts on the
                    // recorder that is current.
                    current.RehearseModeEngaged = !current.RehearseModeEngaged;
                }
            }
        }

        /// <summary>Replace legends.</summary>
        /// <remarks>Thread safe.</remarks>
        /// <remarks>Can be called before all <see cref="FormLayoutDirectoryManager.SaveReference"/> exist.</remarks>
        private void UpdateLegends() => this.ReplaceLegends(GetLegends().ToArray(), true);

        /// <summary>Reassess the current recorder when <see cref="FormLayoutDirectoryManager.lastTimer"/> is raised.</summary>
        /// <param name="sender">Configuration.</param>
        /// <param name="e">Information about this event.</param>
        /// <remarks>Thread-safe.</remarks>
        private void OnRecordersChanged(object sender, EventArgs e) => UpdateCurrent();

        /// <summary>Set output state when <see cref="Recorder.RehearseModeEngaged"/> changes.</summary>
        /// <param name="sender">Controller.</param>
        /// <param name="e">Information about this event.</param>
        /// <remarks>Thread-safe.</remarks>
        private void OnRehearseModeEngagedChanged(object sender, BoolValueEventArgs e)
        {
            lock (syncObject)
            {
                // Show the current recorder's state, not the sender's; only the current recorder
                // stays subscribed.
                if (current != null)
                {
                    // The LED is driven from the recorder's own RehearseModeEngaged, not from the
                    // event arguments.
                    ShowRehearseState(current);
                }
            }
        }

        /// <summary>Handle controller name change.</summary>
        /// <param name="sender">Controller.</param>
        /// <param name="e">Information about this event.</param>
        /// <remarks>Thread-safe.</remarks>
        private void OnNameChanged(object sender, EventArgs e) => UpdateLegends();

        /// <summary>Matcher for <see cref="Recorder"/> for this recorder.</summary>
        /// <param name="recorder">Recorder.</param>
        /// <returns>True if matches.</returns>
        private bool IsThisRecorder(Recorder recorder) => recorder.RecorderNumber == OpenProcess;
    }
}
