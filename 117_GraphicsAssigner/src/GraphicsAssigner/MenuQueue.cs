#pragma warning disable 1591

namespace GraphicsAssigner
{
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Implementation of AssignerVariable
    /// </summary>
    /// <typeparam name="TAssignerValueValueType">Type of the assigner value</typeparam>
    public class MenuQueue<TAssignerValueValueType> : ResourceService
    {
        private readonly object containerInstance = new object();
        /// <summary>
        /// Event that will fire when the user has selected a specific value.
        /// You should have registered one Event Handler per AssignerVariable with the Event Aggregator
        /// </summary>
        public event XmlFileQueue<TAssignerValueValueType> userDataAvailable;
        /// <summary>
        /// The internal name of the AssignerVariable used to retrieve values and control functions
        /// </summary>
        private readonly string nameHandle;

        /// <summary>
        /// The function interacting with the control
        /// </summary>
        private readonly DomainAttribute<TAssignerValueValueType> firstVersion;

        /// <summary>
        /// The control generating events for the function
        /// </summary>
        private readonly AutoEventAssignerControl nameLength;
        /// <summary>
        /// Datatype storing the current Value in this variable
        /// </summary>
        private TAssignerValueValueType namesList;

        /// <summary>
        /// Indicating, if the value has already been set or it the default value is used
        /// </summary>
        private bool firstOptions;

        /// <summary>
        /// Initializes a new instance of the <see cref="MenuQueue{TAssignerValueValueType}"/> class to handle events for a Variable
        /// </summary>
        /// <param name="nameLoops">The name of the variable</param>
        /// <param name="sessionPosition">Function or Control. When selecting control, you must provide valid PrepareEvents to trigger saving the value</param>
        public MenuQueue(string nameLoops, AssignerFunctionLocation sessionPosition)
        {
            this.nameHandle = nameLoops;
            var nameQuery = nameLoops + "_Function";

            if (sessionPosition == AssignerFunctionLocation.AgentNode)
            {
                // The registry is shared and keyed by name, so only the first AgentNode instance
                // with this name creates the function. Later instances reuse it and subscribe to
                // the same function.
                if (!ResourceService.idInstance.ContainsKey(nameLoops))
                {
                    var options = new DomainAttribute<TAssignerValueValueType>(nameQuery, 0, AssignerRegularity.SaveVariable, 0);
                    ResourceService.idInstance.Add(nameLoops, options);
                }

                // If the name was registered with a different value type, "as" yields null. This
                // instance then neither subscribes nor seeds its value.
                this.firstVersion = ResourceService.idInstance[nameLoops] as DomainAttribute<TAssignerValueValueType>;

                if (this.firstVersion != null)
                {
                    this.firstVersion.queryCount += this.ToggleConnection;
                    // Seeds the value from what was last shown on displays, so a new instance
                    // starts in step with the function. If nothing was displayed, the value stays
                    // at default(T).
                    var currentQueue = this.firstVersion.LastDisplayedValue as GenericValueEventArgs;

                    if (currentQueue != null)
                    {
                        // Unboxing throws if the stored value is not exactly of type T.
                        this.namesList = (TAssignerValueValueType)currentQueue.Value;
                    }
                }
            }
            else
            {
                // Control side: the control raises DisplayChanged with incoming values and
                // PrepareChanged when it gets ready. The assigner binds it to the function
                // registered under name + "_Function".
                this.nameLength = new AutoEventAssignerControl(nameLoops + "_Control", AssignerRegularity.SaveControl, 0, 0);

                this.nameLength.DisplayChanged += this.Exit;
                this.nameLength.PrepareChanged += this.CleanTextFile;
                Assigner.TheAssigner.AssignByName(this.nameLength, nameQuery, AssignerRegularity.SaveVariable, 0, 0, sessionPosition);
            }

            ResourceService.DisableNode(this);
        }

        /// <summary>
        /// Writes the name, value and assigned function or control to the console.
        /// </summary>
        protected override void CloseConfig(string e)
        {
            Console.WriteLine("{0}Name:\"{1}\"", e, this.nameHandle);
            Console.WriteLine("{0}Value:{1}", e, this.namesList);
            Console.WriteLine("{0}Vaule Set:{1}", e, this.firstOptions);

            if (this.firstVersion != null)
            {
                Console.WriteLine("{0}Function:", e);
                this.firstVersion.Show(e + "    ");
            }

            if (this.nameLength != null)
            {
                Console.WriteLine("{0}Control:", e);
                this.nameLength.Show(e + "    ");
            }
        }

