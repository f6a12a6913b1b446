using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;

namespace RehearseMode
{
    /// <summary>
    /// Disableable assigner function that is used to indicate whether Rehearse Mode is engaged on a recorder slot
    /// </summary>
    internal class AssemblyResolverBuilderType : PRIRORA.AssignerLib.DisableableAssignerFunction
    {
        #region Public Constants

        /// <summary>
        /// Name of the function
        /// </summary>
        public const string reasonEnabledAndrootName = "RecorderSlotRehearseEngaged";

        #endregion Public Constants

        #region Private Fields

        /// <summary>
        /// Null until a system enumeration finds a recorder whose number matches this slot; every
        /// use checks for null first.
        /// </summary>
        private Recorder emulatorRecorder;

        /// <summary>
        /// Guards emulatorRecorder and its event subscriptions, since enumeration, input and
        /// recorder events may arrive on different threads.
        /// </summary>
        private readonly object syncRoot = new object();

        #endregion Private Fields

        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="AssemblyResolverBuilderType"/> class
        /// </summary>
        /// <param name="slotNumber">The slot number of the recorder that this function is handling the
        /// rehearse mode for</param>
        public AssemblyResolverBuilderType(int slotNumber)
            : base(
                CreateFunctionId(slotNumber),
                DisplayAs.Led,
                LedValueEventArgs.Off,
                InputValidity.NotValated,
                OutputValidity.Valid,
                DisplayUnits.Default,
                LedColourType.Red
            )
        {
            // The recorder is looked up once the legends exist, and again whenever the system
            // enumerates.
            StreamFactoryBuilderType.previousNode += OnSystemEnumerated;

            AddLegends(GetLegends().ToArray());
            FindEmulatorRecorder();
        }

        #endregion Constructors

        /// <summary>
        /// Creates the id of a function that handles a slot
        /// </summary>
        /// <param name="slotNumber">Slot the function exists for</param>
        /// <returns>A <see cref="FunctionId"/> with the given slot number and the function name</returns>
        private static FunctionId CreateFunctionId(int slotNumber)
        {
            // The slot number is stored as the id index, which is what InsertClientAndClearCommand
            // reads back.
            return new FunctionId(reasonEnabledAndrootName, AssignerRegularity.Slot, 0, slotNumber);
        }

        #region Public Properties

        /// <summary>
        /// Gets the slot number this function handles
        /// </summary>
        public int InsertClientAndClearCommand => Id.Index;

        /// <summary>
        /// Gets the emulator recorder that this function checks for RehearseModeEngaged
        /// </summary>
        public Recorder ExtractEmulatorAndClearCommand
        {
            get
            {
                lock (syncRoot)
                {
                    return emulatorRecorder;
                }
            }

            private set
            {
                lock (syncRoot)
                {
                    // Reassigning the same recorder is a no-op, so subscriptions are not doubled
                    // and the LED is not re-sent on every enumeration.
                    if (ReferenceEquals(emulatorRecorder, value))
                    {
                        return;
                    }

                    // Unhook from the old recorder before switching, otherwise its events would
                    // keep driving this function.
                    if (emulatorRecorder != null)
                    {
                        emulatorRecorder.RehearseModeEngagedChanged -= OnRehearseModeEngagedChanged;
                        emulatorRecorder.NameChanged -= OnNameChanged;
                    }

                    emulatorRecorder = value;

                    // With no matching recorder the function is marked invalid rather than showing
                    // a stale LED state.
                    if (emulatorRecorder == null)
                    {
                        SetValidity(false);
                    }
                    else
                    {
                        emulatorRecorder.RehearseModeEngagedChanged += OnRehearseModeEngagedChanged;
                        emulatorRecorder.NameChanged += OnNameChanged;

                        SetValidity(true);

                        // Push the current state at once, because the changed event only fires on
                        // later changes.
                        ShowRehearseModeState(emulatorRecorder);
                    }
                }

                // Called outside the lock; GetSlotDescription takes the same lock again, which the
                // monitor allows but keeping it out avoids holding the lock while legends are
                // replaced.
                UpdateLegends();
            }
        }

        #endregion Public Properties

