/*
 * Generic parameter that ties a native value, read from or written to a device, to a formatted
 * value shown to clients. An outgoing set runs RequestSet, then EditCommand: limiting by
 * TogglePlugin, the preview event, the FormattedValue update, the NavigateNetwork host write, then
 * ValueUpdated. Incoming native values go through FormatMenuItem, which converts them with
 * AttachPane and records the confirmed value. It then accepts or rejects the change by read-only
 * state and PropagationPolicy. SelectComponent decides throughout whether two formatted values
 * count as equal. ShowIcon reads the current native value for DeleteProject and NavigateDomain.
 */
namespace PRIRORA.IODevice {
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Parameters;
    using System;
    using System.Diagnostics;
    using System.Threading;

    public abstract class TeltanexTokenServerLayout<TNative, TValue> : GroupEventArgsServerLayout, ProcessStackServerLayout<TNative>, Parameter<TValue>.ISetsValue, IHasActivityState, IHasEnabledState, INameable, IHasColour {
        private EventHandler<ParameterValueEventArgs<TValue>> previewValueUpdated;
        private EventHandler<ParameterValueEventArgs<TValue>> valueUpdated;
        private TValue formattedValue;
        private TValue confirmedFormattedValue;
        /// <summary>
        /// False until the first native value converts, so that first value always counts as a new
        /// confirmed value, even when it equals the default.
        /// </summary>
        private bool receivedAnyConfirmedValue;

        /// <summary>
        /// Returns true when two formatted values count as equal. Every no-change test in this
        /// class uses it.
        /// </summary>
        protected abstract bool SelectComponent(TValue first, TValue second);

        public abstract bool TestVector(TValue value, out TNative nativeValue);

        public abstract bool AttachPane(TNative nativeValue, out TValue value);

        public abstract bool ShowIcon(out TNative nativeValue);

        protected abstract bool NavigateNetwork(TValue value);

        protected internal TeltanexTokenServerLayout(ReferenceSerializerServerLayout host) : base(host) { }

        public override object SortXmlFile {
            get {
                return FormattedValue;
            }
        }

        public virtual TValue FormattedValue {
            get {
                return formattedValue;
            }
            private set {
                formattedValue = value;
            }
        }

        public TValue ConfirmedFormattedValue {
            get {
                return confirmedFormattedValue;
            }
            private set {
                confirmedFormattedValue = value;
            }
        }

        public bool ReceivedAnyConfirmedValue {
            get {
                return receivedAnyConfirmedValue;
            }
            private set {
                receivedAnyConfirmedValue = value;
            }
        }

        /// <summary>
        /// Stores the limited value without raising preview or update events, then tries the host
        /// write through IncreaseStore and ignores its result.
        /// </summary>
        protected virtual void GenerateReference(TValue value) {
            TValue limited = TogglePlugin(value);
            FormattedValue = limited;
            IncreaseStore();
        }

        /// <summary>
        /// The default limit leaves the value unchanged. Overrides can clamp it before it is stored
        /// and sent.
        /// </summary>
        protected virtual TValue TogglePlugin(TValue value) {
            return value;
        }

        /// <summary>
        /// Checks blocked requests before read-only and logs either refusal. A true result means
        /// only that the value was applied locally: a failed host write is logged in EditCommand,
        /// not reported here.
        /// </summary>
        public virtual bool RequestSet(TValue value) {
            if (RequestsBlocked) {
                ((TraceSource)syncObjectList).TraceEvent(TraceEventType.Verbose, 0, "{0} RequestSet({1}): requests blocked", new object[2] {
                    this,
                    (object)value
                });
                return false;
            }
            if (IsReadOnly) {
                ((TraceSource)syncObjectList).TraceEvent(TraceEventType.Verbose, 0, "{0} RequestSet({1}): parameter is read-only", new object[2] {
                    this,
                    (object)value
                });
                return false;
            }
            EditCommand(value);
            return true;
        }

        /// <summary>
        /// A null or wrongly typed value fails the is test and returns false, even when TValue is a
        /// reference type.
        /// </summary>
        public override bool ListView(object value) {
            if (!(value is TValue))
                return false;
            return RequestSet((TValue)value);
        }