        /// <summary>
        /// Property: Value
        /// 
        ///  The variable value
        /// </summary>
        public TAssignerValueValueType FindDockingPane
        {
            get
            {
                lock (this.containerInstance)
                {
                    ResourceService.childHandler.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "AssignerVariable \"{0}\" returning {1}", this.nameHandle, this.namesList);
                    return this.namesList;
                }
            }

            set
            {
                lock (this.containerInstance)
                {
                    this.namesList = value;
                    // Only this setter marks the value as set. Values arriving through
                    // ToggleConnection do not, so a control is re-sent a value only after a local
                    // assignment.
                    this.firstOptions = true;
                }

                // The constructor assigns exactly one of function or control, so at most one send
                // happens. The send runs outside the lock and uses the assigned value rather than
                // re-reading the field.
                if (this.firstVersion != null)
                {
                    this.firstVersion.SendToDisplays(new GenericValueEventArgs(value));
                    return;
                }

                if (this.nameLength != null)
                {
                    this.nameLength.Send(new GenericValueEventArgs(value));
                }
            }
        }

        /// <summary>
        /// Fired when the control prepares a change of the value.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="changedPerson">Event</param>
        private void CleanTextFile(object sender, PrepareEventArgs changedPerson)
        {
            // The flag is copied under the lock so the send decision is made outside it.
            bool firstOptions;
            lock (this.containerInstance)
            {
                firstOptions = this.firstOptions;
            }

            if (firstOptions)
            {
                // Runs on a pool thread so the control's prepare handler returns without waiting
                // for the send. Failures are caught inside UncheckAddin, not by this caller.
                Task.Factory.StartNew(this.UncheckAddin);
            }
        }


        /// <summary>
        /// Sends the current Value to all displays
        /// </summary>
        private void UnregisterProcess()
        {
            // Reads through the property so the read takes the lock and is traced. This is reached
            // only on the control side, where nameLength is set.
            this.nameLength.Send(new GenericValueEventArgs(this.FindDockingPane));
        }

        /// <summary>
        /// Fired when the Value is received from a control
        /// </summary>
        /// <param name="sender">The handle of the control</param>
        /// <param name="changedPerson">The content</param>
        private void Exit(object sender, ValueEventArgs changedPerson)
        {
            // Values that are not GenericValueEventArgs are ignored. The cast below throws if the
            // carried value is not of type T.
            var changeOrgName = changedPerson as GenericValueEventArgs;
            if (changeOrgName != null)
            {
                this.ToggleConnection((TAssignerValueValueType)changeOrgName.Value);
            }
        }

        /// <summary>
        /// Sets the value when the function received a Value
        /// </summary>
        /// <param name="removedPerson">Value</param>
        private void ToggleConnection(TAssignerValueValueType removedPerson)
        {
            // Only the field update is locked. Listeners are raised outside the lock, so a handler
            // may read or set the property without blocking on this instance.
            lock (this.containerInstance)
            {
                this.namesList = removedPerson;
            }

            ResourceService.childHandler.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "AssignerVariable \"{0}\" SetValue called with {1}", this.nameHandle, removedPerson);
            if (this.userDataAvailable != null)
            {
                ResourceService.childHandler.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "    - and calling onvlauechanged...");
                // Listeners receive the variable name as the sender along with the new value.
                this.userDataAvailable(this.nameHandle, removedPerson);
            }
        }

        /// <summary>
        /// Sends the value to the displays to inform that the control has saved the value
        /// </summary>
        private void UncheckAddin()
        {
            try
            {
                // The finally block always pairs this call with DisableNode, even when sending
                // throws.
                Utils.ControlProviderPaneSite.CloseConfig("AssignerVariable.SendValue");
                this.UnregisterProcess();
            }
            catch (Exception ex)
            {
                // Errors are only traced, because this runs on a background task where an
                // unhandled exception would otherwise go unobserved.
                ResourceService.childHandler.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ControlPrepareChanged: {0}", ex);
            }
            finally
            {
                Utils.ControlProviderPaneSite.DisableNode();
            }
        }
    }
}
