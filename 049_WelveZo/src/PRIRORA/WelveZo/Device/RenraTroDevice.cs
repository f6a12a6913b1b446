namespace PRIRORA.WelveZo.Device
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.DanteDotNet.ConMon;
    using PRIRORA.WelveZo.Implementation;
    using PRIRORA.WelveZo.Implementation.Operations;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Represents a device found by the Prirora software device control monitor.
    /// </summary>
    /// <remarks>
    /// This class should not be consumed outside this assembly – its constructor thus is declared internal.
    /// </remarks>
    public sealed class RenraTroDevice : ConMonDevice, IDeviceComponentHost, ITracingContext, ITxManagerDelegate
    {

        #region Fields

        /// <summary>
        /// The contained deployment state machine
        /// </summary>
        private readonly DeploymentStateMachine deploymentStateMachine;

        /// <summary>
        /// The contained state synchroniser
        /// </summary>
        private readonly StateSynchroniser stateSynchroniser;

        /// <summary>
        /// The contained component state buffer
        /// </summary>
        private readonly TxBatcher componentStateBuffer;

        /// <summary>
        /// The contained component manager
        /// </summary>
        private readonly ComponentManager componentManager;

        /// <summary>
        /// The contained transmission manager
        /// </summary>
        private readonly TxManager txManager;

        /// <summary>
        /// The contained reception manager
        /// </summary>
        private readonly ReceiveManager receiveManager;

        /// <summary>
        /// The context.
        /// </summary>
        private object context;

        /// <summary>
        /// Stores the device controller that owns this instance.
        /// </summary>
        private DevicesController controller = null;

        /// <summary>
        /// The last monitoring error.
        /// </summary>
        private Result lastMonitoringError = Result.None;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RenraTroDevice"/> class.
        /// </summary>
        /// <param name="priroraDeviceConstructionArguments">The prirora device construction arguments.</param>
        /// <param name="controller">The controller.</param>
        internal RenraTroDevice(PriroraDeviceConstructionArguments priroraDeviceConstructionArguments, DevicesController controller)
            : base(priroraDeviceConstructionArguments)
        {
            PriroraAssert.Assert(controller != null, "controller != null");

            this.Controller = controller;
            this.Context = priroraDeviceConstructionArguments.DeviceContext;
            this.componentStateBuffer = new TxBatcher();
            this.txManager = new TxManager(this.componentStateBuffer, this);

            // @formatter:off
            foreach (var component in new TraceableComponent[]
                                          {
                                              this.componentStateBuffer, 
                                              this.receiveManager = new ReceiveManager(
                                                  priroraDeviceConstructionArguments.SupportedDeviceContractVersions),
                                              this.componentManager = new ComponentManager(this, this.receiveManager),
                                              this.deploymentStateMachine = new DeploymentStateMachine(
                                                  this.Controller, 
                                                  this.componentManager,
                                                  this.receiveManager),
                                              this.stateSynchroniser = new StateSynchroniser(
                                                  this.componentManager,
                                                  this.txManager)
                                          })
                // @formatter:on
            {
                component.TracingContext = this;
            }
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets or sets the context.
        /// </summary>
        public object Context
        {
            get
            {
                return this.context;
            }

            private set
            {
                this.context = value;
            }
        }


        /// <summary>
        /// Gets a value indicating whether allows offline changes.
        /// </summary>
        public bool AllowsOfflineChanges => DevicesBehaviourSpecifier.Instance.AllowsOfflineChanges;

        /// <summary>
        /// Gets the state.
        /// </summary>
        public IValidatesState State => this.deploymentStateMachine;

        /// <summary>
        /// Gets the comms contract negotiator.
        /// </summary>
        public INegotiatesCommsContract CommsContractNegotiator => this.receiveManager;

        /// <summary>
        /// Gets the component lookup.
        /// </summary>
        public ILooksUpComponents ComponentLookup => this.componentManager;

        /// <summary>
        /// Gets the tx buffer.
        /// </summary>
        public IBuffersTxComponentStates TxBuffer => this.txManager;

        /// <summary>
        /// Gets the synchroniser.
        /// </summary>
        public ISynchronises Synchroniser => this.stateSynchroniser;

        /// <summary>
        /// Gets the last monitoring error.
        /// </summary>
        public Result LastMonitoringError
        {
            get
            {
                return this.lastMonitoringError;
            }

            private set
            {
                this.lastMonitoringError = value;
            }
        }

        /// <summary>
        /// Gets or sets the controller.
        /// </summary>
        private DevicesController Controller
        {
            get
            {
                return this.controller;
            }

            set
            {
                this.controller = value;
            }
        }

        #endregion Properties

        #region Public methods and operators

        /// <summary>
        /// Composes the specified device components.
        /// </summary>
        /// <param name="deviceComponents">The device components.</param>
        public void Compose(Dictionary<ComponentId, RenraTroDeviceComponent> deviceComponents)
        {
            PriroraAssert.Assert(deviceComponents != null);

            this.componentManager.CreateAllDeviceComponents(deviceComponents);

            this.OnRequestStateMachineCheck();
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return string.Format("[{0}]", this.Name);
        }

        #endregion Public methods and operators

        #region Methods

        /// <summary>
        /// Initiates a state machine check if the device is online.
        /// </summary>
        private void OnRequestStateMachineCheck()
        {
            if (this.IsOnline)
            {
                this.State.Validate(false);
            }
        }

        /// <inheritdoc />
        protected override void OnIsOnlineChanged()
        {
            if (this.IsOnline)
            {
                this.State.Validate(false);
            }
            else
            {
                this.State.Invalidate();
            }

            base.OnIsOnlineChanged();
        }

        /// <inheritdoc />
        protected override void OnIsOnlineAmbiguousChanged()
        {
            if (this.IsOnlineAmbiguous)
            {
                this.State.Invalidate();
            }
            else
            {
                this.OnRequestStateMachineCheck();
            }

            base.OnIsOnlineAmbiguousChanged();
        }

        /// <summary>
        /// Accepts the monitor instruction.
        /// </summary>
        /// <param name="instruction">The instruction.</param>
        internal void AcceptMonitorInstruction(Instruction instruction)
        {
            PriroraAssert.Assert(instruction != null);

            var operationArguments = instruction.OperationArguments;

            switch (operationArguments.Result)
            {
                case Result.Get:
                case Result.Set:
                    // Ignore them.
                    return;

                case Result.BadChecksum:
                case Result.DataAssumedCorrupt:
                case Result.UnhandledResultCode:
                case Result.UndefinedParameter:
                    this.TraceMessage(TraceEventType.Warning, "Encountered error {0}.", operationArguments.Result);
                    this.LastMonitoringError = operationArguments.Result;
                    break;

                case Result.UnsupportedProtocolVersion:
                    this.receiveManager.HandleSupportedDeviceContractVersionsReceived();
                    break;

                case Result.None:
                default:
                    if (!this.receiveManager.DoProtocolNegotiation(operationArguments.CommsContract))
                    {
                        return;
                    }

                    var parameterStateCollections = operationArguments.ParameterStates;

                    if (parameterStateCollections != null)
                    {
                        this.ProcessParameterStateCollections(parameterStateCollections);
                    }

                    if (!this.State.IsValid)
                    {
                        this.OnRequestStateMachineCheck();
                    }

                    break;
            }
        }

        /// <summary>
        /// Processes the received parameter states.
        /// </summary>
        /// <param name="parameterStateCollections">The parameter states.</param>
        private void ProcessParameterStateCollections(ParameterStateCollection[] parameterStateCollections)
        {
            PriroraAssert.Assert(parameterStateCollections != null);

            var bufferingStarted = this.deploymentStateMachine.RequiresTxBuffering(parameterStateCollections);
            if (bufferingStarted)
            {
                this.TxBuffer.StartBuffering(this.deploymentStateMachine);
            }

            try
            {
                this.componentManager.ProcessReceivedComponentStates(
                    parameterStateCollections,
                    bufferingStarted);
            }
            catch (Exception ex)
            {
                this.TraceMessage(
                    TraceEventType.Error,
                    "Exception processing received component states: {0}.",
                    ex);

                throw;
            }
            finally
            {
                this.TxBuffer.StopBuffering(this.deploymentStateMachine);
            }
        }

        #endregion Methods

        #region Explicit Interface Methods

        /// <summary>
        /// Transmits or buffers the state of the specified component.
        /// </summary>
        /// <param name="renraTroDeviceComponent">The component.</param>
        /// <param name="state">The state.</param>
        /// <returns>True if the state was transmitted or buffered, otherwise false.</returns>
        bool IDeviceComponentHost.TransmitParameterState(RenraTroDeviceComponent renraTroDeviceComponent, object state)
        {
            PriroraAssert.Assert(renraTroDeviceComponent != null, "renraTroDeviceComponent != null");
            PriroraAssert.Assert(state != null, "state != null");

            if (renraTroDeviceComponent.ShouldBypassBuffering)
            {
                return ((ITxManagerDelegate)this).TransmitArguments(
                    new Arguments(
                        Result.Set,
                        ParameterStateFactory.CreateForComponent(renraTroDeviceComponent, state)));
            }

            return this.componentStateBuffer.BufferState(renraTroDeviceComponent, state);
        }

        /// <summary>
        /// Commits these specified values.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <returns>True if any of the states were transmitted or buffered</returns>
        bool IDeviceComponentHost.Commit(IEnumerable<KeyValuePair<RenraTroDeviceComponent, object>> values)
        {
            PriroraAssert.Assert(values != null);
            var values1 = values.ToList();

            var enabled = false;

            // Transmit the states that bypass buffering straight away.
            var bypassingBuffering = values1.Where(i => i.Key.ShouldBypassBuffering).ToList();
            if (bypassingBuffering.Count > 0)
            {
                enabled |= ((ITxManagerDelegate)this).TransmitArguments(
                    new Arguments(
                        Result.Set,
                        ParameterStateFactory.CreateForComponents(bypassingBuffering, false)));
            }

            // Now buffer the rest.
            var buffered = values1.Where(i => !i.Key.ShouldBypassBuffering).ToList();
            if (buffered.Count > 0)
            {
                enabled |= this.componentStateBuffer.BufferStates(buffered);
            }

            return enabled;
        }

        /// <summary>
        /// Determines whether all enabled.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance is ready to transmit; otherwise, <c>false</c>.
        /// </returns>
        bool ITxManagerDelegate.ReadyToTransmit()
        {
            var enabled = this.IsOnline && !this.IsOnlineAmbiguous && this.State.IsValid;
            return enabled;
        }

        /// <summary>
        /// Validates the deployment state if the device is online.
        /// </summary>
        void ITxManagerDelegate.TryValidate()
        {
            if (this.IsOnline)
            {
                this.deploymentStateMachine.Validate(true);
            }
        }

        /// <summary>
        /// Transmits the operation arguments.
        /// </summary>
        /// <param name="arguments">The operation arguments.</param>
        /// <returns>True if the arguments were handed to the controller, otherwise false</returns>
        bool ITxManagerDelegate.TransmitArguments(Arguments arguments)
        {
            PriroraAssert.Assert(arguments != null);

            if (this.ShouldTraceMessage(TraceEventType.Verbose))
            {
                this.TraceMessage(TraceEventType.Verbose, $"TransmitArguments: {arguments}");
            }

            var contractMangerProvider = this.CommsContractNegotiator;
            if (contractMangerProvider == null)
            {
                this.TraceMessage(
                    TraceEventType.Warning,
                    "TransmitArguments Failed: Can not transmit component states due to lack of comms contract negotiator.");
                return false;
            }

            var contract = contractMangerProvider.Contract;
            if (contract == null)
            {
                this.TraceMessage(
                    TraceEventType.Warning,
                    "TransmitArguments Failed: Can not transmit component states due to lack of comms contract.");
                return false;
            }

            var controller = this.Controller;
            if (controller == null)
            {
                this.TraceMessage(
                    TraceEventType.Warning,
                    "TransmitArguments Failed: Can not transmit component states due to lack of devices controller.");
                return false;
            }

            arguments.CommsContract = contract;

            controller.SetParameterStates(this.Name, arguments);

            return true;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is buffering.
        /// </summary>
        public override bool IsBuffering => this.TxBuffer?.IsBuffering ?? false;

        /// <summary>
        /// Starts the buffering.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <returns>True if this component successfull embarked buffering, otherwise false.</returns>
        public override bool StartBuffering(object token)
        {
            return this.TxBuffer?.StartBuffering(token) ?? false;
        }

        /// <summary>
        /// Stops the buffering.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <returns>True if this component successfull disembarked buffering, otherwise false.</returns>
        public override bool StopBuffering(object token)
        {
            return this.TxBuffer?.StopBuffering(token) ?? false;
        }

        /// <summary>
        /// Gets a value indicating whether the device is online.
        /// </summary>
        bool IDeviceComponentHost.IsOnline => this.IsOnline;

        /// <summary>
        /// Gets a value indicating whether the online state of the device is ambiguous.
        /// </summary>
        bool IDeviceComponentHost.IsOnlineAmbiguous => this.IsOnlineAmbiguous;

        /// <summary>
        /// Occurs when is on-line changed.
        /// </summary>
        event EventHandler IDeviceComponentHost.IsOnlineChanged
        {
            add
            {
                this.IsOnlineChanged += value;
            }

            remove
            {
                this.IsOnlineChanged -= value;
            }
        }

        /// <summary>
        /// Gets the trace source.
        /// </summary>
        TraceSource ITracingContext.TraceSource => this.TraceSource;

        /// <summary>
        /// Gets the context text.
        /// </summary>
        string ITracingContext.Context => this.Name;

        /// <summary>
        /// Gets a value indicating whether the device is online.
        /// </summary>
        bool ITracingContext.IsOnline => this.IsOnline;

        #endregion Explicit Interface Methods
    }
}
