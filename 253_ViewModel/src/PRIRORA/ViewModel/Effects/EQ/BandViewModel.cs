/*
 * Models one numbered equalizer band as a container of three children: a selectable gain control
 * and labels for gain and frequency. The constructor adds the children and subscribes to the
 * gain's select view model, so the LED state switching on raises Selected for listeners.
 * LoadInScope binds each child to an assigner control named with a fixed stem followed by the band
 * number, which gives bands sharing one scope distinct controls. The event accessors and the
 * raiser share one handler field.
 */
namespace PRIRORA.ViewModel.Effects.EQ
{
    using System;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Threading;
    using UIFramework.Assigner;

    /// <summary>
    /// G-Flex band.
    /// </summary>
    // ReSharper disable RedundantExtendsListEntry
    public class BandViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Band number, set once at construction and appended to every assigner control name this
        /// band builds.
        /// </summary>
        readonly int number;
        /// <summary>
        /// Backing delegate for Selected; it is changed only through the compare-and-swap loops
        /// below and read once per raise.
        /// </summary>
        EventHandler selectedHandler;
        SelectableRealAssignerControlData gain;
        LabelDisplayViewModel gainLabel;
        LabelDisplayViewModel frequencyLabel;
        public BandViewModel(int number)
        {
            this.number = number;

            this.AddChildren(
                this.Gain = new SelectableRealAssignerControlData(),
                this.GainLabel = new LabelDisplayViewModel(),
                this.FrequencyLabel = new LabelDisplayViewModel());
            
            this.Gain.SelectViewModel.PropertyChanged += this.OnGainPropertyChanged;
        }

        public int Number
        {
            get { return this.number; }
        }

        public SelectableRealAssignerControlData Gain
        {
            get { return this.gain; }
            private set { this.gain = value; }
        }

        public LabelDisplayViewModel GainLabel
        {
            get { return this.gainLabel; }
            private set { this.gainLabel = value; }
        }

        public LabelDisplayViewModel FrequencyLabel
        {
            get { return this.frequencyLabel; }
            private set { this.frequencyLabel = value; }
        }

        /// <summary>
        /// Defines an event that is raised when the viewmodel has been selected.
        /// </summary>
        public event EventHandler Selected
        {
            // Reads the current delegate and builds the combined one, then stores it only if the
            // field still holds what was read; if another thread changed the field first,
            // CompareExchange returns that newer value and the loop retries with it, so no
            // subscription is lost.
            add
            {
                EventHandler eventHandler = this.selectedHandler;
                EventHandler previous;
                do
                {
                    previous = eventHandler;
                    EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                    eventHandler = Interlocked.CompareExchange(
                        ref this.selectedHandler,
                        combined,
                        previous);
                } while (eventHandler != previous);
            }

            remove
            {
                EventHandler eventHandler = this.selectedHandler;
                EventHandler previous;
                do
                {
                    previous = eventHandler;
                    EventHandler remaining = (EventHandler)Delegate.Remove(previous, value);
                    eventHandler = Interlocked.CompareExchange(
                        ref this.selectedHandler,
                        remaining,
                        previous);
                } while (eventHandler != previous);
            }
        }

        void OnSelected()
        {
            // Copies the field to a local first, so a removal on another thread between the null
            // check and the call cannot leave a null delegate to invoke.
            EventHandler eventHandler = this.selectedHandler;
            if (eventHandler != null)
            {
                eventHandler(this, EventArgs.Empty);
            }
        }

        protected string BuildAssignerControlNameSuffix(string assignerControlNameStem)
        {
            // For example, stem "EQGainFader" on band 3 gives "EQGainFader3".
            return assignerControlNameStem + this.Number;
        }

        /// <summary>
        /// Loads a viewmodel into a given assigner control scope.
        /// </summary>
        public virtual void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(
                new Dictionary<IBuildsAssignerControl, string>
                {
                    {this.Gain, this.BuildAssignerControlNameSuffix("EQGainFader")},
                    {this.GainLabel, this.BuildAssignerControlNameSuffix("EQGainLabel")},
                    {this.FrequencyLabel, this.BuildAssignerControlNameSuffix("EQFrequencyLabel")}
                });
        }

        private void OnGainPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only BoolLedState changes matter, and of those only a change to on raises Selected;
            // turning the LED off raises nothing.
            if (e.PropertyName != "BoolLedState")
            {
                return;
            }

            if (this.Gain.SelectViewModel.BoolLedState)
            {
                this.OnSelected();
            }
        }
    }
}
