using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PRIRORA.DisplayUtils;
using PRIRORA.MeterSlotsLib;
using PRIRORA.Severity;

namespace PRIRORA.GUIFramework.Assigner.Meters {
    /// <summary>
    /// Class MeterVisualHostInterface.
    /// </summary>
    public abstract class MeterVisualHostInterface {
        /// <summary>
        /// The trace source used for logging
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("MeterVisualHostInterface");

        #region "properties"
        /// <summary>
        /// The meter orientation.
        /// </summary>
        private Orientation meterOrientation;
        /// <summary>
        /// The owner dispatcher.
        /// </summary>
        private Dispatcher OwnerDispatcher
            => Timer.Dispatcher;
        #endregion "properties"

        #region "display variables"
        /// <summary>
        /// Gets the timer.
        /// </summary>
        /// <value>The timer.</value>
        protected abstract DispatcherTimer Timer { get; }

        /// <summary>
        /// Gets the meter orientation.
        /// </summary>
        /// <value>The meter orientation.</value>
        protected Orientation MeterOrientation {
            get {
                return this.meterOrientation;
            }

            set {
                this.meterOrientation = value;
            }
        }

        /// <summary>
        /// Whether the timer updates are currently enabled
        /// </summary>
        private bool updatesEnabled;
        /// <summary>
        /// Whether the meter is visible
        /// </summary>
        private bool meterVisible;
        /// <summary>
        /// Whether the meter is loaded
        /// </summary>
        private bool meterLoaded;
        #endregion "display variables"

        #region "interface methods to be implemented by derived classes"
        /// <summary>
        /// Updates the meter.
        /// </summary>
        protected abstract void UpdateMeter();
        /// <summary>
        /// Initialises the meter value.
        /// </summary>
        protected abstract void InitialiseMeterValue();
        /// <summary>
        /// Internals the set meter dimensions.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        protected abstract void InternalSetMeterDimensions(double width, double height);
        /// <summary>
        /// Internals the set meter bar information.
        /// </summary>
        /// <param name="barInfo">The bar information.</param>
        protected abstract void InternalSetMeterBarInfo(MeterFormatConverter.SingleMeterBarInfo[] barInfo);
        /// <summary>
        /// Internals the set meter display type.
        /// </summary>
        /// <param name="meterDisplayType">Type of the meter display.</param>
        protected abstract void InternalSetMeterDisplayType(MeterDisplayType meterDisplayType);
        #endregion "interface methods to be implemented by derived classes"

        #region "external calls to set up and modify the meter display"
        /// <summary>
        /// Sets the is visible.
        /// </summary>
        /// <param name="isVisible">if set to <c>true</c> [is visible].</param>
        public void SetIsVisible(bool isVisible) {
            // The visible flag is stored and the timer re-evaluated in one dispatcher step, so the
            // update state is never decided from a half-applied change.
            InvokeOnLocalDispatcher(() => {
                this.meterVisible = isVisible;
                this.InternalEnableUpdates();
            });
        }

        /// <summary>
        /// Sets the is loaded.
        /// </summary>
        /// <param name="loaded">if set to <c>true</c> [loaded].</param>
        public void SetIsLoaded(bool loaded) {
            // The loaded flag follows the same pattern as visibility: store it, then let
            // InternalEnableUpdates decide whether ticks are wired up.
            InvokeOnLocalDispatcher(() => {
                this.meterLoaded = loaded;
                this.InternalEnableUpdates();
            });
        }

        /// <summary>
        /// Sets the type of the meter display.
        /// </summary>
        /// <param name="meterDisplayType">Type of the meter display.</param>
        public void SetMeterDisplayType(MeterDisplayType meterDisplayType) {
            InvokeOnLocalDispatcher(() => this.InternalSetMeterDisplayType(meterDisplayType));
        }

        /// <summary>
        /// Sets the meter bar information.
        /// </summary>
        /// <param name="barInfo">The bar information.</param>
        public void SetMeterBarInfo(MeterFormatConverter.SingleMeterBarInfo[] barInfo) {
            InvokeOnLocalDispatcher(() => this.InternalSetMeterBarInfo(barInfo));
        }

