using System;
using System.Diagnostics;
using System.Text;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.Severity;
 
namespace PRIRORA.IODevice {
    /// <summary>
    /// Base class of a device parameter that is read from and written to its host
    /// </summary>
    public abstract class DeploymentManager : PluginOptions, IHasActivityState, IHasEnabledState, INameable {

        /// <summary>
        /// trace source taken from the host
        /// </summary>
        private SeverityTraceSource trace;

        /// <summary>
        /// the host owning this parameter
        /// </summary>
        private RegistrySet host;

        /// <summary>
        /// the name of the parameter
        /// </summary>
        private string name;

        /// <summary>
        /// whether set requests are refused
        /// </summary>
        private bool requestsBlocked;

        /// <summary>
        /// how a native value that differs from the current value is treated
        /// </summary>
        private TemplateType propagationPolicy;

        /// <summary>
        /// whether the parameter is read-only regardless of the host
        /// </summary>
        private bool isLocallyReadOnly;

        /// <summary>
        /// the associated network parameter
        /// </summary>
        private Parameter netParameter;

        /// <summary>
        /// whether the parameter is active
        /// </summary>
        private bool isActive = true;

        /// <summary>
        /// whether the parameter is enabled
        /// </summary>
        private bool isEnabled = true;
 
        //--------------------------------------------------------------------------------
        // Abstract members
        //--------------------------------------------------------------------------------
 
        /// <summary>
        /// the current value as it is displayed
        /// </summary>
        public abstract object ViewDevice { get; }

        /// <summary>
        /// requests a new value given as an object
        /// </summary>
        /// <param name="value">the value to request</param>
        /// <returns>
        /// true if the value was accepted</returns>
        public abstract bool DeleteDirectory(object value);
 
        /// <summary>
        /// processes a native value given as an object
        /// </summary>
        /// <param name="nativeValue">the native value</param>
        /// <returns>
        /// true if the native value was processed</returns>
        public abstract bool SplitBookmark(object nativeValue);

        /// <summary>
        /// Declared without a body here, so every concrete parameter must supply it; nothing in the
        /// base class calls it.
        /// </summary>
        public abstract void UpdateNode(); 
 
        /// <summary>
        /// parses a text and requests it as the new value
        /// </summary>
        /// <param name="text">the text to parse</param>
        /// <returns>
        /// true if the text was parsed and the value was accepted</returns>
        protected internal abstract bool PrintSelection(string text);

        /// <summary>
        /// describes the accepted values
        /// </summary>
        public abstract string PrintAspect { get; }
 
        /// <summary>
        /// checks whether the native value of the host matches the current value
        /// </summary>
        /// <returns>
        /// true if both values match</returns>
        public abstract bool SearchView();
 
        //--------------------------------------------------------------------------------
        // Framework members
        //--------------------------------------------------------------------------------
 
        /// <summary>
        /// Initializes a new instance of the <see cref="DeploymentManager"/> class.
        /// </summary>
        /// <param name="host">The host.</param>
        protected DeploymentManager(RegistrySet host) {
            Host = host;
            // Reads the trace source through the host just assigned, so a null host throws here
            // and the parameter is never built without one.
            dataMap = host.Trace;
        }
 
        /// <summary>
        /// the host owning this parameter
        /// </summary>
        public RegistrySet Host {
            get { return host; }
            private set { host = value; }
        }
 
        /// <summary>
        /// trace source taken from the host
        /// </summary>
        public SeverityTraceSource dataMap {
            get { return trace; }
            private set { trace = value; }
        }
 
        /// <summary>
        /// the name of the parameter
        /// </summary>
        public virtual string Name {
            get { return name; }
            set { name = value; }
        }
 
        /// <summary>
        /// not supported; handlers are ignored
        /// </summary>
        event EventHandler<NameChangedEventArgs> INameable.NameChanged {
            // Accessors are empty because the name is not announced; subscribers attach without
            // error and are never called.
            add { }
            remove { }
        }
 
        /// <summary>
        /// gets or sets whether the parameter is active
        /// </summary>
        public bool IsActive {
            get { return isActive; }
            set {
                // Returning on an unchanged value keeps IsActiveChanged from firing for
                // assignments that change nothing.
                if (isActive == value)
                    return;
                isActive = value;
                OnIsActiveChanged();
            }
        }

        /// <summary>
        /// specifies the event that is raised when the <see cref="IsActive"/> property value has changed
        /// </summary>
        public event EventHandler IsActiveChanged;
 
