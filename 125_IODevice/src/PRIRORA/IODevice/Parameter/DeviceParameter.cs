/*
 * Holds the state that every device parameter shares, whatever its value type: the host and its
 * trace source, active and enabled flags with change events, a list of read-only tokens, the
 * propagation policy and the attached network parameter. Read-only status combines tokens added
 * through UpdateReadOnly with whether the host can be written. When read-only, the parameter also
 * reports the Enforce propagation policy. Reading, processing and setting values are left
 * abstract. Derived classes raise the value events through the protected On methods. Dispose
 * clears the tokens, the network parameter, every event's subscribers and the host before
 * disposing the base object.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.Parameter
{
    /// <summary>
    /// Implementation of IDeviceParameter containing behaviour common to all parameters which
    /// is independent of the type of the parameter's value.
    /// </summary>
    public abstract class DeviceParameter : HardwareObject,
                                            IHasActivityState,
                                            IHasEnabledState,
                                            INameable,
                                            IHasColour
    {
        #region PER-OBJECT STATIC

        /// <summary>
        /// Pairs a caller-supplied token object with whether it still counts while a reset is in
        /// progress (see IsLocallyReadOnly).
        /// </summary>
        private class ReadOnlyToken
        {
            private readonly object m_token;
            private readonly bool m_appliedDuringReset;

            internal ReadOnlyToken(object token, bool appliedDuringReset)
            {
                m_token = token;
                m_appliedDuringReset = appliedDuringReset;
            }

            internal object Token => m_token;

            internal bool AppliedDuringReset => m_appliedDuringReset;
        }

        #endregion

        #region FIELDS

        private readonly SeverityTraceSource m_trace;

        #endregion

        #region C'TOR

        /// <summary>
        /// The host and its trace source must both be non-null. The trace is cached separately, so
        /// Trace still works after Dispose has set Host to null.
        /// </summary>
        protected DeviceParameter(IHostsDeviceParameters host)
        {
            PriroraAssert.Assert(host   != null, "host is null");
            PriroraAssert.Assert(host.Trace != null, "host.Trace is null");

            m_trace = host.Trace;

            Host = host;
        }

        #endregion

        #region PUBLIC PROPERTIES

        #region BACK-EDGE

        public IHostsDeviceParameters Host { get; private set; }

        public SeverityTraceSource Trace
        {
            get
            {
                PriroraAssert.Assert(m_trace != null);

                return m_trace;
            }
        }

        #endregion

        #region ABSTRACT, OVERRIDEN OR IMPLEMENTED BY DERIVED CLASSES

        public abstract object Value { get; }

        #endregion

        #region INameable

        /// <summary>
        /// Parameter name, e.g. "invert", "gain", etc.
        /// </summary>
        public virtual string Name { get; set; }

        /// <summary>
        /// Subscriptions are accepted and thrown away, so this event is never raised, even if Name
        /// is set.
        /// </summary>
        event EventHandler<NameChangedEventArgs> INameable.NameChanged
        {
            add { }
            remove { }
        }

        #endregion

        #region IsSnapshottable

        private bool m_isSnapshottable;

        public bool IsSnapshottable
        {
            get => m_isSnapshottable;
            set => m_isSnapshottable = value;
        }

        #endregion

        #region Colour

        private LedColourType m_colour;

        public LedColourType Colour
        {
            get => m_colour;
            set => m_colour = value;
        }

        #endregion

        #region IsActive

        /// <summary>
        /// Parameters start active and enabled. Each setter raises its event only when the value
        /// actually changes.
        /// </summary>
        private bool m_isActive = true;

        /// <summary>
        /// Whether or not a parameter's value is obtained from the device.
        /// </summary>
        public bool IsActive
        {
            get => m_isActive;

            set
            {
                if (m_isActive == value)
                    return;

                m_isActive = value;

                OnIsActiveChanged();
            }
        }

        public event EventHandler IsActiveChanged;

        private void OnIsActiveChanged()
        {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region IsEnabled

        private bool m_isEnabled = true;

        public bool IsEnabled
        {
            get => m_isEnabled;
            set
            {
                if (m_isEnabled == value)
                    return;

                m_isEnabled = value;

                OnIsEnabledChanged();
            }
        }

        public event EventHandler IsEnabledChanged;

        private void OnIsEnabledChanged()
        {
            IsEnabledChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region RequestsBlocked

        private bool m_requestsBlocked;

        /// <summary>
        /// Blocks the user from updating the parameter value.
        /// </summary>
        protected virtual bool RequestsBlocked
        {
            get => m_requestsBlocked;
            set => m_requestsBlocked = value;
        }

        private PropagationPolicy m_propagationPolicy;

        /// <summary>
        /// Specifies what should happen when the value of this parameter on a grouping changes.
        /// </summary>
        public PropagationPolicy PropagationPolicy
        {
            // Any read-only state, whether from a token or from an unwritable host, reports
            // Enforce regardless of the stored policy. The stored value comes back once the
            // parameter is writable again.
            get => IsReadOnly ? PropagationPolicy.Enforce : m_propagationPolicy;

            set => m_propagationPolicy = value;
        }

        private bool m_stateOwnershipIsSuspendedForOneUpdate;

        /// <summary>
        /// Only the public method below sets this flag to true. Clearing it is left to derived
        /// classes through the protected setter.
        /// </summary>
        public bool StateOwnershipIsSuspendedForOneUpdate
        {
            get => m_stateOwnershipIsSuspendedForOneUpdate;
            protected set => m_stateOwnershipIsSuspendedForOneUpdate = value;
        }

        public void SuspendStateOwnershipForOneUpdate()
        {
            m_stateOwnershipIsSuspendedForOneUpdate = true;
        }

        #endregion

        /// <summary>
        /// Comparing with true makes a null Host, as after Dispose, give false.
        /// </summary>
        public virtual bool CanSetValueInHost => Host?.CanBeWrittenTo == true;

        #region IsReadOnly

        /// <summary>
        /// Tokens are checked with isResetting false, so every token counts here, and a host that
        /// cannot be written makes the parameter read-only even with no tokens.
        /// </summary>
        public virtual bool IsReadOnly => IsLocallyReadOnly(false) || !CanSetValueInHost;

        public event EventHandler IsReadOnlyChanged;

        private void OnIsReadOnlyChanged()
        {
            IsReadOnlyChanged?.Invoke(this, EventArgs.Empty);
        }

        private readonly List<ReadOnlyToken> m_readOnlyTokens = new List<ReadOnlyToken>(2);

        /// <summary>
        /// With no tokens the result is always false. Outside a reset, any token makes it true.
        /// During a reset, only tokens added with appliedDuringReset true count. For example, a
        /// single token added with appliedDuringReset false gives true for IsLocallyReadOnly(false)
        /// and false for IsLocallyReadOnly(true).
        /// </summary>
        public bool IsLocallyReadOnly(bool isResetting)
        {
            lock (m_readOnlyTokens)
            {
                if (m_readOnlyTokens.Count == 0)
                    return false;

                return !isResetting
                       ||
                       m_readOnlyTokens.Any(token => token.AppliedDuringReset);
            }
        }

        /// <summary>
        /// Adds the token when state is true and removes it when state is false, comparing tokens
        /// with Equals. The result is false only when nothing was done: adding a token already
        /// held, or removing one not held. The result is true even when IsReadOnly does not change.
        /// </summary>
        public bool UpdateReadOnly(object token, bool state, bool appliedDuringReset = true)
        {
            PriroraAssert.Assert(token != null);

            bool changed;

            lock (m_readOnlyTokens)
            {
                // IsReadOnly is taken before and after the change, inside the same lock, so only a
                // real flip of the combined state raises IsReadOnlyChanged. The nested lock taken
                // by IsLocallyReadOnly is re-entrant on the same thread.
                bool was = IsReadOnly;

                if (state)
                {
                    if (m_readOnlyTokens.Select(t => t.Token)
                                        .Contains(token))
                        return false;

                    m_readOnlyTokens.Add(new ReadOnlyToken(token, appliedDuringReset));
                }
                else
                {
                    if (!m_readOnlyTokens.Select(t => t.Token)
                                         .Contains(token))
                        return false;

                    // Removes the first entry whose token equals the argument, matching the
                    // Contains check above.
                    m_readOnlyTokens.Remove(m_readOnlyTokens.FirstOrDefault(t => t.Token.Equals(token)));
                }

                changed = (was != IsReadOnly);
            }

            // The event is raised after the lock is released, so handlers run without holding it.
            if (changed)
                OnIsReadOnlyChanged();

            return true;
        }

        public string ReadOnlyTokensDebugString
        {
            get
            {
                ReadOnlyCollection<ReadOnlyToken> tokens;

                // A copy of the list is taken under the lock, so the formatting below
                // runs unlocked.
                lock (m_readOnlyTokens)
                    tokens = new List<ReadOnlyToken>(m_readOnlyTokens).AsReadOnly();

                // Aggregate throws on an empty sequence, so the empty case is answered before it.
                if (tokens.Count == 0)
                    return "NONE";

                // Joins the tokens' ToString results with ';', for example "A;B" for two tokens.
                return tokens.Select(t => t.Token.ToString())
                             .Aggregate((s, t) => s + ";" + t);
            }
        }

        #endregion

        #endregion

        #region ABSTRACT

        public abstract bool RefreshNativeValue();

        /// <summary>
        /// Treats the value as one that did not come from a bulk status.
        /// </summary>
        public virtual bool ProcessNativeValue(object nativeValue)
        {
            return ProcessNativeValue(nativeValue, false);
        }

        public abstract bool RequestSetValue(object value);

        public abstract bool RequestResetValue();

        public abstract bool ProcessNativeValue(object nativeValue, bool isValueFromBulkStatus);

        #endregion

        #region NET PARAMETER AND VALUE SETTING

        public abstract void BuildNetParameter();

        protected internal abstract bool SetValue(string paramValue);

        #endregion

        #region ACCEPTED VALUES

        public abstract string AcceptedValues { get; }

        #endregion

        #region CHECK

        public abstract bool CheckDataIntegrity();

        #endregion

        #region NET API

        private PRIRORA.SolraLor.Parameters.Parameter m_parameter;

        /// <summary>
        /// The setter stamps the host's Family onto each non-null parameter assigned, so it needs a
        /// live Host. Assigning null skips that step.
        /// </summary>
        public PRIRORA.SolraLor.Parameters.Parameter NetParameter
        {
            get => m_parameter;
            protected set
            {
                m_parameter = value;

                if (m_parameter != null)
                    m_parameter.Family = Host.Family;
            }
        }

        #endregion

        #region IDispose

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Clearing the tokens takes the same lock that UpdateReadOnly and
                    // IsLocallyReadOnly use.
                    lock (m_readOnlyTokens)
                        m_readOnlyTokens.Clear();

                    if (NetParameter != null)
                        NetParameter = null;

                    // Removes every subscriber from all five events, so this object no longer
                    // keeps their handlers alive.
                    IsReadOnlyChanged    =
                    IsActiveChanged      =
                    IsEnabledChanged     =
                    ConfirmedValueUpdated =
                    FormattedValueUpdated = null;

                    // Host is cleared last, after NetParameter, because the NetParameter setter
                    // reads Host for non-null values.
                    Host = null;
                }
            }
            finally
            {
                // In the finally block, so the base object is disposed even if clearing the fields
                // throws.
                base.Dispose(disposing);
            }
        }

        #region ConfirmedValueChanged

        public event EventHandler ConfirmedValueUpdated;

        protected void OnConfirmedValueUpdated()
        {
            ConfirmedValueUpdated?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region ValueUpdated

        public event EventHandler FormattedValueUpdated;

        protected virtual void OnFormattedValueUpdated()
        {
            FormattedValueUpdated?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region OBJECT

        public override string ToString()
        {
            IHostsDeviceParameters host = Host;

            // After Dispose, Host is null and the plain base text is returned.
            if (host == null)
                return base.ToString();

            // Produces text such as host.invert[True][Enforce][read-only]. The disabled, inactive
            // and read-only markers are appended only when they apply.
            var stringBuilder = new StringBuilder().Append(host)
                                                   .Append(".")
                                                   .Append(Name)
                                                   .Append("[")
                                                   .Append(Value)
                                                   .Append("]")
                                                   .Append("[")
                                                   .Append(PropagationPolicy)
                                                   .Append("]");

            if (!IsEnabled)
                stringBuilder.Append("[disabled]");

            if (!IsActive)
                stringBuilder.Append("[inactive]");

            if (IsReadOnly)
                stringBuilder.Append("[read-only]");

            return stringBuilder.ToString();
        }

        #endregion

        #endregion
    }
}
