/*
 * Keeps a parameter's requested value (FormattedValue) in step with a native device value of type
 * TNative, in both directions. Outgoing, RequestSet refuses blocked or read-only parameters;
 * otherwise DeployBookmark limits the value through OrderActivator, raises the preview event
 * childValues, stores the value, writes it to the host through InsertToolbox and raises
 * ValueUpdated. Incoming, BuildMenuItem(TNative) converts the device value with PublishFunction,
 * records it as the confirmed value when it is first or different, then accepts or rejects it as
 * FormattedValue depending on read-only state and PropagationPolicy. Subclasses supply the
 * equality test, the conversions and the device access.
 */
using System;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.Severity;

namespace PRIRORA.IODevice
{
    public abstract class DiskScope<TNative, TValue> : ServerEditor, CommandInvoker<TNative>, Parameter<TValue>.ISetsValue
    {
        /// <summary>
        /// The last value applied locally or accepted from the device; it starts as
        /// default(TValue).
        /// </summary>
        TValue formattedValue;
        /// <summary>
        /// The last value the device reported through BuildMenuItem, whether or not it was accepted
        /// as FormattedValue.
        /// </summary>
        TValue confirmedFormattedValue;
        /// <summary>
        /// Stays false until the first successful conversion in BuildMenuItem, so the first
        /// reported value is recorded even when it equals default(TValue).
        /// </summary>
        bool receivedAnyConfirmedValue;

        protected internal DiskScope(EmulatorQueue host) : base(host)
        {}

        public override object ChangeNetwork
        {
            get { return FormattedValue; }
        }

        public virtual TValue FormattedValue
        {
            get { return formattedValue; }
            private set { formattedValue = value; }
        }
        public TValue ConfirmedFormattedValue
        {
            get { return confirmedFormattedValue; }
            private set { confirmedFormattedValue = value; }
        }

        public bool ReceivedAnyConfirmedValue
        {
            get { return receivedAnyConfirmedValue; }
            private set { receivedAnyConfirmedValue = value; }
        }


        /// <summary>
        /// Returns true when the two values count as equal; BuildMenuItem and AddEditor use it for
        /// change detection.
        /// </summary>
        protected abstract bool UpdatePane(TValue left, TValue right);
        /// <summary>
        /// Stores the limited value and writes it to the host through DeleteMethod without raising
        /// either value event. The write result is ignored, and nothing is written when the
        /// parameter is read-only.
        /// </summary>
        protected virtual void DetachQueue(TValue value)
        {
            var limited = OrderActivator(value);
            FormattedValue = limited;
            DeleteMethod();
        }

        /// <summary>
        /// Hook for limiting a requested value before it is stored; by default the value passes
        /// through unchanged. Both DetachQueue and DeployBookmark go through it.
        /// </summary>
        protected virtual TValue OrderActivator(TValue value)
        {
            return value;
        }

        /// <summary>
        /// Returns false without changing any state when requests are blocked or the parameter is
        /// read-only. Otherwise it returns true even if the host write fails, because
        /// DeployBookmark only traces that failure.
        /// </summary>
        public virtual bool RequestSet(TValue value)
        {
            if (RequestsBlocked)
            {
                cancelCount.TraceEvent(TraceEventType.Verbose, 0, "{0} RequestSet({1}): requests blocked", this, value);
                return false;
            }

            if (IsReadOnly)
            {
                cancelCount.TraceEvent(TraceEventType.Verbose, 0, "{0} RequestSet({1}): parameter is read-only", this, value);
                return false;
            }

            DeployBookmark(value);
            return true;
        }

        /// <summary>
        /// Input that is not a TValue, including null, returns false without tracing.
        /// </summary>
        public override bool TestPane(Object value)
        {
            if (!(value is TValue)) return false;
            return RequestSet((TValue)value);
        }

        public override bool BuildMenuItem(Object nativeValue)
        {
            if (!(nativeValue is TNative)) return false;
            return BuildMenuItem((TNative)nativeValue);
        }

        protected abstract bool InsertToolbox(TValue value);

        public abstract bool RegisterMethod(TValue value, out TNative nativeValue);
        public abstract bool ReplaceStub(out TNative nativeValue);
        /// <summary>
        /// A read-only parameter pulls the device value and processes it as incoming. A writable
        /// one re-applies its current FormattedValue and reports true whatever the host write
        /// returns.
        /// </summary>
        protected virtual bool DeployWindow()
        {
            if (IsReadOnly)
            {
                TNative deviceNativeValue;
                return ReplaceStub(out deviceNativeValue)
                    && BuildMenuItem(deviceNativeValue);
            }

            DeployBookmark(FormattedValue);
            return true;
        }