        /// <summary>
        /// Values of another type go through Convert.ChangeType, which throws rather than returning
        /// null on a bad conversion. With TNative ushort, an int 5 becomes 5, but an int 70000
        /// throws OverflowException and the text abc throws FormatException.
        /// </summary>
        public override bool FormatMenuItem(object nativeValue) {
            if (!(nativeValue is TNative)) {
                object converted = Convert.ChangeType(nativeValue, typeof(TNative));
                if (converted == null)
                    return false;
                return FormatMenuItem((TNative)converted);
            }
            return FormatMenuItem((TNative)nativeValue);
        }

        /// <summary>
        /// When read-only, this re-reads the native value and processes it as an incoming value.
        /// Otherwise it re-sends the current FormattedValue as if it had just been requested.
        /// </summary>
        protected virtual bool DeleteProject() {
            if (IsReadOnly) {
                TNative nativeValue;
                return ShowIcon(out nativeValue) && FormatMenuItem(nativeValue);
            }
            EditCommand(FormattedValue);
            return true;
        }

        /// <summary>
        /// The preview event fires before FormattedValue changes, so its handlers still see the old
        /// value there. ValueUpdated fires after the host write and is raised even when that write
        /// fails.
        /// </summary>
        protected void EditCommand(TValue value) {
            TValue limited = TogglePlugin(value);
            ((TraceSource)syncObjectList).TraceEvent(TraceEventType.Verbose, 0, "{0} ApplyFormattedValue({1}) limited to {2}", new object[3] {
                this,
                (object)value,
                (object)limited
            });
            ParameterValueEventArgs<TValue> args = new ParameterValueEventArgs<TValue>(limited);
            SaveImage(args);
            FormattedValue = limited;
            if (!NavigateNetwork(limited))
                ((TraceSource)syncObjectList).TraceEvent(TraceEventType.Verbose, 0, "{0} ApplyFormattedValue({1}) failed to set {2} in host", new object[3] {
                    this,
                    (object)value,
                    (object)limited
                });
            OnValueUpdated(args);
        }

