namespace GraphicsAssigner
{
    using System;
    using System.Diagnostics;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    /// <summary>
    /// A class to generically allow variables to be sent across the GraphicsAssigner.
    /// </summary>
    /// <typeparam name="TValueType">
    /// The type of variable to send.
    /// </typeparam>
    public class AssemblySettingsServerLayout<TValueType> : ComponentStreamServerLayout
    {
        /// <summary>
        /// Holds the name of this variable.
        /// </summary>
        private readonly string variableName;

        /// <summary>
        /// Holds the value of this variable.
        /// </summary>
        private TValueType currentValue;

        /// <summary>
        /// Holds the function when this variable is in function mode.
        /// </summary>
        private readonly TreeNodeServiceServerLayout<TValueType> variableFunction;

        /// <summary>
        /// Holds the control when this variable is in control mode.
        /// </summary>
        private readonly AutoEventAssignerControl variableControl;

        /// <summary>
        /// Initializes a new instance of the AssemblySettingsServerLayout class.
        /// </summary>
        /// <param name="name">
        /// The name of the variable. Will be used for
        /// initialization.
        /// </param>
        /// <param name="mode">
        /// If we should have this object in function mode or in control mode.
        /// <para />
        /// Function mode uses reduced bandwidth, but works only with other
        /// AssignerVariable objects that are set to be in FUNCTION MODE. You should
        /// not mix AssignerVariable objects of different modes and expect
        /// communication to occur.
        /// </param>
        public AssemblySettingsServerLayout(string name, AssignerFunctionLocation mode)
        {
            // In function mode the function is keyed by name, while the network name is given the
            // "_Function" suffix. Control mode connects to that same suffixed name.
            variableName = name;
            string functionName = name + "_Function";
            if (mode == AssignerFunctionLocation.Function)
            {
                // The first variable with a given name creates the shared function. Later
                // variables with that name reuse it, so one network function serves all of them.
                if (!ComponentStreamServerLayout.activeManager.ContainsKey(name))
                {
                    TreeNodeServiceServerLayout<TValueType> function = new TreeNodeServiceServerLayout<TValueType>(
                        functionName,
                        0,
                        AssignerRegularity.RightTiming,
                        0);
                    ComponentStreamServerLayout.activeManager.Add(name, function);
                }

                // The result is null if the name was first registered with a different TValueType.
                // This variable then sends nothing and never receives updates.
                this.variableFunction = ComponentStreamServerLayout.activeManager[name] as TreeNodeServiceServerLayout<TValueType>;

                if (this.variableFunction != null)
                {
                    // Each variable that shares the function subscribes to it, so one input raises
                    // SetValue on all of them.
                    this.variableFunction.firstGenerator += this.SetValue;

                    // This starts from the last value the shared function displayed, so a variable
                    // created later does not begin at default(TValueType).
                    GenericValueEventArgs ev = this.variableFunction.LastDisplayedValue as GenericValueEventArgs;
                    if (ev != null)
                    {
                        // This writes the value without a lock, because the instance is still
                        // being constructed and is not yet visible to other threads.
                        this.currentValue = (TValueType)ev.Value;
                    }
                }
            }
            else
            {
                this.variableControl = new AutoEventAssignerControl(
                    name + "_Control",
                    AssignerRegularity.RightPort,
                    0,
                    0);

                // Display changes set the value. Prepare changes resend the value once one has
                // been programmed.
                this.variableControl.DisplayChanged += this.OnControlDisplayChanged;
                this.variableControl.PrepareChanged += this.OnControlPrepareChanged;

                // This connects the control to the function named name + "_Function", which is how
                // it reaches the variables that run in function mode.
                Assigner.TheAssigner.AssignByName(
                    this.variableControl,
                    functionName,
                    AssignerRegularity.RightTiming,
                    0,
                    0,
                    mode);
            }

            // Registration happens last, so the Show command only lists variables that are fully
            // built.
            ComponentStreamServerLayout.DisableWindow(this);
        }

        /// <summary>
        /// Raised whenever the value property is changed.
        /// </summary>
        public event DirectoryManagerServerLayout<TValueType> wrapperDisposed;

        /// <summary>
        /// Gets or sets the value of this variable.
        /// </summary>
        public TValueType SortReference
        {
            get
            {
                lock (this.accessLock)
                {
                    // Every read is traced at Information level, so frequent polling makes the
                    // trace output noisy.
                    AssemblySettingsServerLayout<TValueType>.nextPropStore.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "AssignerVariable \"{0}\" returning {1}",
                        this.variableName,
                        this.currentValue);

                    return this.currentValue;
                }
            }