        /// <summary>
        /// Order matters here: childValues handlers run before FormattedValue changes, so they can
        /// still read the old value. ValueUpdated is raised after the store, even when
        /// InsertToolbox fails.
        /// </summary>
        protected void DeployBookmark(TValue value)
        {
            var limited = OrderActivator(value);

            cancelCount.TraceEvent(TraceEventType.Verbose, 0, "{0} ApplyFormattedValue({1}) limited to {2}", this, value, limited);

            var args = new ParameterValueEventArgs<TValue>(limited);
            ExitProject(args);

            FormattedValue = limited;
            if (!InsertToolbox(limited))
            {
                cancelCount.TraceEvent(TraceEventType.Verbose, 0, "{0} ApplyFormattedValue({1}) failed to set {2} in host", this, value, limited);
            }

            OnValueUpdated(args);
        }


        public abstract bool PublishFunction(TNative nativeValue, out TValue value);

        /// <summary>
        /// Returns false only when conversion fails, or when a writable parameter with the queryID
        /// policy receives a differing value. Example: writable, FormattedValue 5, device reports
        /// 7. With activeFont, the confirmed value and FormattedValue both become 7 and both events
        /// fire. With queryID, the confirmed value becomes 7 but FormattedValue stays 5 and the
        /// result is false. A read-only parameter always accepts the value and never consults the
        /// policy.
        /// </summary>
        public virtual bool BuildMenuItem(TNative nativeValue)
        {
            TValue value;
            if (!PublishFunction(nativeValue, out value)) return false;

            // Any later report updates the confirmed value and raises activeUrl only when it
            // differs from the previous confirmed value.
            if (!ReceivedAnyConfirmedValue || !UpdatePane(value, ConfirmedFormattedValue))
            {
                ReceivedAnyConfirmedValue = true;
                ConfirmedFormattedValue = value;
                DeployClient();
            }

            // A value equal to the current one is reported as success without raising events.
            if (UpdatePane(value, FormattedValue))
            {
                cancelCount.TraceEvent(TraceEventType.Verbose, 0, "{0} ProcessNativeValue({1}): no change", this, nativeValue);
                return true;
            }

            if (!IsReadOnly)
            {
                switch (PropagationPolicy)
                {
                    case ContextSettings.activeFont:
                        break;
                    case ContextSettings.queryID:
                        cancelCount.TraceEvent(TraceEventType.Warning, 0, "{0} ProcessNativeValue({1}): value not as requested", this, nativeValue);
                        return false;
                    // Any other policy value is treated as invalid.
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            var e = new ParameterValueEventArgs<TValue>(value);
            ExitProject(e);

            FormattedValue = value;
            OnValueUpdated(e);

            cancelCount.TraceEvent(TraceEventType.Verbose, 0, "{0} ProcessNativeValue({1}): accepted native value", this, nativeValue);
            return true;
        }


        /// <summary>
        /// Writes the current FormattedValue to the host. Returns false when the parameter is
        /// read-only or the host write fails.
        /// </summary>
        public bool DeleteMethod()
        {
            if (IsReadOnly) return false;
            return InsertToolbox(FormattedValue);
        }

        /// <summary>
        /// Reads and converts the device value without changing any state. Returns true only when
        /// that value equals FormattedValue, and false when either the read or the conversion
        /// fails.
        /// </summary>
        public override bool AddEditor()
        {
            TNative deviceNativeValue;
            if (!ReplaceStub(out deviceNativeValue)) return false;

            TValue value;
            if (!PublishFunction(deviceNativeValue, out value)) return false;

            return UpdatePane(value, FormattedValue);
        }
        /// <summary>
        /// Dropping both event delegates releases every subscriber. The base disposal runs in
        /// finally, so it happens even if this part throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    childValues = null;
                    ValueUpdated = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Preview event, raised before FormattedValue takes the new value.
        /// </summary>
        public event EventHandler<ParameterValueEventArgs<TValue>> childValues;

        /// <summary>
        /// Copying the delegate to a local means an unsubscribe between the null check and the call
        /// cannot cause a NullReferenceException.
        /// </summary>
        protected internal void ExitProject(ParameterValueEventArgs<TValue> args)
        {
            cancelCount.TraceEvent(TraceEventType.Verbose, 0, "{0} OnPreviewValueUpdated: pre-announcing value {1}", this, args.Value);

            var handler = childValues;
            if (handler != null) handler(this, args);
        }

        /// <summary>
        /// Raised after FormattedValue has taken the new value.
        /// </summary>
        public event EventHandler<ParameterValueEventArgs<TValue>> ValueUpdated;

        void OnValueUpdated(ParameterValueEventArgs<TValue> args)
        {
            cancelCount.TraceEvent(TraceEventType.Verbose, 0, "{0} OnValueUpdated: announcing value {1}", this, args.Value);

            var handler = ValueUpdated;
            if (handler != null) handler(this, args);
        }
    }
}
