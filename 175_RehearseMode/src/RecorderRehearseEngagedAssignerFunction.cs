using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;

namespace RehearseMode
{
    /// <summary>
    /// Function that engages or disengages Rehearse Mode in the <see cref="Recorder"/> object
    /// whose recorder number matches the one this instance is associated with.
    /// </summary>
    internal class RecorderRehearseEngagedAssignerFunction : DisableableAssignerFunction
    {
        /// <summary>
        /// Function name of this function.
        /// </summary>
        public const string FunctionName = "RecorderSlotRehearseEngaged";

        /// <summary>
        /// Recorder number associated with this instance.
        /// </summary>
        public int RecorderNumber { get { return Id.Index; } }

        /// <summary>
        /// Guards currentRecorder and its event subscriptions, because the recorder list changes,
        /// recorder events and switch input can arrive on different threads.
        /// </summary>
        private readonly object currentRecorderLock = new object();
        private Recorder currentRecorder;

        /// <summary>
        /// Gets the Recorder this instance is associated with.
        /// </summary>
        public Recorder AssociatedRecorder
        {
            get { lock (currentRecorderLock) return currentRecorder; }
            private set
            {
                lock (currentRecorderLock)
                {
                    // Reassigning the same recorder returns early, so its handlers are never
                    // subscribed twice and displays are not resent for nothing.
                    if (currentRecorder == value) return;

                    // The old recorder is unsubscribed before the swap, so a replaced recorder can
                    // no longer drive this slot's light or legend.
                    if(currentRecorder != null)
                    {
                        currentRecorder.RehearseModeEngagedChanged -= OnRehearseModeEngagedChanged;
                        currentRecorder.NameChanged -= OnRecorderNameChanged;
                    }

                    currentRecorder = value;

                    // When no recorder has this number the function is marked invalid, and the
                    // light is left as it was.
                    if(currentRecorder == null)
                        SetValidity(false);
                    else
                    {
                        currentRecorder.RehearseModeEngagedChanged += OnRehearseModeEngagedChanged;
                        currentRecorder.NameChanged += OnRecorderNameChanged;
                        SetValidity(true);
                        // Pushes the new recorder's current state straight away, because its
                        // engaged-changed event only fires on later changes.
                        UpdateDisplays(currentRecorder);
                    }
                }

                // Runs outside the lock, and also on the early return, so the legend is rebuilt
                // even when the recorder is unchanged.
                UpdateLegends();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RecorderRehearseEngagedAssignerFunction"/> class.
        /// </summary>
        /// <param name="recorderNumber">
        /// Recorder number associated with this instance.
        /// </param>
        public RecorderRehearseEngagedAssignerFunction(int recorderNumber)
            : base(CreateFunctionId(recorderNumber), DisplayAs.DisplayAsString, LedValueEventArgs.Off,
            InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet)
        {
            // The recorder is looked up once the legends exist, and again whenever the recorder
            // list changes, so a recorder already present is bound at once.
            RecorderRegistry.RecordersChanged += OnRecordersChanged;
            AddLegends(GetLegends().ToArray());
            FindRecorder();
        }

        private static FunctionId CreateFunctionId(int recorderNumber)
        {
            // The recorder number is the instance index of the id, which is where RecorderNumber
            // reads it back from.
            return new FunctionId(FunctionName, AssignerRegularity.PerConsole, 0, recorderNumber);
        }

        /// <summary>
        /// Returns a string representation of this instance.
        /// That is the recorder number along with the Recorder's name; if the recorder is set.
        /// </summary>
        /// <returns></returns>
        private string GetRecorderDescription()
        {
            // Invariant culture keeps the number free of locale digit grouping, for example "12"
            // and not "1,2".
            string returnValue = RecorderNumber.ToString(CultureInfo.InvariantCulture);
            lock(currentRecorderLock)
            {
                Recorder recorder = currentRecorder;
                // With no recorder the description is just the number; with a recorder named Main
                // in slot 3 it is "3 (Main)".
                if (recorder != null)
                    returnValue += string.Format(" ({0})", recorder.Name);
            }

            return returnValue;
        }

        /// <summary>
        /// Refreshes the display end points (ie; touch panels and simple IO).
        /// </summary>
        /// <param name="recorder">
        /// Recorder object associated with this instance.
        /// </param>
        private void UpdateDisplays(Recorder recorder)
        {
            SendToDisplays(recorder.RehearseModeEngaged ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        /// <summary>
        /// Retrieves the <see cref="Recorder"/> object with the recorder number that matches
        /// what this instance is associated with.
        /// </summary>
        private void FindRecorder()
        {
            // With no matching number FirstOrDefault gives null, which clears the association and
            // marks the function invalid.
            AssociatedRecorder = RecorderRegistry.NumberedRecorders.FirstOrDefault(IsAssociatedRecorder);
        }

        /// <summary>
        /// Executes the function when it receives a signal on it's input from an end point.
        /// </summary>
        /// <param name="args">
        /// Event arguments holding details of the signal.
        /// </param>
        protected override void Input(ValueEventArgs args)
        {
            // Only switch events are acted on; any other kind of value is ignored.
            SwitchValueEventArgs indicator = args as SwitchValueEventArgs;
            if (indicator == null) return;

            switch (indicator.SwitchValue)
            {
                // Push toggles the state, while On and Off set it outright, so repeated On signals
                // leave it engaged.
                case SwitchEventType.Press:
                    ToggleRehearseMode();
                    break;
                case SwitchEventType.On:
                    SetRehearseModeEngaged(true);
                    break;
                case SwitchEventType.Off:
                    SetRehearseModeEngaged(false);
                    break;
                // Events that carry no switch state have no meaning for an on/off state and are dropped.
                case SwitchEventType.NotSet:
                    break;
            }
        }

        /// <summary>
        /// Sets the Rehearse Mode engaged flag in the Recorder the instance is associated with to the value passed
        /// in.
        /// </summary>
        /// <param name="engaged">
        /// Value of the engaged flag to set.
        /// </param>
        private void SetRehearseModeEngaged(bool engaged)
        {
            // With no recorder the signal is dropped rather than kept for a recorder found later.
            lock (currentRecorderLock)
            {
                if (currentRecorder != null)
                    currentRecorder.RehearseModeEngaged = engaged;
            }
        }

        /// <summary>
        /// Toggles the Rehearse Mode engaged flag in the <see cref="Recorder"/> object
        /// that this instance is associated with.
        /// </summary>
        private void ToggleRehearseMode()
        {
            lock(currentRecorderLock)
            {
                if (currentRecorder != null)
                {
                    // The read and the write happen under one lock so a concurrent swap of
                    // recorder cannot split them.
                    bool engaged = !currentRecorder.RehearseModeEngaged;
                    currentRecorder.RehearseModeEngaged = engaged;
                }
            }
        }

        /// <summary>
        /// Replaces the legend strings of the display end points that this instance is associated with.
        /// </summary>
        private void UpdateLegends()
        {
            // The true flag is passed on to ReplaceLegends unchanged; its effect is not visible in
            // this file.
            ReplaceLegends(GetLegends().ToArray(), true);
        }

        /// <summary>
        /// Calls the <see cref="FindRecorder"/> method to retrieve the 
        /// <see cref="Recorder"/> object that this instance is associated with.
        /// </summary>
        /// <param name="sender">
        /// Unused.
        /// </param>
        /// <param name="args">
        /// Unused.
        /// </param>
        private void OnRecordersChanged(object sender, EventArgs args)
        {
            FindRecorder();
        }

        /// <summary>
        /// Updates the display end points associated with this instance by calling the 
        /// <see cref="UpdateDisplays"/> method.
        /// </summary>
        /// <param name="sender">
        /// Unused.
        /// </param>
        /// <param name="args">
        /// Unused.
        /// </param>
        private void OnRehearseModeEngagedChanged(object sender, BoolValueEventArgs args)
        {
            // Reads the current recorder under the lock instead of using the sender, so an event
            // from a recorder just replaced still shows the current one.
            lock (currentRecorderLock)
            {
                if (currentRecorder != null)
                    UpdateDisplays(currentRecorder);
            }
        }

        /// <summary>
        /// Calls the <see cref="UpdateLegends"/> method to set the legend strings of the
        /// display end points this instance is associated with.
        /// </summary>
        /// <param name="sender">
        /// Object that sent the event.
        /// </param>
        /// <param name="e">
        /// Unused.
        /// </param>
        private void OnRecorderNameChanged(object sender, EventArgs e)
        {
            UpdateLegends();
        }

        /// <summary>
        /// Determines whether the <see cref="Recorder"/> passed in is the one that this
        /// instance is associated with.
        /// </summary>
        /// <param name="recorder">
        /// <see cref="Recorder"/> to be checked.
        /// </param>
        /// <returns>
        /// True if this instance is associated with the <see cref="Recorder"/> passed in.
        /// </returns>
        private bool IsAssociatedRecorder(Recorder recorder)
        {
            // Matching is by number only; if several recorders share a number, the first in the
            // list wins.
            return recorder.RecorderNumber == RecorderNumber;
        }

        /// <summary>
        /// Legend iterator.
        /// </summary>
        private IEnumerable<string> GetLegends()
        {
            // Two legends: the bare number first, then the number with the recorder's name.
            yield return RecorderNumber.ToString(CultureInfo.InvariantCulture);
            yield return GetRecorderDescription();
        }
    }
}
