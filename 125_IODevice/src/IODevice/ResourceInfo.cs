using System;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.IODevice {
    /// <summary>
    /// device parameter that converts between a native value and a formatted value
    /// </summary>
    /// <typeparam name="TNative">
    /// type of the native value</typeparam>
    /// <typeparam name="TValue">
    /// type of the formatted value</typeparam>
    public abstract class ResourceInfo<TNative, TValue> : DeploymentManager, ConditionSerializer<TNative>, Parameter<TValue>.ISetsValue {
 
        /// <summary>
        /// the formatted value
        /// </summary>
        private TValue formattedValue;

        /// <summary>
        /// the last value confirmed by the host
        /// </summary>
        private TValue confirmedFormattedValue;

        /// <summary>
        /// whether any value was confirmed by the host
        /// </summary>
        private bool receivedAnyConfirmedValue;
 
        /// <summary>
        /// compares two values
        /// </summary>
        /// <param name="first">
        /// the first value</param>
        /// <param name="second">
        /// the second value</param>
        /// <returns>
        /// true if both values are equal</returns>
        protected abstract bool ReducePartition(TValue first, TValue second);

        /// <summary>
        /// converts a value to its native form
        /// </summary>
        /// <param name="value">the value to convert</param>
        /// <param name="nativeValue">
        /// the native value</param>
        /// <returns>
        /// true if the value was converted</returns>
        public abstract bool ClearQueue(TValue value, out TNative nativeValue);
 
        /// <summary>
        /// converts a native value to its formatted form
        /// </summary>
        /// <param name="nativeValue">
        /// the native value to convert</param>
        /// <param name="value">
        /// the formatted value</param>
        /// <returns>
        /// true if the value was converted</returns>
        public abstract bool FreeAssembly(TNative nativeValue, out TValue value);
 
        /// <summary>
        /// reads the native value from the host
        /// </summary>
        /// <param name="nativeValue">
        /// the native value read</param>
        /// <returns>
        /// true if the value was read</returns>
        public abstract bool TestView(out TNative nativeValue);
 
        /// <summary>
        /// writes a value to the host
        /// </summary>
        /// <param name="value">
        /// the value to write</param>
        /// <returns>
        /// true if the value was written</returns>
        protected abstract bool FreeTreeNode(TValue value);
 
        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceInfo{TNative, TValue}"/> class.
        /// </summary>
        /// <param name="host">The host.</param>
        protected internal ResourceInfo(RegistrySet host) : base(host) {
        }
 
        /// <summary>
        /// the formatted value as it is displayed
        /// </summary>
        public override object ViewDevice {
            // Boxes the formatted value so callers without the generic types can still show it.
            get { return FormattedValue; }
        }
 
        /// <summary>
        /// the current formatted value
        /// </summary>
        public virtual TValue FormattedValue {
            get { return formattedValue; }
            private set { formattedValue = value; }
        }
 
        /// <summary>
        /// the last value confirmed by the host
        /// </summary>
        public TValue ConfirmedFormattedValue {
            get { return confirmedFormattedValue; }
            private set { confirmedFormattedValue = value; }
        }
 
        /// <summary>
        /// specifies whether any value was confirmed by the host
        /// </summary>
        public bool ReceivedAnyConfirmedValue {
            get { return receivedAnyConfirmedValue; }
            private set { receivedAnyConfirmedValue = value; }
        }
 
        /// <summary>
        /// stores a limited value and writes it to the host unless read-only
        /// </summary>
        /// <param name="value">the value</param>
        protected virtual void DeleteNode(TValue value) {
            // Unlike ReduceBitmap, this stores the value without raising either event, and the
            // write is skipped when read-only.
            TValue limited = UncheckBookmark(value);
            FormattedValue = limited;
            ListActivity();
        }
 
        /// <summary>
        /// limits a value to the range of the parameter
        /// </summary>
        /// <param name="value"> The value</param>
        /// <returns>
        /// the limited value</returns>
        protected virtual TValue UncheckBookmark(TValue value) {
            // Default keeps every value; overrides clamp it and both store paths go through this
            // first.
            return value;
        }
 
        /// <summary>
        /// requests a new value
        /// </summary>
        /// <param name="value"> The value to request</param>
        /// <returns>
        /// true if the value was applied</returns>
        public virtual bool RequestSet(TValue value) {
            // Blocked requests are checked before read-only only to pick the trace message; both
            // refuse without touching the value.
            if (RequestsBlocked) {
                dataMap.TraceEvent(TraceEventType.Verbose, 0, "{0} RequestSet({1}): requests blocked", this,
                                         value);
                return false;
            }
            if (IsReadOnly) {
                dataMap.TraceEvent(TraceEventType.Verbose, 0, "{0} RequestSet({1}): parameter is read-only", this,
                                         value); 
                return false;
            }
            ReduceBitmap(value);
            return true;
        }
 
        /// <summary>
        /// requests a new value given as an object
        /// </summary>
        /// <param name="value">
        /// the value to request</param>
        /// <returns>
        /// true if the value has the right type and was applied</returns>
        public override bool DeleteDirectory(object value) {
            // A value of another type, or null, is refused without raising an exception.
            return value is TValue && RequestSet((TValue) value);
        }
 
        /// <summary>
        /// processes a native value given as an object
        /// </summary>
        /// <param name="nativeValue">
        /// The native value</param>
        /// <returns>
        /// true if the value has the right type and was processed</returns>
        public override bool SplitBookmark(object nativeValue) {
            // The cast selects the typed overload; without the type test this call would recurse
            // into itself.
            return nativeValue is TNative && SplitBookmark((TNative) nativeValue);
        }
 
        /// <summary>
        /// reads the value from the host when read-only, otherwise applies the current value
        /// </summary>
        /// <returns></returns>
        protected virtual bool CloseComponent() {
            // A read-only parameter cannot push its value, so it pulls the host's value instead;
            // false if the read or conversion fails.
            if (IsReadOnly) {
                TNative nativeValue;
                return TestView(out nativeValue) && SplitBookmark(nativeValue);
            }
            ReduceBitmap(FormattedValue);
            return true;
        }
 
        /// <summary>
        /// limits a value, announces it and writes it to the host
        /// </summary>
        /// <param name="value"> The value to apply</param>
        protected void ReduceBitmap(TValue value) {
            TValue limited = UncheckBookmark(value);
            dataMap.TraceEvent(TraceEventType.Verbose, 0, "{0} ApplyFormattedValue({1}) limited to {2}",
                                     this, value, limited);
            // The same args instance goes to both events, so preview handlers see exactly the
            // value that is stored afterwards.
            ParameterValueEventArgs<TValue> args = new ParameterValueEventArgs<TValue>(limited);
            RebuildDeployment(args);
            // The value is stored and ValueUpdated raised even when the host write fails; the
            // failure only shows up in the trace.
            FormattedValue = limited;
            if (!FreeTreeNode(limited)) {
                dataMap.TraceEvent(TraceEventType.Verbose, 0, "{0} ApplyFormattedValue({1}) failed to set {2} in host",
                                         this, value, limited);
            }
            OnValueUpdated(args);
        }
 
        /// <summary>
        /// processes a native value received from the host
        /// </summary>
        /// <param name="nativeValue">
        /// the native value</param>
        /// <returns>
        /// true if the value was accepted or unchanged</returns>
        public virtual bool SplitBookmark(TNative nativeValue) {
            TValue value;
            if (!FreeAssembly(nativeValue, out value)) {
                return false;
            }
            // The first native value is always taken as confirmed, since before that
            // ConfirmedFormattedValue holds only the type's default.
            if (!ReceivedAnyConfirmedValue || (!ReducePartition(value, ConfirmedFormattedValue))) {
                ReceivedAnyConfirmedValue = true;
                ConfirmedFormattedValue = value;
                EnableForm();
            }
            // Comparison is with the requested value, not the confirmed one, so a host that
            // already matches the request ends here.
            if (ReducePartition(value, FormattedValue)) {
                dataMap.TraceEvent(TraceEventType.Verbose, 0, "{0} ProcessNativeValue({1}): no change", this, nativeValue);
                return true;
            }
            // A read-only parameter always takes the host value; only a writable one consults the
            // policy.
            if (!IsReadOnly) {
                switch (PropagationPolicy) {
                    case TemplateType.sessionPosition:
                        break;
                    case TemplateType.childHandler:
                        dataMap.TraceEvent(TraceEventType.Warning, 0,
                                                 "{0} ProcessNativeValue({1}): value not as requested", this, nativeValue);
                        // Rejecting keeps the requested value, but the confirmed value above has
                        // already been updated to what the host reports.
                        return false;
                    default:
                        // Any policy other than these two stops processing with an exception
                        // rather than guessing.
                        throw new ArgumentOutOfRangeException();
                }
            }
            ParameterValueEventArgs<TValue> args = new ParameterValueEventArgs<TValue>(value);
            RebuildDeployment(args);
            FormattedValue = value;
            OnValueUpdated(args);
            dataMap.TraceEvent(TraceEventType.Verbose, 0, "{0} ProcessNativeValue({1}): accepted native value", this, nativeValue);
            return true;
        }
 
        /// <summary>
        /// writes the current value to the host unless read-only
        /// </summary>
        /// <returns></returns>
        public bool ListActivity() {
            // Returns false both when read-only and when the host refuses the write.
            return !IsReadOnly && FreeTreeNode(FormattedValue);
        }
 
        /// <summary>
        /// checks whether the native value of the host matches the current value
        /// </summary>
        /// <returns>
        /// true if both values match</returns>
        public override bool SearchView() {
            TNative nativeValue;
            if (!TestView(out nativeValue)) {
                return false;
            }
            TValue value;
            // A failed read or conversion counts as a mismatch.
            return FreeAssembly(nativeValue, out value) && ReducePartition(value, FormattedValue);
        }
 
        /// <summary>
        /// clears all observers of this object.
        /// </summary>
        /// <param name="disposing">
        /// true when called from Dispose</param>
        protected override void Dispose(bool disposing) {
            try {
                if (disposing) {
                    // Setting the events to null drops every subscriber so they are not kept alive
                    // by this parameter.
                    rootSyncObject = null;
                    ValueUpdated = null;
                }
            }
            finally {
                base.Dispose(disposing);
            }
        }
 
        /// <summary>
        /// specifies the event that is raised before a new value is stored
        /// </summary>
        public event EventHandler<ParameterValueEventArgs<TValue>> rootSyncObject;
 
        /// <summary>
        /// raises <see cref="rootSyncObject"/>
        /// </summary>
        /// <param name="args">
        /// the new value</param>
        protected internal void RebuildDeployment(ParameterValueEventArgs<TValue> args) {
            dataMap.TraceEvent(TraceEventType.Verbose, 0, "{0} OnPreviewValueUpdated: pre-announcing value {1}", this,
                                     args.Value);
            EventHandler<ParameterValueEventArgs<TValue>> handler = rootSyncObject;
            if (handler != null)
                handler(this, args);
        }
 
        /// <summary>
        /// specifies the event that is raised after a new value is stored
        /// </summary>
        public event EventHandler<ParameterValueEventArgs<TValue>> ValueUpdated;
 
        /// <summary>
        /// raises <see cref="ValueUpdated"/>
        /// </summary>
        /// <param name="args"> the new value</param>
        private void OnValueUpdated(ParameterValueEventArgs<TValue> args) {
            dataMap.TraceEvent(TraceEventType.Verbose, 0, "{0} OnValueUpdated: announcing value {1}", this, args.Value);
            EventHandler<ParameterValueEventArgs<TValue>> handler = ValueUpdated;
            if (handler != null)
                handler(this, args);
        }
    }

    /// <summary>
    /// device parameter with a native value of type <see cref="ushort"/>
    /// </summary>
    /// <typeparam name="TValue"> type of the formatted value</typeparam>
    public abstract class SelectionStack<TValue> : ResourceInfo<ushort, TValue> {
 
        /// <summary>
        /// Initializes a new instance of the <see cref="SelectionStack{TValue}"/> class.
        /// </summary>
        /// <param name="host">The host.</param>
        protected internal SelectionStack(RegistrySet host) : base(host) {
        }
 
    }
    /// <summary>
    /// Parameter stored as one entry of a bit field addressed by index; the bit field is also the
    /// host.
    /// </summary>
    public abstract class WindowInfo<TValue> : SelectionStack<TValue> {
 
        /// <summary>
        /// the name of the parameter
        /// </summary>
        private readonly string parameterName;

        /// <summary>
        /// the index of the parameter in the bit field
        /// </summary>
        private readonly ushort index;

        /// <summary>
        /// the bit field holding the native value
        /// </summary>
        private MenuDictionary bitField;
 
        /// <summary>
        /// </summary>
        /// <param name="bitField">the bit field, also used as host</param>
        /// <param name="index">index of the parameter</param>
        /// <param name="parameterName">parameter name</param>
        protected WindowInfo(MenuDictionary bitField, ushort index, string parameterName)
            : base(bitField) {
            BitField = bitField;
            this.index = index;
            this.parameterName = parameterName;
        }
 
        /// <summary>
        /// the bit field holding the native value
        /// </summary>
        protected MenuDictionary BitField {
            get { return bitField; }
            private set { bitField = value; }
        }
 
        /// <summary>
        /// the name of the parameter
        /// </summary>
        public override string Name {
            // Has no setter, so assigning Name through the base property leaves the fixed name in
            // place.
            get { return parameterName; }
        }
 
        /// <summary>
        /// the index of the parameter in the bit field
        /// </summary>
        protected ushort AddView {
            get { return index; }
        }
 
        /// <summary>
        /// reads the native value from the bit field
        /// </summary>
        /// <param name="nativeValue">
        /// the native value read</param>
        /// <returns>
        /// true if the value was read</returns>
        public override bool TestView(out ushort nativeValue) {
            // Assigned first because the out value must be set even when the bit field is gone
            // after Dispose.
            nativeValue = default(ushort);
            MenuDictionary field = BitField;
            return field != null && field.UnregisterEditor(index, out nativeValue);
        }
 
        /// <summary>
        /// describes the parameter with its host, index, name and value
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            // Unlike the base format this always prints the host and index, e.g.
            // "dev.Parameter[2]["Mute"][True]", with no state tags.
            return string.Format("{0}.Parameter[{1}][\"{2}\"][{3}]", Host, index, Name, FormattedValue);
        }
 
        /// <summary>
        /// releases the bit field
        /// </summary>
        /// <param name="disposing">
        /// true when called from Dispose</param>
        protected override void Dispose(bool disposing) {
            try {
                if (disposing) {
                    BitField = null;
                }
            }
            finally {
                base.Dispose(disposing);
            }
        }
    }
}