        /// <summary>
        /// A value that fails conversion returns false with no change. Otherwise the confirmed
        /// value is updated and handlerHeader raised whenever it differs, whatever the policy.
        /// Example: FormattedValue is 10 and the native value converts to 12 while writable.
        /// OnlyEnforce logs and returns false, leaving FormattedValue 10 but
        /// ConfirmedFormattedValue 12. AcceptNative stores 12 and raises both value events. When
        /// read-only, 12 is accepted regardless of policy. A policy outside the two handled values
        /// throws.
        /// </summary>
        public virtual bool FormatMenuItem(TNative nativeValue) {
            TValue value;
            if (!AttachPane(nativeValue, out value))
                return false;
            if (!ReceivedAnyConfirmedValue || !SelectComponent(value, ConfirmedFormattedValue)) {
                ReceivedAnyConfirmedValue = true;
                ConfirmedFormattedValue = value;
                ShowPath();
            }
            // Equal to the current value: there is nothing more to announce, and the call still
            // succeeds.
            if (SelectComponent(value, FormattedValue)) {
                ((TraceSource)syncObjectList).TraceEvent(TraceEventType.Verbose, 0, "{0} ProcessNativeValue({1}): no change", new object[2] {
                    this,
                    (object)nativeValue
                });
                return true;
            }
            if (!IsReadOnly) {
                switch (PropagationPolicy) {
                    case PropagationPolicy.AcceptNative:
                        break;
                    case PropagationPolicy.OnlyEnforce: {
                            ((TraceSource)syncObjectList).TraceEvent(TraceEventType.Information, 0, "{0} ProcessNativeValue({1}): value not as requested", new object[2] {
                                (object)this,
                                (object)nativeValue
                            });
                            return false;
                        }
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            ParameterValueEventArgs<TValue> args = new ParameterValueEventArgs<TValue>(value);
            SaveImage(args);
            FormattedValue = value;
            OnValueUpdated(args);
            ((TraceSource)syncObjectList).TraceEvent(TraceEventType.Verbose, 0, "{0} ProcessNativeValue({1}): accepted native value", new object[2] {
                (object)this,
                (object)nativeValue
            });
            return true;
        }

        /// <summary>
        /// Returns false without contacting the host when read-only.
        /// </summary>
        public bool IncreaseStore() {
            return !IsReadOnly && NavigateNetwork(FormattedValue);
        }

        /// <summary>
        /// True only when the current native value can be read and converted and equals
        /// FormattedValue. A failure at either step returns false.
        /// </summary>
        public override bool NavigateDomain() {
            TNative nativeValue;
            if (!ShowIcon(out nativeValue))
                return false;
            TValue value;
            if (!AttachPane(nativeValue, out value))
                return false;
            return SelectComponent(value, FormattedValue);
        }

        /// <summary>
        /// Drops both value event lists when disposing. The base then clears the shared state even
        /// if this throws.
        /// </summary>
        protected override void Dispose(bool disposing) {
            try {
                if (disposing) {
                    previewValueUpdated = null;
                    valueUpdated = null;
                }
            } finally {
                base.Dispose(disposing);
            }
        }

        public event EventHandler<ParameterValueEventArgs<TValue> > rootId {
            add {
                EventHandler<ParameterValueEventArgs<TValue> > current = previewValueUpdated;
                EventHandler<ParameterValueEventArgs<TValue> > previous;
                do {
                    previous = current;
                    EventHandler<ParameterValueEventArgs<TValue> > combined = (EventHandler<ParameterValueEventArgs<TValue> >)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref previewValueUpdated, combined, previous);
                } while (current != previous);
            }
            remove {
                EventHandler<ParameterValueEventArgs<TValue> > current = previewValueUpdated;
                EventHandler<ParameterValueEventArgs<TValue> > previous;
                do {
                    previous = current;
                    EventHandler<ParameterValueEventArgs<TValue> > combined = (EventHandler<ParameterValueEventArgs<TValue> >)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref previewValueUpdated, combined, previous);
                } while (current != previous);
            }
        }

        /// <summary>
        /// Logs and raises rootId with the value about to be stored. Callers invoke it before
        /// FormattedValue is assigned.
        /// </summary>
        protected internal void SaveImage(ParameterValueEventArgs<TValue> args) {
            ((TraceSource)syncObjectList).TraceEvent(TraceEventType.Verbose, 0, "{0} OnPreviewValueUpdated: pre-announcing value {1}", new object[2] {
                (object)this,
                (object)args.Value
            });
            EventHandler<ParameterValueEventArgs<TValue> > handler = previewValueUpdated;
            if (handler != null)
                handler(this, args);
        }

        public event EventHandler<ParameterValueEventArgs<TValue>> ValueUpdated {
            add {
                EventHandler<ParameterValueEventArgs<TValue>> current = valueUpdated;
                EventHandler<ParameterValueEventArgs<TValue>> previous;
                do {
                    previous = current;
                    EventHandler<ParameterValueEventArgs<TValue> > combined = (EventHandler<ParameterValueEventArgs<TValue> >)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref valueUpdated, combined, previous);
                } while (current != previous);
            }
            remove {
                EventHandler<ParameterValueEventArgs<TValue> > current = valueUpdated;
                EventHandler<ParameterValueEventArgs<TValue> > previous;
                do {
                    previous = current;
                    EventHandler<ParameterValueEventArgs<TValue> > combined = (EventHandler<ParameterValueEventArgs<TValue> >)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref valueUpdated, combined, previous);
                } while (current != previous);
            }
        }

        /// <summary>
        /// Raised after FormattedValue already holds the new value.
        /// </summary>
        private void OnValueUpdated(ParameterValueEventArgs<TValue> args) {
            ((TraceSource)syncObjectList).TraceEvent(TraceEventType.Verbose, 0, "{0} OnValueUpdated: announcing value {1}", new object[2] {
                (object)this,
                (object)args.Value
            });
            EventHandler<ParameterValueEventArgs<TValue> > handler = valueUpdated;
            if (handler != null)
                handler(this, args);
        }
    }
}
