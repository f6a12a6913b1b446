namespace RehearseMode
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.NetworkTypes;
    using PRIRORA.AssignerLib;
    using System.Globalization;

    /// <summary>
    /// Output function which displays and controls the rehearse mode of one recorder.
    /// @since - 15 Feb 2016
    /// </summary>
    internal class PartitionManagerRegistryTree : DisableableAssignerFunction
    {
        /// <summary>
        /// Name of the function.
        /// </summary>
        public const string messageSetAndcancelInitialized = @"RecorderSlotRehearseEngaged";

        /// <summary>
        /// Rehearse Displayable Priority
        /// </summary>
        private const int RehearseDisplayPriority = 1;

        /// <summary>
        /// Gets the number of the recorder this function controls.
        /// </summary>
        public int SortBitmapAndTestStream => base.Id.Index;

        /// <summary>
        /// A lock around the bound recorder.
        /// </summary>
        private readonly object recorderLock = new object();

        /// <summary>
        /// The function which this one is registered on.
        /// </summary>
        private PartitionAttributeRegistryTree boundRecorder;

        /// <summary>
        /// Gets or sets the function that this function is registered on.
        /// </summary>
        public PartitionAttributeRegistryTree ReplaceOptionsAndTestStream

        {
            get
            {
                // Reads take the same lock as the setter so a caller never sees a recorder that is
                // midway through being swapped.
                lock (this.recorderLock)
                {
                    return this.boundRecorder;
                }
            }

            private set
            {
                lock (this.recorderLock)
                {
                    // Rebinding to the same recorder returns early, so its handlers are never
                    // subscribed twice.
                    if (this.boundRecorder == value)
                    {
                        return;
                    }

                    // The old recorder's handlers are removed first so it stops driving this
                    // function's LED and legends once it is no longer bound.
                    if (this.boundRecorder != null)
                    {
                        this.boundRecorder.categoryEnabled -= this.OnRehearseChanged;
                        this.boundRecorder.lineList -= this.OnRecorderConfigChanged;
                    }

                    this.boundRecorder = value;

                    if (this.boundRecorder == null)
                    {
                        // With no matching recorder the function is marked invalid rather than
                        // left showing a stale state.
                        this.SetValidity(false);
                    }
                    else
                    {
                        this.boundRecorder.categoryEnabled += this.OnRehearseChanged;
                        this.boundRecorder.lineList += this.OnRecorderConfigChanged;

                        this.SetValidity(true);

                        // The LED is refreshed right after binding, because the rehearse event
                        // only fires on a later change.
                        this.OutputRehearseState(this.boundRecorder);
                    }
                }

                // Legends are rebuilt outside the lock and after every change, so the second
                // legend gains or loses the recorder's suffix.
                this.UpdateLegends();
            }
        }
        /// <summary>
        /// Creates a new RehearseModeFunction
        /// </summary>
        public PartitionManagerRegistryTree(int recorderNumber)
            : base(CreateFunctionId(recorderNumber), DisplayAs.LED, LedValueEventArgs.Off, InputValidity.None, OutputValidity.None, DisplayUnits.None, LedColourType.GreenOnAmberOff)
        {
            // Binding happens now against the current recorder set, and again whenever that set
            // changes.
            MethodEventArgsRegistryTree.userDataID += this.OnRecordersChanged;
            this.AddLegends(this.GetLegends().ToArray());
            this.BindToRecorder();
        }

        /// <summary>
        /// Creates a new FunctionId for this function
        /// </summary>
        /// <param name="recorderNumber">
        /// The number of the function
        /// </param>
        /// <returns>
        /// The instance of the new FunctionId
        /// </returns>
        private static FunctionId CreateFunctionId(int recorderNumber)
        {
            return new FunctionId(
                messageSetAndcancelInitialized,
                AssignerRegularity.Virtual,
                0,
                recorderNumber);
        }

        /// <summary>
        /// Gets an enumerator of strings representing the legends of this function
        /// </summary>
        /// <returns>An enumerator of legends</returns>
        private IEnumerable<string> GetLegends()
        {
            // The first legend is the bare number; the second adds the bound recorder's detail,
            // e.g. "3 (x)" for recorder 3.
            yield return this.SortBitmapAndTestStream.ToString(CultureInfo.InvariantCulture);
            yield return this.GetSecondLegend();
        }

        /// <summary>
        /// Constructs the string to use as the second legend for the function.
        /// </summary>
        /// <returns>The legend</returns>
        private string GetSecondLegend()
        {
            string text = this.SortBitmapAndTestStream.ToString(CultureInfo.InvariantCulture);

            lock (this.recorderLock)
            {
                var recorder = this.boundRecorder;

                if (recorder != null)
                {
                    text += string.Format(" ({0})", recorder.ResolveDockingPane);
                }
            }

            return text;
        }

        /// <summary>
        /// Handle a change in enablement state of the recorder
        /// </summary>
        /// <param name="recorder">The recorder</param>
        private void OutputRehearseState(PartitionAttributeRegistryTree recorder)
        {
            // Output the new state of rehearse.
            this.SendToDisplays(recorder.SortForm ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        /// <summary>
        /// Binds to the recorder whose number matches this function.
        /// </summary>
        private void BindToRecorder()
        {
            this.ReplaceOptionsAndTestStream = MethodEventArgsRegistryTree.NavigateSolution.FirstOrDefault(this.IsMatchingRecorder);
        }
        /// <summary>
        /// Handle a change in destination
        /// </summary>
        /// <param name="e">The event containing the new value</param>
        protected override void Input(ValueEventArgs e)
        {
            // Only switch values are acted on; any other input value is ignored.
            SwitchValueEventArgs switching = e as SwitchValueEventArgs;
            if (switching == null)
            {
                return;
            }

            switch (switching.SwitchValue)
            {
                // On toggles, Reset forces rehearse on and Release forces it off; other switch
                // values fall through untouched.
                case SwitchEventType.On:
                    this.ToggleRehearse();
                    break;
                case SwitchEventType.Reset:
                    this.SetRehearse(true);
                    break;
                case SwitchEventType.Release:
                    this.SetRehearse(false);
                    break;
            }
        }

        /// <summary>
        /// Sets rehearse mode for this recorder.
        /// </summary>
        private void SetRehearse(bool enabled)
        {
            lock (this.recorderLock)
            {
                var recorder = this.boundRecorder;

                if (recorder != null)
                {
                    recorder.SortForm = enabled;
                }
            }
        }

        /// <summary>
        /// Toggles rehearse mode for this recorder.
        /// </summary>
        private void ToggleRehearse()
        {
            lock (this.recorderLock)
            {
                var recorder = this.boundRecorder;

                if (recorder != null)
                {
                    // Read and write happen under the lock so two toggles on this function cannot
                    // both read the same old state.
                    recorder.SortForm = !recorder.SortForm;
                }
            }
        }

        /// <summary>
        /// Output the current legends of this function.
        /// </summary>
        private void UpdateLegends()
        {
            this.ReplaceLegends(this.GetLegends().ToArray(), true);
        }

        /// <summary>
        /// Handle a change in the set of recorders
        /// </summary>
        /// <param name="sender">Sender of the message.</param>
        /// <param name="e">Message event args</param>
        private void OnRecordersChanged(object sender, EventArgs e)
        {
            this.BindToRecorder();
        }

        /// <summary>
        /// Handle a change in rehearse state for the recorder with which we are associated.
        /// </summary>
        /// <param name="sender">Sender of the message.</param>
        /// <param name="e">Message event args</param>
        private void OnRehearseChanged(object sender, BoolValueEventArgs e)
        {
            // The bound recorder is re-read under the lock because the event can arrive after a
            // rebind has swapped it.
            lock (this.recorderLock)
            {
                var recorder = this.boundRecorder;

                if (recorder != null)
                {
                    this.OutputRehearseState(recorder);
                }
            }
        }

        /// <summary>
        /// Event handler for when the configuration of the recorder associated with this function
        /// changes.
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">The event args</param>
        private void OnRecorderConfigChanged(object sender, EventArgs e)
        {
            this.UpdateLegends();
        }

        /// <summary>
        /// Test whether a recorder has the number of this function.
        /// </summary>
        /// <param name="recorder">The recorder to test.</param>
        /// <returns>Whether the recorder matches.</returns>
        private bool IsMatchingRecorder(PartitionAttributeRegistryTree recorder)
        {
            // Binding matches on the recorder's own number against this function's index; the
            // first match wins.
            return recorder.LoadWindow == this.SortBitmapAndTestStream;
        }
    }
}