        #region Private Methods
        /// <summary>
        /// Two legends: the bare slot number, then the slot number with the recorder name, e.g. "3"
        /// and "3 (Rec A)".
        /// </summary>
        private IEnumerable<string> GetLegends()
        {
            yield return InsertClientAndClearCommand.ToString(System.Globalization.CultureInfo.InvariantCulture);

            yield return GetSlotDescription();
        }
        private string GetSlotDescription()
        {
            string ret = InsertClientAndClearCommand.ToString(System.Globalization.CultureInfo.InvariantCulture);

            lock (syncRoot)
            {
                Recorder rmRec = emulatorRecorder;

                // Without a recorder the second legend is just the slot number.
                if (rmRec != null)
                {
                    ret += string.Format(" ({0})", rmRec.Name);
                }
            }

            return ret;
        }
        /// <summary>
        /// Shows whether the emulator recorder is currently in rehearse mode
        /// </summary>
        /// <param name="r">Rehearse Mode recorder</param>
        private void ShowRehearseModeState(Recorder r)
        {
            SendToDisplays(r.RehearseModeEngaged ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        private void FindEmulatorRecorder()
        {
            // Takes the first recorder with this slot's number; if none matches the property
            // becomes null and the function invalid.
            ExtractEmulatorAndClearCommand = StreamFactoryBuilderType.ListBookmark.FirstOrDefault(IsEmulatorRecorder);
        }

        /// <summary>
        /// Handles input events
        /// </summary>
        /// <param name="e">Event that occurs</param>
        protected override void Input(ValueEventArgs e)
        {
            SwitchValueEventArgs se = e as SwitchValueEventArgs;

            // Non-switch inputs are ignored.
            if (se == null)
            {
                return;
            }

            // Switch values not listed here do nothing.
            switch (se.SwitchValue)
            {
                case SwitchEventType.Normal:
                    SetRehearseMode(false);
                    break;

                case SwitchEventType.On:
                    SetRehearseMode(true);
                    break;

                case SwitchEventType.Toggle:
                    ToggleRehearseMode();
                    break;
            }
        }

        /// <summary>
        /// Change rehearse mode on the emulator recorder
        /// </summary>
        /// <param name="engaged">Determines whether to engage or disengage rehearse mode</param>
        private void SetRehearseMode(bool engaged)
        {
            lock (syncRoot)
            {
                if (emulatorRecorder != null)
                {
                    emulatorRecorder.RehearseModeEngaged = engaged;
                }
            }
        }

        /// <summary>
        /// Switch rehearse mode on the emulator recorder
        /// </summary>
        private void ToggleRehearseMode()
        {
            lock (syncRoot)
            {
                if (emulatorRecorder != null)
                {
                    // Read and write happen under one lock so two toggles cannot both read the
                    // same old value.
                    emulatorRecorder.RehearseModeEngaged = !emulatorRecorder.RehearseModeEngaged;
                }
            }
        }

        /// <summary>
        /// Change the function legends to be a slot number followed by the emulator recorder name
        /// </summary>
        private void UpdateLegends()
        {
            ReplaceLegends(GetLegends().ToArray(), true);
        }

        #endregion Private Methods

        #region Event Handlers

        /// <summary>
        /// Change the emulator recorder that this function listens to when the System is Enumerated
        /// </summary>
        /// <param name="sender">The System instance that enumerated</param>
        /// <param name="ea">Parameters for the Enumerated event</param>
        private void OnSystemEnumerated(object sender, EventArgs ea)
        {
            FindEmulatorRecorder();
        }

        /// <summary>
        /// Show the state whenever the emulator recorder's RehearseModeEngaged is changed
        /// </summary>
        /// <param name="sender">Rehearse Mode recorder that has changed</param>
        /// <param name="ea">Parameters for the change</param>
        private void OnRehearseModeEngagedChanged(object sender, BoolValueEventArgs ea)
        {
            lock (syncRoot)
            {
                // The recorder may have been swapped or cleared between the event firing and this
                // lock.
                if (emulatorRecorder != null)
                {
                    ShowRehearseModeState(emulatorRecorder);
                }
            }
        }

        /// <summary>
        /// Update the legends if the emulator recorder name changes
        /// </summary>
        /// <param name="sender">Rehearse Mode recorder that has changed</param>
        /// <param name="ea">Parameters for the change</param>
        private void OnNameChanged(object sender, EventArgs ea)
        {
            UpdateLegends();
        }

        #endregion Event Handlers

        private bool IsEmulatorRecorder(Recorder rec)
        {
            // Assumes rec is non-null; the list is searched as given.
            return rec.RecorderNumber == InsertClientAndClearCommand;
        }
    }
}
