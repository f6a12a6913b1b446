/*
 * Non-generic base for device parameters. It holds the host, the trace source, the name, enabled
 * and active flags with change events, request blocking, the propagation policy and the read-only
 * rules, and it declares the object-typed operations that generic subclasses implement. IsReadOnly
 * combines a local flag with the host's JoinVector. Dispose drops the references to NetParameter
 * and Host, which also makes the parameter report read-only afterwards.
 */
using System;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.Severity;

namespace PRIRORA.IODevice
{
    public abstract class ServerEditor : ActivatorQueue, INameable, IHasEnabledState, IHasActivityState
    {
        /// <summary>
        /// The current value as an object; DiskScope returns FormattedValue.
        /// </summary>
        public abstract object ChangeNetwork { get; }
        public abstract bool TestPane(object value);
        public abstract bool BuildMenuItem(object nativeValue);
        public abstract void ResolveView();
        /// <summary>
        /// Parses command text and requests the set; MenuItemResolver calls it for the value
        /// argument.
        /// </summary>
        protected internal abstract bool QuoteComponent(string text);
        public abstract string OrderEditor { get; }
        public abstract bool AddEditor();

        SeverityTraceSource trace;
        bool isActive = true;
        bool isEnabled = true;

        /// <summary>
        /// The host must not be null, because its Trace is read here.
        /// </summary>
        protected ServerEditor(EmulatorQueue host)
        {
            Host = host;
            cancelCount = host.Trace;
        }
        public EmulatorQueue Host { get; private set; }

        public SeverityTraceSource cancelCount
        {
            get { return trace; }
            private set { trace = value; }
        }

        #region Name

        string name;
        public virtual string Name
        {
            get { return name; }
            set { name = value; }
        }
        /// <summary>
        /// Subscriptions are ignored and the event is never raised, even when Name changes.
        /// </summary>
        event EventHandler<NameChangedEventArgs> INameable.NameChanged
        {
            add { }
            remove { }
        }
        #endregion


        #region Active State

        /// <summary>
        /// The change event fires only when the value actually differs.
        /// </summary>
        public bool IsActive
        {
            get { return isActive; }
            set
            {
                if (isActive == value) return;
                isActive = value;
                OnIsActiveChanged();
            }
        }
        public event EventHandler IsActiveChanged;

        void OnIsActiveChanged()
        {
            var status = IsActiveChanged;
            if (status != null)
                status(this, EventArgs.Empty);
        }

        #endregion

        #region enabled state

        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                OnIsEnabledChanged();
            }
        }
        public event EventHandler IsEnabledChanged;

        void OnIsEnabledChanged()
        {
            var status = IsEnabledChanged;
            if (status != null)
                status(this, EventArgs.Empty);
        }

        #endregion

        bool requestsBlocked;
        /// <summary>
        /// When true, DiskScope.RequestSet refuses every request.
        /// </summary>
        protected virtual bool RequestsBlocked
        {
            get { return requestsBlocked; }
            set { requestsBlocked = value; }
        }


        ContextSettings propagationPolicy;
        /// <summary>
        /// Decides in DiskScope.BuildMenuItem whether a writable parameter accepts a device value
        /// that differs from the requested one.
        /// </summary>
        public ContextSettings PropagationPolicy
        {
            get { return propagationPolicy; }
            set { propagationPolicy = value; }
        }

        /// <summary>
        /// Returns false once Host is null, for example after disposal.
        /// </summary>
        public virtual bool ChangeStub
        {
            get
            {
                var host = Host;
                return host != null && host.JoinVector;
            }
        }

        /// <summary>
        /// Read-only when either flagged locally or not permitted by the host, so clearing
        /// IsLocallyReadOnly alone does not make a parameter writable.
        /// </summary>
        public virtual bool IsReadOnly
        {
            get { return IsLocallyReadOnly || !ChangeStub; }
        }

        bool isLocallyReadOnly;
        public virtual bool IsLocallyReadOnly
        {
            get { return isLocallyReadOnly; }
            set { isLocallyReadOnly = value; }
        }

        Parameter netParameter;
        public Parameter NetParameter
        {
            get { return netParameter; }
            protected set { netParameter = value; }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    var parameter = NetParameter;
                    if (parameter != null)
                    {
                        NetParameter = null;
                    }
                    var host = Host;
                    if (host != null)
                    {
                        Host = null;
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Raised through DeployClient, which DiskScope calls whenever it records a new confirmed
        /// device value.
        /// </summary>
        public event EventHandler activeUrl;

        protected void DeployClient()
        {
            var handler = activeUrl;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        public override string ToString()
        {
            var host = Host;
            if (host == null) return base.ToString();

            // Produces text such as host.name[value][policy], followed by [disabled], [inactive]
            // or [read-only] for each flag that applies.
            var builder = new System.Text.StringBuilder().Append(host).Append(".").Append(Name).Append("[").Append(ChangeNetwork).Append("]").Append("[").Append(PropagationPolicy).Append("]");
            if (!IsEnabled)
            {
                builder.Append("[disabled]");
            }
            if (!IsActive)
            {
                builder.Append("[inactive]");
            }
            if (IsReadOnly)
            {
                builder.Append("[read-only]");
            }

            return builder.ToString();
        }
    }
}
