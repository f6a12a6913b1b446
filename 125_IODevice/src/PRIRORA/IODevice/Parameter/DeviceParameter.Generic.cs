using System;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.Parameter
{
    /// <summary>
    /// Specifies the properties of a parameter that can have any control value type, but must provide a control value in text form.
    /// </summary>
    public abstract class DeviceParameter<TNativeValue, TFormattedValue> : DeviceParameter,
        INativeStorage<TNativeValue>, Parameter<TFormattedValue>.ISetsValue
    {
        /// <summary>
        /// Stores the requested or accepted formatted value; assigning through FormattedValue also
        /// marks HasSetFormattedValue.
        /// </summary>
        private TFormattedValue formattedValue;
        /// <summary>
        /// Unlimited initial value; only InitialiseFormattedValue assigns it.
        /// </summary>
        private TFormattedValue initialValue;

        protected internal DeviceParameter(IHostsDeviceParameters host) : base(host)
        {
            PriroraAssert.Assert(host != null);
        }

        public abstract bool ConvertFormattedValueToNativeValue(TFormattedValue formattedValue, out TNativeValue nativeValue);

        public abstract bool ConvertNativeValueToFormattedValue(TNativeValue nativeValue, out TFormattedValue formattedValue);

        public abstract bool GetCurrentNativeValue(out TNativeValue nativeValue);

        protected abstract bool SetValueInHost(TFormattedValue formattedValue);

        /// <summary>
        /// True if the parameter has been given a self-consistent, formatted value, even if there hasn't been any response from the device yet.
        /// </summary>
        public bool HasSetFormattedValue { get; private set; }

        /// <summary>
        /// The parameter's editable, formatted value.
        /// </summary>
        public override object Value => FormattedValue;

        /// <summary>
        /// Native values get converted to formatted values, which always indicate the underlying integer value.
        /// NB: when possible, the same value is used as both the formatted and native value.
        /// </summary>
        public virtual TFormattedValue FormattedValue
        {
            get => formattedValue;
            private set
            {
                formattedValue = value;
                HasSetFormattedValue = true;
            }
        }

        /// <summary>
        /// The initial formatted value (before device response). Don't RequestSetValue() this, it is passed to ResetValue.
        /// </summary>
        public TFormattedValue InitialValue => initialValue;

        /// <summary>
        /// Initialises the formatted value of this parameter. This will be ignored if the parameter has received any value
        /// from its device partner.
        /// </summary>
        /// <param name="value"></param>
        /// <returns>True if the initial value has been accepted; false otherwise (the initial value is ignored if the
        /// parameter has already received any value from its device partner).</returns>
        protected bool InitialiseFormattedValue(TFormattedValue value)
        {
            // Once any device report has arrived, the device's value takes precedence and the
            // initial value is not applied.
            if (ReceivedAnyConfirmedValue)
            {
                return false;
            }

            var limitedValue = LimitValue(value);
            // N.B: InitialValue is read-only, so its value can only be set from here.
            initialValue = value;
            // deliberately bypassing the FormattedValue setter, so HasSetFormattedValue is left unchanged.
            formattedValue = limitedValue;
            // The result is ignored; for a read-only parameter nothing is pushed, and a failed
            // push still leaves the initial value applied locally.
            RefreshNativeValue();
            return true;
        }

        /// <summary>
        /// <see cref="FormattedValue"/> is a raw conversion of <see cref="NativeValue"/>, which means it might lie outside
        /// the range of values accepted by the parameter. Tests should not depend on the marginal values returned by a limiting
        /// method like this; only computed values that can actually be set should be used in tests.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected virtual TFormattedValue LimitValue(TFormattedValue value) => value;

        /// <summary>
        /// The device's confirmation of its native value. Same situation as FormattedValue with Limit().
        /// </summary>
        public TFormattedValue ConfirmedFormattedValue { get; private set; }

        /// <summary>
        /// True if the device has responded with its native value.
        /// </summary>
        public bool ReceivedAnyConfirmedValue { get; private set; }

        /// <summary>
        /// When true, Default policy accepts device reports that differ from FormattedValue.
        /// </summary>
        protected virtual bool IsFormattedValueSetViaDependency => false;

        /// <summary>
        /// Requests that the device sets its parameter to the given value.
        /// Only the 'right' method should be used.
        /// </summary>
        public virtual bool RequestSet(TFormattedValue value) => RequestSetInternal(value, true);

        /// <summary>
        /// Requests that the device sets its parameter to the given value, possibly not pushing the value to the device at this point.
        /// (e.g. Parameter Manager sets this to false during device Init, to catch up remote values with their client copies.)
        /// If pushOutValue is false, value is set internally but not pushed out to the device. This *does not* imply a drift in the
        /// received value.
        /// </summary>
        private bool RequestSetInternal(TFormattedValue value, bool pushOutValue, bool isReset)
        {
            if (RequestsBlocked)
            {
                Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} RequestSet({1}): requests blocked", this, value);
                return false;
            }

            // A reset passes isReset so the read-only check can treat resets differently from
            // ordinary sets.
            if (!CanSetValueInHost || IsLocallyReadOnly(isReset))
            {
                Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} RequestSet({1}): parameter is read-only", this, value);
                return false;
            }

            // Once the guards pass this always returns true, even if the host later fails to take
            // the value.
            ApplyFormattedValue(value, pushOutValue);
            return true;
        }

        private bool RequestSetInternal(TFormattedValue value, bool pushOutValue) => RequestSetInternal(value, pushOutValue, false);

        /// <summary>
        /// Requests that the parameter is set back to its (limited) initial value.
        /// </summary>
        /// <returns>True if the reset is accepted, false otherwise.</returns>
        public override bool RequestResetValue() => RequestSetInternal(LimitValue(InitialValue), true, true);

        /// <summary>
        /// Requests that the device sets its parameter to the given value, which must be of the formatted value type.
        /// </summary>
        /// <param name="value"></param>
        /// <returns>True if the set is accepted, false otherwise.</returns>
        public override bool RequestSetValue(object value) => RequestSetValue(value, true);

        public bool RequestSetValue(object value, bool pushOutValue)
        {
            // Values of any other type are rejected without conversion, unlike ProcessNativeValue
            // which converts incoming values.
            if (!(value is TFormattedValue formattedValue))
            {
                return false;
            }

            if (!ShouldApplySnapshot(formattedValue))
            {
                return false;
            }
            return RequestSetInternal(formattedValue, pushOutValue);
        }

        /// <summary>
        /// Optional, non-automatic check whether the parameter should apply a snapshot of the current value.
        /// Callers should take care of rejecting the value with an appropriate exception.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected virtual bool ShouldApplySnapshot(TFormattedValue value) => true;

        /// <summary>
        /// Processes a native value of any type, converting it to the native value type first if necessary.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public override bool ProcessNativeValue(object value, bool isValueFromBulkStatus)
        {
            if (!(value is TNativeValue))
            {
                // Convert.ChangeType throws rather than returning null when the value cannot be
                // converted, so the null check only covers what it returns as null.
                var convertedValue = Convert.ChangeType(value, typeof(TNativeValue));
                if (convertedValue == null)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} ProcessNativeValue({1}): converted value is null", this, value);
                    return false;
                }
                return ProcessNativeValue((TNativeValue)convertedValue, isValueFromBulkStatus);
            }
            return ProcessNativeValue((TNativeValue)value, isValueFromBulkStatus);
        }

        protected virtual bool RefreshValue()
        {
            if (IsReadOnly)
            {
                // A read-only parameter cannot push its value, so it pulls the device's current
                // value and processes it as a report instead.
                return GetCurrentNativeValue(out var nativeValue) && ProcessNativeValue(nativeValue);
            }
            // A writable parameter re-sends its current value to the device.
            ApplyFormattedValue(FormattedValue);
            return true;
        }

        /// <summary>
        /// This does not imply a drift in the received value. This point is optional; it might be called by the 'Right' RequestSet method.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="pushOutValue"></param>
        protected void ApplyFormattedValue(TFormattedValue value, bool pushOutValue = true)
        {
            // Limiting happens before the preview event, so listeners see the value that will
            // actually be stored and sent.
            var limitedValue = LimitValue(value);
            Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} ApplyFormattedValue({1}) limited to {2}", this, value, limitedValue);
            var args = new ParameterValueUpdatedPreviewEventArgs<TFormattedValue>(
                limitedValue, FormattedValue, false) { WillPushOutToDevice = pushOutValue };
            // Listeners may clear WillPushOutToDevice during the preview, which is why the push
            // below reads args rather than pushOutValue.
            OnPreviewValueUpdated(args);
            // FormattedValue is updated before the push, so a host failure still leaves the new
            // value applied locally; the failure is only traced.
            FormattedValue = limitedValue;
            if (args.WillPushOutToDevice && !SetValueInHost(limitedValue))
            {
                // applied locally but can't push out, or couldn't do either
                Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} ApplyFormattedValue({1}) failed to set {2} in host",
                    this, value, limitedValue);
            }
            // Raised whether or not the push succeeded, and even when the push was skipped.
            OnValueUpdated(args);
        }

        public bool ProcessNativeValue(TNativeValue nativeValue) => ProcessNativeValue(nativeValue, false);

        /// <summary>
        /// When procesing native values from multiple parameters (e.g. laser status), we need to know which
        /// came from the standard protocol (single parameter request/response pair) and which came from some
        /// other source I.e. bulk status messages.
        /// </summary>
        /// <param name="nativeValue"></param>
        /// <param name="isValueFromBulkStatus"></param>
        /// <returns></returns>
        /// <remarks>
        /// Sometimes the native value can't be converted because it has dependent parameters that haven't arrived yet.
        /// E.g. Premium3WG needs three native messages to construct one formatted value message.
        ///
        /// Sometimes the native value might not be accepted because it doesn't immediately match FormattedValue, e.g. Set then device-pushed value override.
        ///
        /// A reset isn't a SetValue, it doesn't modify FormattedValue, so it isn't affected by this. Instead it proceeds and calls ApplyFormattedValue(),
        /// which pushes out the FormattedValue, which the device accepts as a new native value.
        ///
        /// Override so you don't do the post-check, but rather set FormattedValue then call the base, and that'll do the post-check.
        /// Not ideal but it's a decent compromise for a minor problem.
        /// </remarks>
        public virtual bool ProcessNativeValue(TNativeValue nativeValue, bool isValueFromBulkStatus)
        {
            if (!ConvertNativeValueToFormattedValue(nativeValue, out var newValue))
            {
                Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} ProcessNativeValue({1}): failed to convert", this, nativeValue);
                return false;
            }

            // if we've received a new confirmed value, push out an event
            if (!ReceivedAnyConfirmedValue || !AreConsideredEqual(newValue, ConfirmedFormattedValue))
            {
                ReceivedAnyConfirmedValue = true;
                ConfirmedFormattedValue = newValue;
                OnConfirmedValueUpdated();
            }

            // if it's the same as the current value, nothing more to do here
            if (AreConsideredEqual(newValue, FormattedValue))
            {
                Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} ProcessNativeValue({1}): no change", this, nativeValue);
                return true;
            }

            // if the device is read-only, accept; if it's writable, check if we will ignore this value because it doesn't
            // immediately match the current value, e.g. transient read after a set, while the device converges to the new value.
            if (!IsReadOnly && !ShouldPropagateReceivedNativeValue(nativeValue, isValueFromBulkStatus))
            {
                Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} ProcessNativeValue({1}): shouldn't propagate", this, nativeValue);
                return false;
            }

            // Cleared before the update is announced, so the one-update suspension is used up by
            // this accepted report and the next differing report is judged by the normal policy
            // again.
            StateOwnershipIsSuspendedForOneUpdate = false;
            var args = new ParameterValueUpdatedPreviewEventArgs<TFormattedValue>(
                newValue, FormattedValue, true);
            OnPreviewValueUpdated(args);
            FormattedValue = newValue;
            OnValueUpdated(args);
            Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} ProcessNativeValue({1}): accepted native value", this, nativeValue);
            return true;
        }

        /// <summary>
        /// By default we ignore values that aren't the same as the last update, in order to ignore 'transient' values, where e.g. slew/ramp is
        /// being used, but doesn't have to, depending on policy.
        /// </summary>
        /// <returns></returns>
        protected virtual bool ShouldPropagateReceivedNativeValue(TNativeValue nativeValue, bool isValueFromBulkStatus)
        {
            // When Default policy is in force, a report that differs from FormattedValue is still
            // accepted if nothing has been set yet, if the value was set via a dependency, or if
            // ownership is suspended for one update; otherwise it is dropped. Any other policy
            // value throws.
            switch (PropagationPolicy)
            {
                case PropagationPolicy.Default when !HasSetFormattedValue:
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} ShouldPropagateReceivedNativeValue({1}): propagating value in spite of policy {2} "
                                     + "because no formatted value has been set.",
                        this, nativeValue, PropagationPolicy.Default);
                    goto case PropagationPolicy.AlwaysAccept;
                case PropagationPolicy.Default when IsFormattedValueSetViaDependency:
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} ShouldPropagateReceivedNativeValue({1}): propagating value in spite of policy {2} "
                                     + "because previous value set via dependency.",
                        this, nativeValue, PropagationPolicy.Default);
                    goto case PropagationPolicy.AlwaysAccept;
                case PropagationPolicy.Default when StateOwnershipIsSuspendedForOneUpdate:
                    Trace.TraceEvent(TraceEventType.Information, 0, "{0} ShouldPropagateReceivedNativeValue({1}): propagating value because "
                                     + "policy {2} is suspended for one update.",
                        this, nativeValue, PropagationPolicy.Default);
                    goto case PropagationPolicy.AlwaysAccept;
                case PropagationPolicy.Default:
                    Trace.TraceEvent(TraceEventType.Information, 0, "{0} ShouldPropagateReceivedNativeValue({1}): value not as requested",
                        this, nativeValue);
                    return false;
                case PropagationPolicy.AlwaysAccept:
                    return true;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Propagate the current parameter state to the host. Makes sense typically for writable parameters.
        /// </summary>
        /// <returns>True if refresh is allowed to set a native value, or false if the parameter is read-only (in which case we have to go back and ask the device).</returns>
        public override bool RefreshNativeValue()
        {
            // Read-only parameters return false without calling the host, so callers know they
            // have to ask the device instead.
            return !IsReadOnly && SetValueInHost(FormattedValue);
        }

        /// <summary>
        /// Check whether the device's current value agrees with the current requested value.
        /// </summary>
        /// <returns>True if the device's current value, once converted, agrees with the current formatted value. False if unable to retrieve or convert the value from the device, or if the values disagree.</returns>
        public override bool CheckDataIntegrity()
        {
            // Fails if the device value cannot be read or converted, as well as when it differs
            // from the requested value.
            return
                GetCurrentNativeValue(out var nativeValue) // if we can't get the device value, it's an integrity failure
                && ConvertNativeValueToFormattedValue(nativeValue, out var formattedValue)
                // also check against our knowledge of the current value, which is a slightly tougher test than the device producing a consistent value
                && AreConsideredEqual(formattedValue, FormattedValue);
        }

        protected abstract bool AreConsideredEqual(TFormattedValue first, TFormattedValue second);

        /// <inheritdoc cref="DeviceParameter.Dispose()"/>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // Handlers are only detached on explicit disposal; the base is disposed in every
                // case, even if clearing throws.
                if (disposing)
                {
                    PreviewValueUpdated = null;
                    ValueUpdated = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }

        }
        /// <summary>
        /// As opposed to the formatted value update, this allows any listeners to pull out the last received message.
        /// Also allows pre-adjustment of the message, e.g. setting a delta param to false because the base value has
        /// changed (such a param will become true again in response to the next confirmation message).
        /// </summary>
        public event EventHandler<ParameterValueUpdatedPreviewEventArgs<TFormattedValue>> PreviewValueUpdated;

        protected internal void OnPreviewValueUpdated(ParameterValueUpdatedPreviewEventArgs<TFormattedValue> e)
        {
            Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} OnPreviewValueUpdated: pre-announcing value {1}", this, e.Value);
            PreviewValueUpdated?.Invoke(this, e);
        }
        public event EventHandler<ParameterValueUpdatedEventArgs<TFormattedValue>> ValueUpdated;

        private void OnValueUpdated(ParameterValueUpdatedEventArgs<TFormattedValue> e)
        {
            Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} OnValueUpdated: announcing value {1}", this, e.Value);
            // we have to synchronously announce other values changed first, so that anyone
            // looking to gesture at those parameters doesn't get stale values.
            OnFormattedValueUpdated();
            ValueUpdated?.Invoke(this, e);
        }
    }

    /// <summary>
    /// Specifies the properties of a parameter that can have any control value type, but must provide a control value in text form.
    /// </summary>
    /// <typeparam name="TValue">The type of the parameter's editable, formatted form; its native form is a ushort.</typeparam>
    public abstract class DeviceParameter<TValue> : DeviceParameter<ushort, TValue>
    {
        protected internal DeviceParameter(IHostsDeviceParameters host) : base(host)
        {
            PriroraAssert.Assert(host != null);
        }
    }
}
