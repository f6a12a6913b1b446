namespace RehearseMode
{
    using System;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.AssignerLib;

    /// <summary>
    /// Global Rehearse Mode Function taking a bool value as input and applying it to all
    /// recorders.
    /// </summary>
    public sealed class MenuSettingsRegistryTree : TemplateStackRegistryTree
    {
        /// <summary>
        /// Initial value of the function.
        /// </summary>
        private static readonly BoolValueEventArgs InitialValue = BoolValueEventArgs.False;

        /// <summary>
        /// The state control to keep the Global Rehearse Mode function in sync.
        /// </summary>
        private readonly ControlTypeRegistryTree controlType;

        /// <summary>
        /// Indicates whether a new value is to be applied to the recorders.
        /// </summary>
        private bool applyToRecorders;

        /// <summary>
        /// A cached function that will indicate whether the rehearse mode of the passed in recorder is enabled.
        /// </summary>
        private static Func<PartitionAttributeRegistryTree, bool> isRehearseEnabled;

        /// <summary>
        /// A cached function that will indicate whether the passed in recorder belongs to this rehearse mode
        /// function.
        /// </summary>
        private static Func<PartitionAttributeRegistryTree, bool> isNumberedRecorder;

        /// <summary>
        /// Initializes a new instance of the <see cref="MenuSettingsRegistryTree"/> class.
        /// </summary>
        public MenuSettingsRegistryTree()
            : base(InitialValue)
        {
            // The control's input validity is set from the current recorders before any recorder
            // event can arrive.
            this.PrintFunction(this.controlType = new ControlTypeRegistryTree("GlobalRehearseMode", AssignerRegularity.Virtual, 0, 0, new[] { "GRM ", "Global Rehearse Mode" }, this), new CommandServiceRegistryTree(this), new ToolboxOptionsRegistryTree(this));
            this.UpdateSupported();
            this.applyToRecorders = true;

            // No disconnecting needed as this function and the recorders are in the same assembly and should be GCed when this one is.
            MethodEventArgsRegistryTree.cancelInitialized += this.OnRecorderAttached;
            MethodEventArgsRegistryTree.parentVersion += this.OnRecorderDetached;
        }

        /// <summary>
        /// Handle the attachment of a recorder.
        /// </summary>
        /// <param name="sender">The router.</param>
        /// <param name="e">The event parameters.</param>
        private void OnRecorderAttached(object sender, OutlineScopeRegistryTree e)
        {
            try
            {
                PartitionAttributeRegistryTree recorder = e.TestStream;
                // Each attached recorder reports rehearse and number changes so the global value
                // can follow it.
                recorder.categoryEnabled += this.OnRecorderRehearseChanged;
                recorder.containerCollection += this.OnRecorderNumberChanged;
                this.CheckState();
            }
            catch (Exception ex)
            {
                // Failures are only traced, so one bad recorder does not stop the event from
                // reaching the other handlers.
                EditorSetRegistryTree.cancelInitialized.TraceEvent(TraceEventType.Error, 0, "Error handling attachment of recorder: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Handle the detachment of a recorder.
        /// </summary>
        /// <param name="sender">The router.</param>
        /// <param name="e">The event parameters.</param>
        private void OnRecorderDetached(object sender, OutlineScopeRegistryTree e)
        {
            try
            {
                PartitionAttributeRegistryTree recorder = e.TestStream;
                recorder.categoryEnabled -= this.OnRecorderRehearseChanged;
                recorder.containerCollection -= this.OnRecorderNumberChanged;
                // After a recorder is removed the global state is rechecked, since the remaining
                // ones may now all be rehearsing, or none may be numbered.
                this.CheckState();
            }
            catch (Exception ex)
            {
                EditorSetRegistryTree.cancelInitialized.TraceEvent(TraceEventType.Error, 0, "Error handling detachment of recorder: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Handle the event that indicates one recorder has changed its rehearse mode value.
        /// </summary>
        /// <param name="sender">The router.</param>
        /// <param name="e">The event parameters.</param>
        private void OnRecorderRehearseChanged(object sender, BoolValueEventArgs e)
        {
            this.CheckState();
        }

        /// <summary>
        /// Handle a change in the number of a recorder.
        /// </summary>
        /// <param name="sender">The recorder.</param>
        /// <param name="e">The event parameters</param>
        private void OnRecorderNumberChanged(object sender, IntValueEventArgs e)
        {
            PartitionAttributeRegistryTree recorderObj = sender as PartitionAttributeRegistryTree;
            if (recorderObj != null)
            {
                // Only a numbered recorder is pushed on; one whose number becomes zero is left as
                // it is.
                if (recorderObj.LoadWindow != 0)
                {
                    // Only an enabled global state is pushed; a newly numbered recorder is never
                    // forced out of rehearse.
                    if (this.NavigateLine.BoolValue)
                    {
                        // A numbered recorder takes on the enabled global state.
                        this.SetRecorder(recorderObj, this.NavigateLine.BoolValue);
                    }
                }

                this.CheckState();
            }
        }

        /// <summary>
        /// Check and update the value of this function so that it matches the recorders.
        /// If no recorder can be controlled, the function is turned off.
        /// Otherwise the function is turned on exactly when every recorder has rehearse enabled.
        /// </summary>
        private void CheckState()
        {
            if (!this.UpdateSupported())
            {
                // there is no recorders with GRM controllable so turn GRM off
                this.SetValueWithoutApplying(false);
            }
            else
            {
                // The method group is cached so each check does not create a new delegate.
                if (isRehearseEnabled == null)
                {
                    isRehearseEnabled = MenuSettingsRegistryTree.IsRehearseEnabled;
                }

                // The value flips only when it disagrees with the recorders: on exactly when every
                // recorder is rehearsing.
                if (MethodEventArgsRegistryTree.NavigateSolution.All(isRehearseEnabled) != this.NavigateLine.BoolValue)
                {
                    // The new value is not pushed back to the recorders, so one recorder turning
                    // off does not switch the others off.
                    this.SetValueWithoutApplying(!this.NavigateLine.BoolValue);
                }
            }
        }

        /// <summary>
        /// Determine whether I could be enabled, based on recorders which rehearse mode can control.
        /// </summary>
        /// <returns>True if the function could be enabled, otherwise false.</returns>
        private bool UpdateSupported()
        {
            var recorders = MethodEventArgsRegistryTree.QuoteOptions;

            if (isNumberedRecorder == null)
            {
                isNumberedRecorder = MenuSettingsRegistryTree.IsNumberedRecorder;
            }

            bool supported = recorders.Any(isNumberedRecorder);

            // Input is accepted only while at least one recorder has a nonzero number.
            this.controlType.SetInputValidity(supported ? InputValidity.Exact : InputValidity.None, true);

            return supported;
        }

        /// <summary>
        /// Set the value of this function without applying it to the recorders.
        /// </summary>
        /// <param name="enabled">The new state.</param>
        private void SetValueWithoutApplying(bool enabled)
        {
            // The flag is cleared around the update so UpdateHardware skips the recorders, then
            // set again; an exception here leaves it false.
            this.applyToRecorders = false;
            this.ProcessForm(new BoolValueEventArgs(enabled), false);
            this.applyToRecorders = true;
        }

        /// <summary>
        /// Enable or disable all recorders.
        /// </summary>
        private void SetAllRecorders(bool enabled)
        {
            foreach (var recorder in MethodEventArgsRegistryTree.NavigateSolution)
            {
                this.SetRecorder(recorder, enabled);
            }
        }

        /// <summary>
        /// Enable or disable an individual recorder
        /// </summary>
        /// <param name="recorder">The recorder to enable or disable.</param>
        /// <param name="enabled">Whether to enable or disable the recorder.</param>
        private void SetRecorder(PartitionAttributeRegistryTree recorder, bool enabled)
        {
            recorder.SortForm = enabled;
        }

        /// <summary>
        /// When appropriate the GRM value will be sent to all the attached recorders
        /// </summary>
        protected override void UpdateHardware()
        {
            // This is false only inside SetValueWithoutApplying, so only user-driven changes reach
            // the recorders.
            if (this.applyToRecorders)
            {
                // Every recorder is set, including those numbered zero.
                this.SetAllRecorders(this.NavigateLine.BoolValue);
            }
        }

        /// <summary>
        /// Static to determine if given recorder rehearse mode is true.
        /// </summary>
        /// <param name="recorder">the recorder to be tested</param>
        /// <returns>status of rehearse mode for give recorder</returns>
        private static bool IsRehearseEnabled(PartitionAttributeRegistryTree recorder)
        {
            return recorder.SortForm.Equals(true);
        }

        /// <summary>
        /// Determines whether the given recorder has a number.
        /// </summary>
        /// <param name="recorder">the recorder to be tested</param>
        /// <returns>Indicates if the recorder has a number</returns>
        private static bool IsNumberedRecorder(PartitionAttributeRegistryTree recorder)
        {
            return recorder.LoadWindow != 0;
        }
    }
}