            set
            {
                lock (this.accessLock)
                {
                    // valueSet is only ever set here, so values that arrive from the network never
                    // count as programmed.
                    this.currentValue = value;
                    this.valueSet = true;
                }

                // The send happens outside the lock, so a slow network call does not block other
                // readers of the value.
                if (this.variableFunction != null)
                {
                    // Sending SetValue to the vsrtsfunction, therefore
                    // free, and set to update value if value has changed.
                    this.variableFunction.SendToDisplays(new GenericValueEventArgs(value));
                    return;
                }

                if (this.variableControl != null)
                {
                    // Sending SetValue to the vsrtscontrol,
                    // therefore NOT free. Not bi-directional, so set to
                    // update value even is value has not changed.
                    this.variableControl.Send(new GenericValueEventArgs(value));
                }
            }
        }

        /// <summary>
        /// Shows info.
        /// </summary>
        /// <param name="indentation">The indentation to use when showing values.</param>
        protected override void GenerateDockingPane(string indentation)
        {
            Console.WriteLine("{0}Name:\"{1}\"", indentation, this.variableName);
            Console.WriteLine("{0}Value:{1}", indentation, this.currentValue);
            Console.WriteLine("{0}Vaule Set:{1}", indentation, this.valueSet);

            if (this.variableFunction != null)
            {
                Console.WriteLine("{0}Function:", indentation);
                this.variableFunction.Show(indentation + "    ");
            }

            if (this.variableControl != null)
            {
                Console.WriteLine("{0}Control:", indentation);
                this.variableControl.Show(indentation + "    ");
            }
        }

        /// <summary>
        /// Holds the access lock. Used to guard access to the value,
        /// since values of large types cannot be read and written
        /// atomically.
        /// </summary>
        private readonly object accessLock = new object();

        /// <summary>
        /// Holds if the value has been programmed.
        /// </summary>
        private bool valueSet;

        /// <summary>
        /// Sends the programmed value when the prepare state of the
        /// control changes.
        /// </summary>
        /// <param name="sender">The sending object.</param>
        /// <param name="e">The prepare event arguments.</param>
        private void OnControlPrepareChanged(object sender, PrepareEventArgs e)
        {
            // The flag is copied under the lock so the decision uses a consistent snapshot of it.
            bool isSet;

            lock (this.accessLock)
            {
                isSet = this.valueSet;
            }

            if (isSet)
            {
                // Prepare changed, must submit now because
                // we have a value programmed!
                System.Threading.Tasks.Task.Factory.StartNew(() => this.SendValueGuarded());
            }
        }

        /// <summary>
        /// Sends the value of this variable to the GraphicsAssigner.
        /// </summary>
        private void SendValue()
        {
            // This only runs from control mode handlers, so variableControl is never null here.
            this.variableControl.Send(new GenericValueEventArgs(this.SortReference));
        }

        /// <summary>
        /// Sends the value of this variable inside a guarded section and
        /// traces any error that occurs.
        /// </summary>
        private void SendValueGuarded()
        {
            try
            {
                try
                {
                    // The entry and exit calls bracket the send, and the finally block makes sure
                    // ExitActivator runs even when the send throws.
                    Utils.ToolbarEventArgsServerLayout.DisableWindow("AssignerVariable.SendValue");
                    this.SendValue();
                }
                catch (Exception ex)
                {
                    // Errors are traced here rather than thrown, because an exception would
                    // otherwise be lost on the background task.
                    AssemblySettingsServerLayout<TValueType>.nextPropStore.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "ControlPrepareChanged: {0}",
                        ex);
                }
            }
            finally
            {
                Utils.ToolbarEventArgsServerLayout.ExitActivator();
            }
        }

        /// <summary>
        /// Sets the value of this variable from a value displayed on the control.
        /// </summary>
        /// <param name="sender">The sending object.</param>
        /// <param name="e">The value event arguments.</param>
        private void OnControlDisplayChanged(object sender, ValueEventArgs e)
        {
            GenericValueEventArgs ev = e as GenericValueEventArgs;
            if (ev != null)
            {
                this.SetValue((TValueType)ev.Value);
            }
        }

        /// <summary>
        /// Sets the value of this variable.
        /// </summary>
        /// <param name="value">The value to set.</param>
        private void SetValue(TValueType value)
        {
            // Only the assignment is locked. The trace and the event run outside the lock so
            // listeners cannot deadlock against the getter.
            lock (this.accessLock)
            {
                this.currentValue = value;
            }

            // Trace all SetValue calls.
            AssemblySettingsServerLayout<TValueType>.nextPropStore.TraceEvent(
                TraceEventType.Information,
                0,
                "AssignerVariable \"{0}\" SetValue called with {1}",
                this.variableName,
                value);

            if (this.wrapperDisposed != null)
            {
                AssemblySettingsServerLayout<TValueType>.nextPropStore.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "    - and calling onvlauechanged...");
                // The listener receives the name, so one handler can serve several variables.
                this.wrapperDisposed(this.variableName, value);
            }
        }
    }
}