        #region "dimensions and orientation"
        /// <summary>
        /// Sets the meter dimensions.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        public void SetMeterDimensions(double width, double height) {
            InvokeOnLocalDispatcher(() => this.InternalSetMeterDimensions(width, height));
        }

        /// <summary>
        /// Sets the orientation.
        /// </summary>
        /// <param name="orientation">The orientation.</param>
        public void SetOrientation(Orientation orientation) {
            // Orientation goes through the virtual InternalSetOrientation so derived hosts can
            // react, and it always runs on the timer's dispatcher.
            InvokeOnLocalDispatcher(() => this.InternalSetOrientation(orientation));
        }

        /// <summary>
        /// Internals the set orientation.
        /// </summary>
        /// <param name="orientation">The orientation.</param>
        protected virtual void InternalSetOrientation(
            Orientation orientation)
        {
            this.MeterOrientation = orientation;
        }

        #endregion "dimensions and orientation"

        /// <summary>
        /// Invokes the on local dispatcher.
        /// </summary>
        /// <param name="action">The action.</param>
        protected void InvokeOnLocalDispatcher(
            System.Action action)
        {
            // The owner dispatcher is the timer's dispatcher, so all meter state is touched on the
            // thread that raises Tick. Calls from other threads are queued with BeginInvoke and
            // return at once, before the action has run.
            if (!this.OwnerDispatcher.CheckAccess()) {
                this.OwnerDispatcher.BeginInvoke(new System.Action(() =>
                {
                    // Exceptions from a queued action are logged here because nothing else would
                    // observe them. On the owner thread the action runs inline and exceptions
                    // reach the caller.
                    try {
                        action();
                    } catch (Exception exception) {
                        trace.TraceEvent(TraceEventType.Error, 0, $"InvokeOnLocalDispatcher: Exception {exception}");
                    }
                }));
            }
            else {
                action();
            }
        }
        #endregion "external calls to set up and modify the meter display"

        #region "overall meter model"

        /// <summary>
        /// Enables or disables the timer updates depending on whether the meter is loaded and visible.
        /// </summary>
        private void InternalEnableUpdates()
        {
            try {
                // Ticks are wanted only when the meter is both loaded and visible; either flag
                // going false stops them.
                var val = this.meterLoaded && this.meterVisible;
                // This early return keeps the handler attached at most once. Without it, repeated
                // true calls would add Timer_Tick several times and each tick would update the
                // meter more than once.
                if (val == this.updatesEnabled) {
                    return;
                }

                // The meter value is initialised before the handler is attached, so the first tick
                // never draws from stale state.
                if (val) {
                    // initialise the meter
                    this.InitialiseMeterValue();

                    // enable the timer for regular meter updates
                    this.Timer.Tick += this.Timer_Tick;
                }
                else {
                    // The handler is detached, but the timer itself is never stopped here;
                    // starting and stopping it is left to the derived class that owns Timer.
                    this.Timer.Tick -= this.Timer_Tick;
                }

                // The enabled state is recorded only after the attach or detach succeeded. If
                // either throws, the old state is kept and the next flag change retries.
                this.updatesEnabled = val;
            }
            catch (Exception ex) {
                trace.TraceEvent(TraceEventType.Error, 0, $"InternalEnableUpdates threw {ex}");
            }
        }

        /// <summary>
        /// Handles the Tick event of the Timer control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void Timer_Tick(
            object sender,
            EventArgs e)
        {
            try {
                // Visibility is checked again per tick because a tick already queued can still
                // arrive after visibility drops and before the handler is removed.
                if (!this.meterVisible) {
                    return;
                }

                this.UpdateMeter();
            }
            catch (Exception ex) {
                trace.TraceEvent(TraceEventType.Error, 0, $"Timer_Tick threw {ex}");
            }
        }
        #endregion "overall meter model"
    }
}
