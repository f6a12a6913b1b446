namespace GraphicsAssigner
{
    using System;
    using System.Diagnostics;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Represents a NetworkFunction that provides a simple variable that can be
    /// used as a type-safe alternative to a NetworkFunction, while still being
    /// assigned by one.
    /// <para>
    /// NetworkFunctions have one method to set their value, and another one to display it, which is confusing.
    /// To provide a simple type-safe generic way to get/set the value of a NetworkFunction (from any part of the code,
    /// not just a plugin), this class is used. Just use <see cref="QuoteSymbol"/> to read the value, or set it.
    /// This class is not dependent on the plugin architecture.
    /// </para>
    /// Worth noting is that this class also allows variables to be stored per pane, which the existing GA variables provided
    /// by the ControlLayer do not.
    /// <para>
    /// <see cref="ToolbarOptionsRegistryTree{T}" /> event is called on any value change.
    /// </para>
    /// </summary>
    /// <typeparam name="Tvalue">The type of value to store in the assigner variable.</typeparam>
    public class MenuContextRegistryTree<Tvalue> : ResourceListRegistryTree
    {
        /// <summary>
        /// Called when the assigner variable's value changes.
        /// </summary>
        private ToolbarOptionsRegistryTree<Tvalue> onValueChanged;

        /// <summary>This assigner variables name.</summary>
        private readonly string name;

        /// <summary>
        /// Used if variable is an ordinary assigner variable.
        /// </summary>
        private readonly AddinResolverRegistryTree<Tvalue> function;

        /// <summary>
        /// Used if variable is a local variable on a pane.
        /// </summary>
        private readonly AutoEventAssignerControl control;

        /// <summary>
        /// Object to use for locking all read/write access to the
        /// assigner variable's value.
        /// </summary>
        private readonly object valueLock = new object();

        /// <summary>The actual value of this assigner variable.</summary>
        private Tvalue currentValue;

        /// <summary>True if the variable was set.</summary>
        private bool valueSet;

        /// <summary>
        /// Initializes a new instance of the <see cref="MenuContextRegistryTree{Tvalue}"/> class.
        /// </summary>
        /// <param name="name">The assigner variable's name.</param>
        /// <param name="location">If not local, the variable is assigned through a control at this location.</param>
        public MenuContextRegistryTree(string name, AssignerFunctionLocation location)
        {
            this.name = name;
            // The shared function or the remote assignment uses this suffixed name, while
            // namedFunctions is keyed by the plain name.
            string variableName = name + "_Function";
            // Local variables share one function per name, so every pane creating the same name
            // sees the same value.
            if (location == AssignerFunctionLocation.Local)
            {
                // The first instance for a name creates the function; later instances reuse it.
                if (!namedFunctions.ContainsKey(name))
                {
                    AddinResolverRegistryTree<Tvalue> variable = new AddinResolverRegistryTree<Tvalue>(variableName, 0, AssignerRegularity.LocalMaster, 0);
                    namedFunctions.Add(name, variable);
                }

                // The cast gives null when an earlier instance registered the same name with a
                // different Tvalue, and this variable is then left unconnected.
                this.function = namedFunctions[name] as AddinResolverRegistryTree<Tvalue>;
                if (this.function != null)
                {
                    this.function.ValueReceived += this.SetValue;
                    // Picks up a value already shown by the shared function, so a late-created
                    // instance starts with it instead of default(Tvalue).
                    GenericValueEventArgs value = this.function.LastDisplayedValue as GenericValueEventArgs;
                    if (value != null)
                    {
                        this.currentValue = (Tvalue)value.Value;
                    }
                }
            }
            else
            {
                // Non-local variables get their own control, assigned by name to the function at
                // the given location.
                this.control = new AutoEventAssignerControl(name + "_Control", AssignerRegularity.Local);
                this.control.DisplayChanged += this.ControlDisplayChanged;
                this.control.PrepareChanged += this.ControlPrepareChanged;
                Assigner.TheAssigner.AssignByName(this.control, variableName, AssignerRegularity.LocalMaster, 0, 0, location);
            }

            // Registered for the diagnostics listing in every case, including when the function
            // cast failed.
            AddVariable(this);
        }

        /// <summary>
        /// Event called when the assigner variable's value changes.
        /// <para>
        /// Do not register for this event before subscribing to the assigner variable, otherwise events might be missed.
        /// </para>
        /// </summary>
        public event ToolbarOptionsRegistryTree<Tvalue> childUrl
        {
            // Same lock-free compare-and-retry pattern as in AddinResolverRegistryTree, so
            // concurrent subscribers are not lost.
            add
            {
                ToolbarOptionsRegistryTree<Tvalue> onValueChangedOld;
                do
                {
                    onValueChangedOld = this.onValueChanged;
                    ToolbarOptionsRegistryTree<Tvalue> onValueChangedNew = (ToolbarOptionsRegistryTree<Tvalue>)Delegate.Combine(onValueChangedOld, value);
                    if (System.Threading.Interlocked.CompareExchange(ref this.onValueChanged, onValueChangedNew, onValueChangedOld) == onValueChangedOld)
                    {
                        break;
                    }
                }
                while (true);
            }

            remove
            {
                ToolbarOptionsRegistryTree<Tvalue> onValueChangedOld;
                do
                {
                    onValueChangedOld = this.onValueChanged;
                    ToolbarOptionsRegistryTree<Tvalue> onValueChangedNew = (ToolbarOptionsRegistryTree<Tvalue>)Delegate.Remove(onValueChangedOld, value);
                    if (System.Threading.Interlocked.CompareExchange(ref this.onValueChanged, onValueChangedNew, onValueChangedOld) == onValueChangedOld)
                    {
                        break;
                    }
                }
                while (true);
            }
        }

        /// <summary>
        /// Writes this assigner variable's diagnostics to the console.
        /// </summary>
        /// <param name="indent">Indentation to put before diagnostics.</param>
        protected override void ShowDiagnostics(string indent)
        {
            Console.WriteLine("{0}Name:\"{1}\"", indent, this.name);
            Console.WriteLine("{0}Value:{1}", indent, this.currentValue);
            // Prints whether QuoteSymbol was assigned locally; values taken over through SetValue
            // do not set it.
            Console.WriteLine("{0}Vaule Set:{1}", indent, this.valueSet);
            if (this.function != null)
            {
                Console.WriteLine("{0}Function:", indent);
                this.function.Show(indent + "    ");
            }

            if (this.control != null)
            {
                Console.WriteLine("{0}Control:", indent);
                this.control.Show(indent + "    ");
            }
        }

        /// <summary>
        /// Gets or sets the value contained in this assigner variable.
        /// </summary>
        public Tvalue QuoteSymbol
        {
            get
            {
                // The lock guards only the read; the trace call runs under the lock too, so the
                // logged value matches the returned one.
                lock (this.valueLock)
                {
                    ResourceListRegistryTree.VariableTrace.TraceEvent(TraceEventType.Information, 0, "AssignerVariable \"{0}\" returning {1}", this.name, this.currentValue);
                    return this.currentValue;
                }
            }

            set
            {
                // Value and flag are written together so ControlPrepareChanged never sees the flag
                // without the value.
                lock (this.valueLock)
                {
                    this.currentValue = value;
                    this.valueSet = true;
                }

                // Sending happens outside the lock so a display callback that reads QuoteSymbol
                // cannot deadlock on valueLock.
                if (this.function != null)
                {
                    this.function.SendToDisplays(new GenericValueEventArgs(value));
                }
                else if (this.control != null)
                {
                    // For a control-backed variable, the value reaches other holders only through
                    // the assigner; currentValue here is already updated.
                    this.control.Send(new GenericValueEventArgs(value));
                }
            }
        }

        /// <summary>
        /// Sends the value again, if it was set, whenever the control is prepared.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event args.</param>
        private void ControlPrepareChanged(object sender, PrepareEventArgs e)
        {
            bool variableIsSet;
            // Only a value assigned through QuoteSymbol is resent; one merely received from the
            // control is not pushed back.
            lock (this.valueLock)
            {
                variableIsSet = this.valueSet;
            }

            if (variableIsSet)
            {
                // Resent on a worker task rather than inside the prepare callback; errors there
                // are caught and traced in SendValueInBackground.
                System.Threading.Tasks.Task.Factory.StartNew(this.SendValueInBackground);
            }
        }

        /// <summary>
        /// Sends the current value through the control.
        /// </summary>
        private void SendValue()
        {
            // Reads through QuoteSymbol, so the value sent is the latest one at send time, not the
            // one present when preparation fired.
            this.control.Send(new GenericValueEventArgs(this.QuoteSymbol));
        }

        /// <summary>
        /// Takes over values displayed on the control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event arguments.</param>
        private void ControlDisplayChanged(object sender, ValueEventArgs e)
        {
            GenericValueEventArgs value = e as GenericValueEventArgs;
            if (value != null)
            {
                // The cast throws if the control delivers a value of another type.
                this.SetValue((Tvalue)value.Value);
            }
        }

        /// <summary>
        /// Called when this assigner variable's value is changed via its function or control.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        private void SetValue(Tvalue newValue)
        {
            // valueSet stays unchanged: an incoming value is not one this instance must resend on
            // prepare.
            lock (this.valueLock)
            {
                this.currentValue = newValue;
            }

            ResourceListRegistryTree.VariableTrace.TraceEvent(TraceEventType.Information, 0, "AssignerVariable \"{0}\" SetValue called with {1}", this.name, newValue);
            // The field is read once into a local copy, so a handler removed concurrently between
            // check and call cannot leave it null.
            ToolbarOptionsRegistryTree<Tvalue> handler = this.onValueChanged;
            if (handler != null)
            {
                ResourceListRegistryTree.VariableTrace.TraceEvent(TraceEventType.Information, 0, "    - and calling onvlauechanged...");
                // Handlers run on whatever thread delivered the value, outside valueLock.
                handler.Invoke(this.name, newValue);
            }
        }

        /// <summary>
        /// Sends the current value from a background task.
        /// </summary>
        private void SendValueInBackground()
        {
            try
            {
                // Paired with DisconnectDialog in finally, so the call always completes even when
                // SendValue throws.
                Utils.StoreEventArgsStubLoader.SplitStore("AssignerVariable.SendValue");
                this.SendValue();
            }
            catch (Exception exception)
            {
                // Exceptions are logged rather than rethrown, since nothing observes this task.
                ResourceListRegistryTree.VariableTrace.TraceEvent(TraceEventType.Error, 0, "ControlPrepareChanged: {0}", exception);
            }
            finally
            {
                Utils.StoreEventArgsStubLoader.DisconnectDialog();
            }
        }
    }
}
