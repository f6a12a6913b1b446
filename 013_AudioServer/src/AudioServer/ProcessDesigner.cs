using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.AssignerLib;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.GenericControl.GenericFunctions;
using PRIRORA.SolraLor.GenericControl.Grouping;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace AudioServer
{
    /// <summary>
    /// Represents the input source control section of a processing block, holding its gain and pad parameter controllers.
    /// </summary>
    internal class ProcessDesigner : ServerManager,   IHasActionLinkableFunctions,   IProvidesMasterSlaveGrouping,   IProvidesPadStatus
    {
        #region PRIVATE FIELDS
        /// <summary>
        /// The parameter controllers factory.
        /// </summary>
        private static IBuildsInputSourceControlSectionParameterControllers _parameterControllersFactory;
        #region SIMPLE
        /// <summary>
        /// The sync object token.
        /// </summary>
        private readonly int _syncObjectToken;

        /// <summary>
        /// The name.
        /// </summary>
        private readonly string _name;

        /// <summary>
        /// The parameter controllers.
        /// </summary>
        private readonly ParameterController[] _parameterControllers;

        /// <summary>
        /// The assigner functions.
        /// </summary>
        private readonly AssignerFunction[] _assignerFunctions;

        /// <summary>
        /// The grouping components.
        /// </summary>
        private readonly IMasterSlaveGroupingComponent[] _groupingComponents;

        /// <summary>
        /// Type of the regularity.
        /// </summary>
        private AssignerRegularity _regularityType;

        /// <summary>
        /// The grouping aware function.
        /// </summary>
        private ProcessingBlockGroupingAwareFunction _groupingAwareFunction;
        #endregion
        #endregion
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessDesigner"/> class.
        /// </summary>
        /// <param name="processingBlock">
        /// The processing block.
        /// </param>
        /// <param name="syncObjectToken">
        /// The sync object token.
        /// </param>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="masterFunction">
        /// The master function.
        /// </param>
        public ProcessDesigner(
            ProcessingBlock processingBlock, int syncObjectToken, string name, RealGenericFunction masterFunction = null)
        {
            _syncObjectToken = syncObjectToken;
            _name = name;

            // Store type
            _regularityType = processingBlock.Regularity;

            // Build parameter controllers and assigner functions that are common to all input source control section types
            // Each produced parameter controller and assigner function is allocated a node
            _parameterControllers = ParameterControllersFactory.BuildParameterControllers(
                functionNameStem => new FunctionId(
                    functionNameStem + name, this._regularityType, processingBlock.Regular, _syncObjectToken),
                processingBlock.AutoSection,
                out _assignerFunctions);

            // Grouping components are drawn from the assigner functions built above, so this must
            // follow the factory call.
            _groupingComponents = InitGroupingComponents();

            // Extra setup if this is a slave input block: set up automatic updating of compensated gain
            if (masterFunction != null)
            {
                // The compensated gain link is created only for a slave section and only when the
                // factory defines a non-empty function name stem.
                string automaticNameStem = ParameterControllersFactory.CompensatedGainFunctionName;
                if (!string.IsNullOrEmpty(automaticNameStem))
                {
                    // The instance is not kept; its constructor is relied on to do the linking to
                    // the master function.
                    new ReferenceLoader(
                        this._name, 
                        this._regularityType, 
                        processingBlock.Regular, 
                        this._syncObjectToken, 
                        processingBlock, 
                        automaticNameStem + name, 
                        masterFunction);
                }
            }


        }

        #endregion
        /// <summary>
        /// Gets or sets the parameter controllers factory.
        /// </summary>
        public static IBuildsInputSourceControlSectionParameterControllers ParameterControllersFactory
        {
            get
            {
                return _parameterControllersFactory;
            }

            set
            {
                _parameterControllersFactory = value;
            }
        }


        #region PUBLIC PROPERTIES
        /// <summary>
        /// Gets the mic gain parameter controller.
        /// </summary>
        /// <value>
        /// The mic gain parameter controller.
        /// </value>
        public ParameterController InsertPackage
        {
            get
            {
                return ParameterController(ParameterControllersFactory.NetIoMicGainFunctionName);
            }
        }

        /// <summary>
        /// Gets the mic gain compensation point parameter controller.
        /// </summary>
        /// <value>
        /// The mic gain compensation point parameter controller.
        /// </value>
        public ParameterController ProcessFunction
        {
            get
            {
                return ParameterController(ParameterControllersFactory.NetIoMicGainCompPointFunctionName);
            }
        }

        /// <summary>
        /// Gets the pad parameter controller.
        /// </summary>
        /// <value>
        /// The pad parameter controller.
        /// </value>
        public ParameterController LoadPane
        {
            get
            {
                return ParameterController(ParameterControllersFactory.NetIoPadFunctionName);
            }
        }

        /// <summary>
        /// Gets the pad amount parameter controller.
        /// </summary>
        /// <value>
        /// The pad amount parameter controller.
        /// </value>
        public ParameterController LoadBitmap
        {
            get
            {
                return ParameterController(ParameterControllersFactory.NetIoPadAmountFunctionName);
            }
        }

        /// <summary>
        /// Gets the auto pad parameter controller.
        /// </summary>
        /// <value>
        /// The automatic pad parameter controller.
        /// </value>
        public ParameterController GenerateOutline
        {
            get
            {
                return ParameterController(ParameterControllersFactory.NetIoAutoPadFunctionName);
            }
        }
        #endregion

        #region PRIVATE METHODS
        /// <summary>
        /// Gets the parameter controller.
        /// </summary>
        /// <param name="functionNameStem">The function name stem.</param>
        /// <param name="appendSectionName">if set to <c>true</c> [append section name].</param>
        /// <returns>
        /// The <see cref="ParameterController" />.
        /// </returns>
        private ParameterController ParameterController(string functionNameStem, bool appendSectionName = true)
        {
            var name = new StringBuilder(functionNameStem);
            if (appendSectionName)
            {
                name.Append(_name);
            }

            // Controllers are looked up by full function name, the stem followed by the section
            // name by default; null is returned if none matches, and callers such as the pad
            // status getters then dereference it.
            return _parameterControllers.FirstOrDefault(controller => controller.GenericFunction.GenericAssignerFunction.Name.Equals(name.ToString()));
        }
        #endregion
        #region INTERNAL
        /// <summary>
        /// Performs some additional initialization of the gain parameter controllers.
        /// </summary>
        internal void NavigateRegistry()
        {
            // Make the gain parameter controllers aware of the pad status
            var gpf = this.InsertPackage.GenericFunction as FloatGainParameterControlRealGenericFunction;
            // Only gain functions of the float gain type take a pad status provider; other types
            // are left as they are.
            if (gpf != null)
            {
                gpf.PadStatusProvider = this;
            }

            var nlpf = this.ProcessFunction.GenericFunction as FloatGainParameterControlRealGenericFunction;
            if (nlpf != null)
            {
                nlpf.PadStatusProvider = this;
            }
        }

        /// <summary>
        /// Performs some additional initialization of the pad parameter controller.
        /// </summary>
        internal void ExtractDomain()
        {
            // Indicates that the pad function is currently changing so that it gets included in change calculations in the
            // compensated gain method.
            var pf = this.LoadPane;
            if (pf != null)
            {
                var pgf = pf.GenericFunction as BoolParameterControlBoolGenericFunction;
                if (pgf != null)
                {
                    // The handler runs each time the pad function updates hardware, so the grouped
                    // gains are re-applied on every pad change.
                    pgf.UpdatingHardware += this.DisposeDockingPane;
                }
            }
        }

        /// <summary>
        /// Called when the pad function updates the hardware; re-applies the grouped gains with the pad amount taken into account.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void DisposeDockingPane(object sender, EventArgs e)
        {
            // The slaves are materialised once so that both gain groups and the slave count test
            // use the same set of sections.
            ProcessDesigner[] slaveSections = this.ReduceCommand().ToArray();
            var gainFunction = this.InsertPackage.GenericFunction as FloatGainParameterControlRealGenericFunction;
            var compPointFunction = this.ProcessFunction.GenericFunction as FloatGainParameterControlRealGenericFunction;

            var gainGroups =
                new List<KeyValuePair<FloatGainParameterControlRealGenericFunction, List<FloatGainParameterControlRealGenericFunction>>>();

            if (gainFunction != null)
            {
                gainGroups.Add(
                    new KeyValuePair<FloatGainParameterControlRealGenericFunction, List<FloatGainParameterControlRealGenericFunction>>(
                        gainFunction,
                        slaveSections.Select(section => section.InsertPackage.GenericFunction)
                            .OfType<FloatGainParameterControlRealGenericFunction>().ToList()));
            }

            if (compPointFunction != null)
            {
                gainGroups.Add(
                    new KeyValuePair<FloatGainParameterControlRealGenericFunction, List<FloatGainParameterControlRealGenericFunction>>(
                        compPointFunction,
                        slaveSections.Select(section => section.ProcessFunction.GenericFunction)
                            .OfType<FloatGainParameterControlRealGenericFunction>().ToList()));
            }

            // The regrouping is done only off the monitored threads and only when at least one
            // slave section is resolved; with no slave the gains are left as they are.
            if (!ThreadContextProviderManager.Instance.ThreadContextProvider.IsOnAnyMonitoredThread() && slaveSections.Length > 0)
            {
                bool padEnabled = ((IProvidesPadStatus)this).IsPadEnabled;
                double padAmount = ((IProvidesPadStatus)this).PadAmount;

                foreach (var gainGroup in gainGroups)
                {
                    // Slaves are told to null out the master's change for this one update so that
                    // only the master's value shifts with the pad, and the flag is cleared again
                    // after the master is set.
                    gainGroup.Value.ForEach(slaveFunction => slaveFunction.AutoNullToCancelMasterChanges = true);

                    // The master moves by the negated pad amount when the pad turns on and by the
                    // pad amount when it turns off, e.g. a 40 gain with a 20 pad enabled becomes
                    // 20, and returns to 40 when the pad is released.
                    double newValue = gainGroup.Key.CurrentRealValue.RealValue + (padEnabled ? -padAmount : padAmount);
                    // The grouped range is refreshed from the slave ranges before the new value is
                    // set, so the limits used for the master reflect the current slaves.
                    gainGroup.Key.RefreshGroupedMinMaxFromSlaveGainRanges();
                    gainGroup.Key.SetValue(new RealValueEventArgs(newValue), false, FunctionNewValueOrigin.Unknown);

                    gainGroup.Value.ForEach(slaveFunction => slaveFunction.AutoNullToCancelMasterChanges = false);
                }
            }
        }

        /// <summary>
        /// Gets the parameter controller strings for which corresponding parameters exist on the console proper under
        /// processing master section.
        /// </summary>
        /// <value>
        /// The function name stems.
        /// </value>
        internal static IEnumerable<string> HidePlugin
        {
            get
            {
                return ParameterControllersFactory.FunctionNameStems;
            }
        }

        /// <summary>
        /// Gets the generic functions.
        /// </summary>
        /// <value>
        /// The generic functions.
        /// </value>
        internal IEnumerable<GenericFunction> IncreaseReference
        {
            get
            {
                IEnumerable<GenericFunction> genericFunctions =
                    this._parameterControllers.Select(controller => controller.GenericFunction);

                // The assertion enumerates the sequence once; the returned sequence is lazy and is
                // evaluated again by each caller.
                PriroraAssert.Assert(genericFunctions.ForAll(function => function != null));

                return genericFunctions;
            }
        }
        #endregion

        #region IActionLinkable Implementation
        /// <summary>
        /// Gets the action linkable functions.
        /// </summary>
        /// <value>
        /// The action linkable functions.
        /// </value>
        public IEnumerable<GenericAssignerFunction> ActionLinkableFunctions
        {
            get
            {
                // Only assigner functions that implement IActionLinkable are reported.
                return this.IncreaseReference.GenericAssignerFunctions().Where(function => function is IActionLinkable);
            }
        }
        #endregion
        #region RegularityAware Implementation
        /// <summary>
        /// Gets the type of the regularity.
        /// </summary>
        /// <value>
        /// The type of the regularity.
        /// </value>
        private AssignerRegularity Regularity
        {
            get
            {
                return this._regularityType;
            }

            set
            {
                this._regularityType = value;
            }
        }
        #endregion
        /// <summary>
        /// Sets up function parameter controllers with their correct hardware dependent ranges and ticks, and loads the
        /// values for this regularity from the database.
        /// </summary>
        /// <param name="ioParametersFamily">
        /// The s19x IO parameters family.
        /// </param>
        public void LoadToolbox(Families ioParametersFamily)
        {
            // Nothing is loaded when the factory produced no assigner functions.
            if (_assignerFunctions == null)
            {
                return;
            }

            foreach (IoParametersFamilyAssignerFunction ioParamsFamAssignerFunction in
                _assignerFunctions.OfType<IoParametersFamilyAssignerFunction>())
            {
                // Only IO parameters family assigner functions receive the family values; other
                // assigner functions are left unchanged.
                ioParamsFamAssignerFunction.UpdateValue(ioParametersFamily);
            }
        }

        #region ISectionBuilder Implementations

        /// <summary>
        /// Gets the parameter controllers that map to parameters.
        /// </summary>
        public IEnumerable<IMapsToParameter> DisposeOptions
        {
            get
            {
                return _parameterControllers.OfType<IMapsToParameter>();
            }
        }

        /// <inheritdoc />
        public void ReplaceComponent()
        {
            foreach (ParameterController parameterController in _parameterControllers)
            {
                var mapsToParameter = parameterController as IMapsToParameter;

                // Every parameter controller is expected to map to a parameter.
                PriroraAssert.Assert(mapsToParameter != null);

                var parameter = mapsToParameter.Parameter;
                if (parameter != null)
                {
                    // The controller is detached only when a parameter is currently attached.
                    parameter.Detach(mapsToParameter);
                }

                // Refresh enabled states if parameter value is not of interest to server
                if (_regularityType.IsMasterRegularity())
                {
                    parameterController.RefreshEnabledStatesAsMaster();
                }
            }
        }
        #endregion

        #region GROUPING
        /// <summary>
        /// This is required because the processing block, which owns this, cannot be passed to the constructor in order to
        /// create the GroupingAwareFunction prior to the call to subsequent methods that depend on it.
        /// </summary>
        /// <value>
        /// The grouping aware function.
        /// </value>
        internal ProcessingBlockGroupingAwareFunction UnregisterTreeNode
        {
            get
            {
                return this._groupingAwareFunction;
            }

            set
            {
                // This property may be set only once and only with a non-null value, because the
                // grouping change events are subscribed here and a second set would subscribe them
                // again.
                PriroraAssert.Assert(this._groupingAwareFunction == null, "SourceControlSection.GroupingAwareFunction set more than once");
                PriroraAssert.Assert(value != null, "SourceControlSection.GroupingAwareFunction passed null object");
                this._groupingAwareFunction = value;

                // Master and slave change events from the block are forwarded to this section's
                // own subscribers through the interface events.
                this._groupingAwareFunction.MasterGroupsChangedEvent += this.TestDialog;

                this._groupingAwareFunction.SlaveGroupsChangedEvent += this.ToggleDevice;
            }
        }

        /// <summary>
        /// Establishes all of the states in the Input Source Control Section that comprise the Control Section as a single
        /// Grouping Component. Each Grouping Component must have a group state and group ranges that correspond to those of
        /// each of the other components in the controlsection so that they can all be controlled either individually or
        /// simultaneously as a whole by some means.
        /// </summary>
        private IMasterSlaveGroupingComponent[] InitGroupingComponents()
        {
            // A factory that produced no assigner functions leaves the section with no grouping
            // components; grouping lookups then return empty.
            if (_assignerFunctions == null)
            {
                return null;
            }

            IMasterSlaveGroupingComponent[] groupingComponents =
                _assignerFunctions.OfType<IMasterSlaveGroupingComponent>().ToArray();

            foreach (IMasterSlaveGroupingComponent groupingComponent in groupingComponents)
            {
                // Each component reports back to this section for its masters and slaves.
                groupingComponent.MasterSlaveGroupingProvider = this;
            }

            return groupingComponents;
        }

        IEnumerable<T> IProvidesMasterSlaveGrouping.GetMasters<T>()
        {
            return this.ResolveDrive<T>(iCef => iCef.GetMasterBlocks());
        }

        IEnumerable<T> IProvidesMasterSlaveGrouping.GetSlaves<T>()
        {
            return this.ResolveDrive<T>(iCef => iCef.GetSlaveBlocks());
        }

        private event EventHandler SendSubscriptions;

        /// <summary>
        /// Occurs when the masters change.
        /// </summary>
        event EventHandler IProvidesMasterSlaveGrouping.MastersChanged
        {
            add
            {
                this.SendSubscriptions += value;
            }

            remove
            {
                this.SendSubscriptions -= value;
            }
        }

        private event EventHandler FireSubscriptionFired;

        /// <summary>
        /// Occurs when the slaves change.
        /// </summary>
        event EventHandler IProvidesMasterSlaveGrouping.SlavesChanged
        {
            add
            {
                this.FireSubscriptionFired += value;
            }

            remove
            {
                this.FireSubscriptionFired -= value;
            }
        }

        /// <summary>
        /// Called when [masters changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void TestDialog(object sender, EventArgs e)
        {
            // The check guards against raising the event with no subscribers.
            if (this.SendSubscriptions != null)
            {
                this.SendSubscriptions(sender, e);
            }
        }

        /// <summary>
        /// Called when [slaves changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void ToggleDevice(object sender, EventArgs e)
        {
            if (this.FireSubscriptionFired != null)
            {
                this.FireSubscriptionFired(sender, e);
            }
        }

        /// <summary>
        /// Resolves the grouping components of the sections in the blocks returned by the retriever.
        /// </summary>
        /// <param name="retriever">The retriever.</param>
        private IEnumerable<T> ResolveDrive<T>(Func<ProcessingBlockGroupingAwareFunction, IEnumerable<ProcessingBlock>> retriever)
            where T : IMasterSlaveGroupingComponent
        {
            PriroraAssert.Assert(retriever != null);

            // With no grouping components or no grouping aware function yet, an empty sequence is
            // returned instead of resolving blocks.
            if (_groupingComponents == null)
            {
                return Enumerable.Empty<T>();
            }

            ProcessingBlockGroupingAwareFunction slaveBlocks = UnregisterTreeNode;
            if (slaveBlocks == null)
            {
                return Enumerable.Empty<T>();
            }
            // Each resolved section contributes only those of its grouping components that are of
            // the requested type.
            return this.RebuildFile(retriever(slaveBlocks)).SelectMany(iscs => iscs._groupingComponents.OfType<T>());
        }

        /// <summary>
        /// Resolves the slaves.
        /// </summary>
        private IEnumerable<ProcessDesigner> ReduceCommand()
        {
            // This depends on the grouping aware function having been set; before that it is null
            // and this call cannot resolve slaves.
            return this.RebuildFile(this.UnregisterTreeNode.GetSlaveBlocks());
        }

        private IEnumerable<ProcessDesigner> RebuildFile(IEnumerable<ProcessingBlock> processingBlocks)
        {
            // Only blocks of type ToolbarInvoker are considered; any other block type is skipped.
            return processingBlocks.OfType<ToolbarInvoker>().Select(this.PrintStream);
        }
        #endregion

        #region IProvidesPadStatus Implementations

        /// <summary>
        /// Gets the pad amount.
        /// </summary>
        /// <value>
        /// The pad amount.
        /// </value>
        double IProvidesPadStatus.PadAmount
        {
            get
            {
                if (_regularityType.IsMasterRegularity())
                {
                    // For a master, the pad amount is the average of the enabled pad amount values
                    // of its slave sections, e.g. slaves at 10 and 20 give 15; disabled slaves are
                    // left out of the average.
                    double[] results = ReduceCommand().Where(inputSourceControlSection => inputSourceControlSection.LoadBitmap.OutputEnabled)
                        .Select(inputSourceControlSection => inputSourceControlSection.LoadBitmap.GenericFunction)
                        .OfType<ParameterControlIntRealGenericFunction>().Select(icf => icf.CurrentRealValue.RealValue).ToArray();

                    // With no enabled slave pad amounts the master falls through to the slave test
                    // and then to zero.
                    if (results.Any())
                    {
                        return results.Average();
                    }
                }

                if (_regularityType.IsSlaveRegularity())
                {
                    // This is a Slave regularity -- padding is based on pad amount parameter.
                    var piceegf = this.LoadBitmap.GenericFunction as ParameterControlIntRealGenericFunction;
                    // A slave reports its own pad amount only while that controller's output is
                    // enabled.
                    if (piceegf != null && this.LoadBitmap.OutputEnabled)
                    {
                        return piceegf.CurrentRealValue.RealValue;
                    }
                }

                // Zero is returned when no pad amount is available, so callers apply no pad
                // offset.
                return 0.0f;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is pad enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is pad enabled; otherwise, <c>false</c>.
        /// </value>
        bool IProvidesPadStatus.IsPadEnabled
        {
            get
            {
                var bpcbgf = this.LoadPane.GenericFunction as BoolParameterControlBoolGenericFunction;
                return bpcbgf != null && bpcbgf.CurrentBoolValue.BoolValue;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is auto pad enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is auto pad enabled; otherwise, <c>false</c>.
        /// </value>
        bool IProvidesPadStatus.IsAutoPadEnabled
        {
            get
            {
                var bpcbgf = this.GenerateOutline.GenericFunction as BoolParameterControlBoolGenericFunction;
                return bpcbgf != null && bpcbgf.CurrentBoolValue.BoolValue;
            }
        }
        #endregion

        /// <summary>
        /// Finds the section of the given block that matches this section.
        /// </summary>
        /// <param name="toolbarProcessingBlock">The toolbar processing block.</param>
        private ProcessDesigner PrintStream(ToolbarInvoker toolbarProcessingBlock)
        {
            {
                ProcessDesigner[] isc = toolbarProcessingBlock.Sections;
                // A section with an empty name is matched by sync object token, otherwise by name;
                // the first match wins and null is returned when the block has none.
                return !(this._name != string.Empty) ? isc.FirstOrDefault(this.RebuildForm) : isc.FirstOrDefault(this.HideSymbol);
            }
        }

        /// <summary>
        /// Determines whether the given section has the same name as this section.
        /// </summary>
        /// <param name="type">The type.</param>
        private bool HideSymbol(ProcessDesigner type)
        {
            return type._name == this._name;
        }

        /// <summary>
        /// Determines whether the given section has the same sync object token as this section.
        /// </summary>
        /// <param name="type">The type.</param>
        private bool RebuildForm(ProcessDesigner type)
        {
            return type._syncObjectToken == this._syncObjectToken;
        }

        /// <summary>
        /// Sets the parameter controllers factory when composed.
        /// </summary>
        [Export(typeof(IServerBootstrapComponent))]
        [PartCreationPolicy(CreationPolicy.Shared)]
        internal class ConfigList : ServerBootstrapComponent
        {
            [ImportingConstructor]
            private ConfigList(IBuildsInputSourceControlSectionParameterControllers builder)
            {
                // The factory is static, so this composed builder is shared by every section and
                // must be set before any section is constructed.
                ParameterControllersFactory = builder;
            }
        }
    }
}
