using System;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// Keeps two values: FormattedValue as shown to clients and ConfirmedFormattedValue as last
    /// reported by the host, converting between the native and formatted types.
    /// </summary>
    public abstract class MemoryEditorRegistryTree<TNative, TFormatted> : LineSiteRegistryTree, ClientConverterRegistryTree<TNative>, PRIRORA.SolraLor.Parameters.Parameter<TFormatted>.ISetsValue
    {
        protected internal MemoryEditorRegistryTree(DialogTokenRegistryTree host)
            : base(host)
        {
        }

        #region IROParameter

        public override object RebuildDomain
        {
            get { return FormattedValue; }
        }

        /// <summary>
        /// Gets the value for this object.
        /// </summary>
        /// <remarks>
        /// Use <see cref="RequestSet"/> together with <see cref="LineSiteRegistryTree.CanSetValueInHost"/> to request a change in the value
        /// wrapped by this object. 
        /// Subscribe to the <see cref="ValueUpdated"/> event to receive notification of a value change.
        /// Subscribe to the <see cref="nameCacheAndcancelInitialized"/> event to receive notification of a value change before the value is changed.
        /// Use the <see cref="CheckDataIntegrity"/> method to determine if <see cref="FormattedValue"/> contains
        /// the same value as the host parameter this object is attached to.
        /// </remarks>
        /// <seealso cref="ValueUpdated"/>
        /// <seealso cref="nameCacheAndcancelInitialized"/>
        /// <seealso cref="CheckDataIntegrity"/>
        public virtual TFormatted FormattedValue
        {
            get { return formattedValue; }
            private set { formattedValue = value; }
        }

        private TFormatted formattedValue;

        #endregion

        #region IParameter

        /// <summary>
        /// Gets the last value confirmed by the host parameter that this object is attached to.
        /// </summary>
        /// <remarks>
        /// If <see cref="ReceivedAnyConfirmedValue"/> is <see langword="true"/>, this value contains the last confirmed
        /// value for this object.
        /// </remarks>
        /// <seealso cref="ReceivedAnyConfirmedValue"/>
        /// <seealso cref="FormattedValue"/>
        public TFormatted ConfirmedFormattedValue
        {
            get { return confirmedFormattedValue; }
            private set { confirmedFormattedValue = value; }
        }

        private TFormatted confirmedFormattedValue;

        /// <summary>
        /// Gets a value indicating whether a value has been confirmed for this object.
        /// </summary>
        /// <remarks>If this value is true, the last confirmed value is in <see cref="ConfirmedFormattedValue" />.</remarks>
        /// <seealso cref="ConfirmedFormattedValue"/>
        /// <seealso cref="FormattedValue"/>
        public bool ReceivedAnyConfirmedValue
        {
            get { return receivedAnyConfirmedValue; }
            private set { receivedAnyConfirmedValue = value; }
        }

        private bool receivedAnyConfirmedValue;

        /// <summary>
        /// Internal method allowing derived class to process the value passed in without going through the formatter.
        /// </summary>
        protected virtual void JoinCommand(TFormatted value)
        {
            // Unlike ShowFormAndTestStream, this raises no preview or update events.
            TFormatted limited = DeployDirectory(value);
            this.FormattedValue = limited;
            // sets the value in the device instead of waiting for an update while connecting
            this.OrderQueue();
        }

        /// <summary>
        /// Internal method allowing derived class to process the value that is about to be return to a client.
        /// </summary>
        protected virtual TFormatted DeployDirectory(TFormatted value)
        {
            return value;
        }

        /// <summary>
        /// Sets the value wrapped by the object to the specified value.
        /// </summary>
        /// <param name="value">The value to set.</param>
        /// <returns><see langword="true"/> if change of value succeeded, <see langword="false"/> if change of value failed.</returns>
        /// <remarks>Use this method to request that the value wrapped by this object be changed.</remarks>
        public virtual bool RequestSet(TFormatted value)
        {
            // Blocked requests are checked before read-only, so the trace names the first reason
            // that applies.
            if (RequestsBlocked)
            {
                this.filterHandle.TraceEvent(TraceEventType.Verbose, 0, "{0} RequestSet({1}): requests blocked", this, value);
                return false;
            }

            if (IsReadOnly)
            {
                this.filterHandle.TraceEvent(TraceEventType.Verbose, 0, "{0} RequestSet({1}): parameter is read-only", this, value);
                return false;
            }

            ShowFormAndTestStream(value);
            return true;
        }

        /// <summary>
        /// Requests that the value wrapped by the object be changed to a given value.
        /// </summary>
        /// <param name="value">An <see cref="Object"/> representing the new value to set.</param>
        /// <returns>
        /// <see langword="true"/> if change of value is successful, <see langword="false"/> if change of value failed.</returns>
        /// <remarks>Use this method to request that the value wrapped by this object be changed.
        /// This method checks the type of the value, then calls <see cref="RequestSet"/>.</remarks>
        /// <seealso cref="RequestSet"/>
        /// <seealso cref="LineSiteRegistryTree.CanSetValueInHost"/>
        /// <seealso cref="LineSiteRegistryTree.IsReadOnly"/>
        public override bool RequestSetValue(object value)
        {
            // A null value fails the is test and returns false even when TFormatted accepts null.
            if (!(value is TFormatted))
            {
                return false;
            }

            // requests formatted value
            return RequestSet((TFormatted)value);
        }

        /// <summary>
        /// Converts a given value to the native value type and processes it.
        /// </summary>
        /// <param name="value">An <see cref="Object"/> representing the new native value.</param>
        /// <returns>
        /// <see langword="true"/> the value was as requested, <see langword="false"/> otherwise.</returns>
        public override bool ProcessNativeValue(object value)
        {
            if (!(value is TNative))
            {
                // ChangeType throws rather than returning null for values it cannot convert, such
                // as an out-of-range number or a non-convertible object, so those cases do not
                // reach the false branch.
                object converted = Convert.ChangeType(value, typeof(TNative));
                if (converted == null)
                {
                    return false;
                }
                // The result of the converted call is returned, so a refused value yields false.
                return ProcessNativeValue((TNative)converted);
            }

            return ProcessNativeValue((TNative)value);
        }

        /// <summary>
        /// Updates the value of the host parameter this object is attached to, or re-reads its value from the host.
        /// </summary>
        /// <returns>
        /// <see langword="true"/> if update succeeded or <see langword="false"/> if it failed</returns>
        /// <remarks>If the object is read-only, the method retrieves the native value and processes it; otherwise
        /// the local value is applied again.</remarks>
        /// <seealso cref="FormattedValue"/>
        protected virtual bool Navigate()
        {
            // While read-only the host is the source of truth, so its value is pulled; otherwise
            // the local value is pushed to the host again.
            if (IsReadOnly)
            {
                TNative nativeValue;
                if (!this.GetCurrentNativeValue(out nativeValue))
                {
                    return false;
                }

                return this.ProcessNativeValue(nativeValue);
            }
            else
            {
                ShowFormAndTestStream(FormattedValue);
            }

            return true;
        }

        /// <summary>
        /// Changes <see cref="FormattedValue" /> to the given value and announces the new value. The announcement
        /// raises <see cref="nameCacheAndcancelInitialized"/> before and <see cref="ValueUpdated"/> after the change.
        /// </summary>
        /// <param name="value">The new value to set.</param>
        /// <remarks>This method calls <see cref="BatchBuildDockingPaneAndTestStream"/> passing it a newly created
        /// <see cref="ParameterValueEventArgs{T}"/> object, then sets <see cref="FormattedValue"/> to the limited value
        /// and sets the value in the host.
        /// Finally, the changed value is announced by raising <see cref="ValueUpdated"/>.</remarks>
        /// <seealso cref="RequestSetValue"/>
        /// <seealso cref="FormattedValue"/>
        /// <seealso cref="ValueUpdated"/>
        protected void ShowFormAndTestStream(TFormatted value)
        {
            // The preview, the stored value, the host write and the update all use the limited
            // value, not the one passed in.
            TFormatted limited = DeployDirectory(value);
            this.filterHandle.TraceEvent(TraceEventType.Verbose, 0, "{0} ApplyFormattedValue({1}) limited to {2}", this, value, limited);

            ParameterValueEventArgs<TFormatted> e = new ParameterValueEventArgs<TFormatted>(limited);

            // Preview handlers run before FormattedValue changes, so they still see the old value.
            BatchBuildDockingPaneAndTestStream(e);

            this.FormattedValue = limited;
            // A failed host write is only traced; FormattedValue keeps the new value and
            // ValueUpdated still fires.
            if (!SetValueInHost(limited))
            {
                this.filterHandle.TraceEvent(TraceEventType.Verbose, 0, "{0} ApplyFormattedValue({1}) failed to set {2} in host", this, value, limited);
            }

            this.OnValueUpdated(e);
        }

        /// <summary>
        /// Processes a native value received from the host.
        /// </summary>
        /// <param name="nativeValue">The new native value.</param>
        /// <returns>
        /// <see langword="true"/> the value was as requested, <see langword="false"/> otherwise.</returns>
        public virtual bool ProcessNativeValue(TNative nativeValue)
        {
            // Convert native value to formatted value.
            TFormatted value;
            if (!this.ConvertNativeValueToFormattedValue(nativeValue, out value))
            {
                return false;
            }

            // Detect a change in the confirmed value and set it as the last confirmed value.
            if (!this.ReceivedAnyConfirmedValue || !this.AreConsideredEqual(value, this.ConfirmedFormattedValue))
            {
                this.ReceivedAnyConfirmedValue = true;
                this.ConfirmedFormattedValue = value;
                this.ReplaceClientAndTestStream();
            }

            // Don't blast the display unless we have to.
            if (this.AreConsideredEqual(value, this.FormattedValue))
            {
                this.filterHandle.TraceEvent(TraceEventType.Verbose, 0, "{0} ProcessNativeValue({1}): no change", this, nativeValue);
                return true;
            }

            // If this is read-only then we accept the value regardless. Otherwise the policy decides.
            if (!this.IsReadOnly)
            {
                switch (PropagationPolicy)
                {
                    case PropagationPolicy.Idle:
                        // Leaves the switch and falls through to accept the host value below.
                        break;  // do nothing 

                    case PropagationPolicy.Report:
                        this.filterHandle.TraceEvent(TraceEventType.Information, 0, "{0} ProcessNativeValue({1}): value not as requested",
                            this, nativeValue);
                        return false;

                    default:
                        // Any policy value other than Idle or Report throws, including undefined
                        // enum values.
                        throw new ArgumentOutOfRangeException();
                }
            }

            ParameterValueEventArgs<TFormatted> e = new ParameterValueEventArgs<TFormatted>(value);

            BatchBuildDockingPaneAndTestStream(e);

            this.FormattedValue = value;

            this.OnValueUpdated(e);

            this.filterHandle.TraceEvent(TraceEventType.Verbose, 0, "{0} ProcessNativeValue({1}): accepted native value", this, nativeValue);

            return true;
        }

        /// <summary>
        /// Sets the value of the host parameter this object is attached to, to the value wrapped by this object.
        /// </summary>
        /// <returns><see langword="true"/> if value change succeeded and <see langword="false"/> if value change failed.</returns>
        /// <remarks>Use this method to force setting the host parameter to the current value wrapped by this object.
        /// The value is not set while the object is read-only.
        /// <seealso cref="LineSiteRegistryTree.CanSetValueInHost"/>
        /// <seealso cref="CheckDataIntegrity"/>
        /// </remarks>
        public override bool OrderQueue()
        {
            // The short-circuit skips the host call entirely while read-only.
            return !IsReadOnly && this.SetValueInHost(this.FormattedValue);
        }
        #endregion

        /// <summary>
        /// Reads the current value from the host and returns a value indicating whether the locally stored
        /// <see cref="FormattedValue"/> contains the same value as the host parameter this object is attached to.
        /// </summary>
        /// <returns><see langword="true"/> if <see cref="FormattedValue"/> contains the host value; <see langword="false"/> otherwise.</returns>
        /// <remarks>The result of this method does not depend on the value of <see cref="LineSiteRegistryTree.CanSetValueInHost"/> or <see cref="LineSiteRegistryTree.IsReadOnly"/>
        /// properties, only on whether the host value can be retrieved and converted.</remarks>
        public override bool CheckDataIntegrity()
        {
            TNative nativeValue;
            if (!this.GetCurrentNativeValue(out nativeValue))
            {
                return false;
            }

            TFormatted value;
            if (!this.ConvertNativeValueToFormattedValue(nativeValue, out value))
            {
                return false;
            }

            // Compares with FormattedValue, not ConfirmedFormattedValue, so a pending local change
            // makes this false until the host matches.
            return this.AreConsideredEqual(value, this.FormattedValue);
        }

        /// <summary>Releases all resources used by the current <see cref="MemoryEditorRegistryTree{TNative, TFormatted}"/>.</summary>
        /// <remarks>This method should be exposed by concrete classes for adequate resource management as per
        /// CA1063.</remarks>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Handlers are dropped before the base Dispose so no announcement reaches
                    // subscribers during teardown.
                    this.nameCacheAndcancelInitialized = null;
                    this.ValueUpdated = null;

                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #region Event preview value update

        public event EventHandler<ParameterValueEventArgs<TFormatted>> nameCacheAndcancelInitialized;

        /// <summary>
        /// Raises the <see cref="nameCacheAndcancelInitialized"/> event.
        /// </summary>
        /// <param name="e">A <see cref="ParameterValueEventArgs{T}"/> object containing
        /// event data.</param>
        /// <remarks>This method is the preferred way of raising the <see cref="nameCacheAndcancelInitialized"/> event
        /// before the value wrapped by the <see cref="FormattedValue"/> property is changed.</remarks>
        protected internal void BatchBuildDockingPaneAndTestStream(ParameterValueEventArgs<TFormatted> e)
        {
            // Protected internal so derived classes and the same assembly can pre-announce a value
            // without changing it.
            this.filterHandle.TraceEvent(TraceEventType.Verbose, 0, "{0} OnPreviewValueUpdated: pre-announcing value {1}", this, e.Value);

            EventHandler<ParameterValueEventArgs<TFormatted>> handler = this.nameCacheAndcancelInitialized;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion

        #region Event ValueUpdated

        public event EventHandler<ParameterValueEventArgs<TFormatted>> ValueUpdated;

        /// <summary>
        /// Raises the <see cref="ValueUpdated"/> event.
        /// </summary>
        /// <param name="e">A <see cref="ParameterValueEventArgs{T}"/> object that contains event data.</param>
        /// <remarks>This method raises the <see cref="ValueUpdated"/> event after the value wrapped by the
        /// <see cref="FormattedValue"/> property has changed.</remarks>
        private void OnValueUpdated(ParameterValueEventArgs<TFormatted> e)
        {
            this.filterHandle.TraceEvent(TraceEventType.Verbose, 0, "{0} OnValueUpdated: announcing value {1}", this, e.Value);

            EventHandler<ParameterValueEventArgs<TFormatted>> handler = this.ValueUpdated;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Determines whether two values are considered equal.
        /// </summary>
        /// <param name="first">A value to compare with <paramref name="second"/>.</param>
        /// <param name="second">A value to compare with <paramref name="first"/>.</param>
        /// <returns><see langword="true"/> if <paramref name="first"/> and <paramref name="second"/> are considered equal;
        /// <see langword="false"/> otherwise.</returns>
        protected abstract bool AreConsideredEqual(TFormatted first, TFormatted second);
        #endregion

        #region IFormatter

        /// <summary>Attempts to convert a given value from the formatted value type to the native value type.</summary>
        /// <param name="formattedValue">The formatted value to convert.</param>
        /// <param name="nativeValue">When this method returns, contains a value that holds the result of formatted value
        /// conversion, or an undefined value on failure.</param>
        /// <returns><see langword="true"/> if conversion completed successfully, <see langword="false"/> otherwise.</returns>
        public abstract bool ConvertFormattedValueToNativeValue(TFormatted formattedValue, out TNative nativeValue);

        /// <summary>Attempts to convert a given value from the native value type to the formatted value
        /// type.</summary>
        /// <param name="nativeValue">The value to convert.</param>
        /// <param name="formattedValue">When this method returns, contains a value that holds the result of the
        /// conversion, or an undefined value on failure.</param>
        /// <returns><see langword="true"/> if conversion completed successfully, <see langword="false"/> otherwise.</returns>
        public abstract bool ConvertNativeValueToFormattedValue(TNative nativeValue, out TFormatted formattedValue);

        /// <summary>Retrieves the current value from the corresponding host parameter.</summary>
        /// <param name="nativeValue">When this method returns, contains a <typeparamref name="TNative"/> instance holding the
        /// current native value for the object, or an undefined value on failure.</param>
        /// <returns><see langword="true"/> if getting the native value succeeded; otherwise, <see langword="false"/>.</returns>
        public abstract bool GetCurrentNativeValue(out TNative nativeValue);
        #endregion

        /// <summary>
        /// Sets the value of the host parameter to the given <paramref name="formattedValue"/>.
        /// </summary>
        /// <param name="formattedValue">The formatted value to set.</param>
        /// <returns><see langword="true"/> if setting the formatted value succeeded; otherwise, <see langword="false"/>.</returns>
        protected abstract bool SetValueInHost(TFormatted formattedValue);
    }
}