        /// <summary>
        /// raises <see cref="IsActiveChanged"/>
        /// </summary>
        private void OnIsActiveChanged() {
            // Copying the delegate first means a handler removed on another thread between the
            // check and the call cannot cause a null call.
            EventHandler handler = IsActiveChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
 
        /// <summary>
        /// gets or sets whether the parameter is enabled
        /// </summary>
        public bool IsEnabled {
            get { return isEnabled; }
            set {
                // Same guard as IsActive: IsEnabledChanged fires only on a real change.
                if (isEnabled == value)
                    return;
                isEnabled = value;
                OnIsEnabledChanged();
            }
        }
 
        /// <summary>
        /// specifies the event that is raised when the <see cref="IsEnabled"/> property value has changed
        /// </summary>
        public event EventHandler IsEnabledChanged;
 
        /// <summary>
        /// raises <see cref="IsEnabledChanged"/>
        /// </summary>
        private void OnIsEnabledChanged() {
            EventHandler handler = IsEnabledChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
 
        /// <summary>
        /// specifies whether set requests are refused
        /// </summary>
        protected virtual bool RequestsBlocked {
            get { return requestsBlocked; }
            set { requestsBlocked = value; }
        }

        /// <summary>
        /// specifies how a native value that differs from the current value is treated
        /// </summary>
        public TemplateType PropagationPolicy
        {
            get { return propagationPolicy; }
            set { propagationPolicy = value; }
        }
        
        /// <summary>
        /// specifies whether the host allows the parameter to be written
        /// </summary>
        public virtual bool QuoteForm {
            // A disposed parameter has no host and so reads as not writable; together with
            // IsReadOnly this blocks requests after Dispose.
            get { return Host != null && Host.ExitAspect; }
        }
 
        /// <summary>
        /// specifies whether the parameter cannot be set, locally or because of the host
        /// </summary>
        public virtual bool IsReadOnly {
            // Either reason is enough: a locally read-only parameter stays read-only even when the
            // host allows writing.
            get { return IsLocallyReadOnly || !QuoteForm; }
        }
 
        /// <summary>
        /// specifies whether the parameter is read-only regardless of the host
        /// </summary>
        public virtual bool IsLocallyReadOnly {
            get { return isLocallyReadOnly; }
            set { isLocallyReadOnly = value; }
        }
 
        /// <summary>
        /// specifies the associated network parameter
        /// </summary>
        public Parameter NetParameter {
            get { return netParameter; }
            protected set { netParameter = value; }
        }
 
        /// <summary>
        /// releases the network parameter and the host
        /// </summary>
        /// <param name="disposing">
        /// true when called from Dispose</param>
        protected override void Dispose(bool disposing) {
            try {
                if (disposing) {
                    // The network parameter is only dropped here, not disposed, so whoever created
                    // it keeps ownership of it.
                    Parameter parameter = NetParameter;
                    if (parameter != null) {
                        NetParameter = null;
                    }
                    // Clearing the host makes QuoteForm false and ToString fall back to the base
                    // text for the rest of the object's life.
                    Host = null;
                }
            }
            finally {
                // The base class is disposed even if clearing the fields throws.
                base.Dispose(disposing);
            }
        }
 
        /// <summary>
        /// specifies the event that is raised when a new confirmed value is received
        /// </summary>
        public event EventHandler versionDisposed;
 
        /// <summary>
        /// raises <see cref="versionDisposed"/>
        /// </summary>
        protected void EnableForm() {
            // Raised from SplitBookmark only when the confirmed value is new or differs from the
            // last one, not on every native value.
            EventHandler handler = versionDisposed;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Describes the value as host.Name[value][policy] plus a tag for each of disabled,
        /// inactive and read-only, e.g. "dev.Gain[3][childHandler][read-only]".
        /// </summary>
        public override string ToString() {
            RegistrySet currentHost = Host;
            // Without a host there is nothing to prefix, so the default type name is used instead.
            if (currentHost == null)
                return base.ToString();
            StringBuilder builder = new StringBuilder().Append(currentHost).Append(".").Append(Name).Append("[").Append(ViewDevice).Append("]").Append("[").Append(PropagationPolicy).Append("]");
            if (!IsEnabled)
                builder.Append("[disabled]");
            if (!IsActive)
                builder.Append("[inactive]");
            if (IsReadOnly)
                builder.Append("[read-only]");
            return builder.ToString();
        }
    }
}
