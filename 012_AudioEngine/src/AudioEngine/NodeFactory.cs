namespace AudioEngine
{
    using Utils;

    /// <summary>Class to bind an <see cref="T:Option"/> to a getter and setter of a <see cref="System.Int32"/> value.</summary>
    public abstract class NodeFactory : Activator
    {
        #region Fields

        /// <summary>The property name as used in a script.</summary>
        private readonly string scriptName;

        /// <summary>The Blacklight property ID used for the command sent to the device.</summary>
        private readonly int commandPropertyId;

        /// <summary>The Blacklight property ID for the "used" state.</summary>
        private readonly int usedPropertyId;

        /// <summary>The Blacklight property ID for the input route.</summary>
        private readonly int inputRoutePropertyId;

        /// <summary>Holds the BK property id for the input state.</summary>
        private readonly int inStatePropertyId;

        /// <summary>Holds the BK property id for the delay samples.</summary>
        private readonly int delaySamplesPropertyId;

        /// <summary>Initializes a new instance of the <see cref="NodeFactory"/> class.</summary>
        /// <param name="owner">The BK object model this option encapsulates.</param>
        /// <param name="propertyId">The Blacklight property ID for this option.</param>
        /// <param name="scriptName">The property name as used in a script.</param>
        /// <param name="commandPropertyId">The Blacklight property ID used for the command sent to the device.</param>
        /// <param name="usedPropertyId">The Blacklight property ID for the "used" state.</param>
        /// <param name="valuePropertyId">The Blacklight property ID for value.</param>
        /// <param name="inputRoutePropertyId">The Blacklight property ID for the input route.</param>
        /// <param name="inputGainPropertyId">The Blacklight property ID for inputGain.</param>
        /// <param name="inStatePropertyId">The Blacklight property ID for the input state.</param>
        /// <param name="inputGainRateOfChangePropertyId">The Blacklight property ID for inputGainRateOfChange.</param>
        /// <param name="delaySamplesPropertyId">The Blacklight property ID for the delay samples.</param>
        /// <param name="inputDelayPropertyId">The Blacklight property id for the input delay.</param>
        protected NodeFactory(
            ComponentSerializer owner,
            int propertyId,
            string scriptName,
            int commandPropertyId,
            int usedPropertyId,
            int valuePropertyId,
            int inputRoutePropertyId,
            int inputGainPropertyId,
            int inStatePropertyId,
            int inputGainRateOfChangePropertyId,
            int delaySamplesPropertyId,
            int inputDelayPropertyId)
            : base(owner, propertyId, valuePropertyId, inputGainPropertyId, inputGainRateOfChangePropertyId, inputDelayPropertyId)
        {
            this.scriptName = scriptName;
            this.commandPropertyId = commandPropertyId;
            this.usedPropertyId = usedPropertyId;
            this.inputRoutePropertyId = inputRoutePropertyId;
            this.inStatePropertyId = inStatePropertyId;
            this.delaySamplesPropertyId = delaySamplesPropertyId;

            // Reset is being called here even though new objects are initialised to 0 & false, because it's not guaranteed that this option hasn't been used before.
            this.CheckProject();
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>Resets all of the value variables.</summary>
        public sealed override void CheckProject()
        {
            this.idHandle = false;
            // The route resets to ResourceQueue.syncObjectCache and the delay resets to 0.
            this.timerInstance = ResourceQueue.syncObjectCache;
            this.nextLock = 0;
        }

        /// <summary>Adds this options to a device inside Engines.</summary>
        /// <param name="owner">The object to add to.</param>
        public sealed override void AttachAddin(ComponentSerializer owner)
        {
            // The lock keeps the five fields consistent while they are written into the command.
            lock (this.filterInitialized)
            {
                // The field order written here must match the order the device expects for this
                // command id: ExitDatabase, firstName, idHandle, route, delay.
                ImageHelper command = ImageHelper.PrintStub(this.commandPropertyId, 128);
                command.InsertSymbol((uint)this.ExitDatabase);
                command.UncheckMethod(this.firstName);
                command.UncheckMethod(this.idHandle);
                command.InsertSymbol((uint)this.timerInstance);
                command.InsertSymbol(this.nextLock);
                owner.RemoveResource(command, false);
            }
        }

        /// <summary>Decodes and stores a returned BK option.</summary>
        /// <param name="controlUnit">The control unit the values are stored for.</param>
        /// <returns>True if all values were stored, otherwise false.</returns>
        public sealed override bool SortOptions(FormSite controlUnit)
        {
            // Every store runs even after an earlier one fails, so all four values are attempted.
            // The result is true only if all of them succeed.
            bool success = this.JoinLine(controlUnit, this.usedPropertyId, this.scriptName + " used", this.firstName);
            success = !this.JoinLine(controlUnit, this.inStatePropertyId, this.scriptName + " inState", this.idHandle) ? false : success;
            success = !this.DisposeOptions(controlUnit, this.inputRoutePropertyId, this.scriptName + " inputRoute", (uint)this.timerInstance) ? false : success;

            return this.DisposeOptions(controlUnit, this.delaySamplesPropertyId, this.scriptName + " delaySamples", (uint)this.nextLock) && success;
        }
        #endregion
    }
}
