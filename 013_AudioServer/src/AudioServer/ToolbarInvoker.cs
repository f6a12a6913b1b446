using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// Superclass for abstract source control processing blocks that support source control slaves
    /// </summary>
    internal abstract class ToolbarInvoker : ProcessingBlock, RegistryService
    {
        /// <summary>
        /// Parameter family determining the defaults for this item
        /// </summary>
        private readonly ISwitchableUsage parameterFamily;

        /// <summary>
        /// The source control sections as assigned to this block.
        /// </summary>
        private ProcessDesigner[] sections;

        /// <summary>
        /// Dictionary of monitors to LED colours.
        /// </summary>
        private readonly Dictionary<string, LedColourType> monitorLedColours = new Dictionary<string, LedColourType>
            {
                { "HpfIn", LedColourType.Orange }
            };

        /// <summary>
        /// Initialises a new instance of the <see cref="ToolbarInvoker"/> class.
        /// </summary>
        /// <param name="parameterFamily">
        /// Gets a value indicating parameter family determining the defaults for this item.
        /// </param>
        /// <param name="regularity">
        /// Assigner mode (Master or Slave) for the source control processing block.
        /// </param>
        /// <param name="instanceCount">
        /// The number of instances of this block type in the console's signal flow.
        /// </param>
        /// <param name="blockType">
        /// The type of block to be displayed to the user.
        /// </param>
        /// <param name="sharedMonitorColour">
        /// The colour to display on shared monitor sections.
        /// </param>
        protected ToolbarInvoker(
            ISwitchableUsage parameterFamily,
            AssignerRegularity regularity,
            int instanceCount,
            AutoSection blockType,
            LedColourType sharedMonitorColour = LedColourType.NotSet)
            : base(regularity, instanceCount, blockType, sharedMonitorColour, false, false)
        {
            // The family is required because its InUseChanged event drives the section reset
            // below.
            PriroraAssert.Assert(parameterFamily != null);
            this.parameterFamily = parameterFamily;
            // The handler reads Sections, so the event must not fire before AllocateImage has
            // assigned them.
            parameterFamily.InUseChanged += OnParameterFamilyInUseChanged;
            // Must run before any call to UnregisterTreeNode, whose getter asserts the
            // grouping-aware function exists.
            AddGroupAwareFunction();
        }

        /// <summary>
        /// Gets the grouping-aware function for this block.
        /// </summary>
        /// <exception cref="PriroraAssert.PriroraAssertionFailureException">
        /// Grouping aware function does not exist.
        /// </exception>
        public ProcessingBlockGroupingAwareFunction UnregisterTreeNode
        {
            get
            {
                var groupingAwareFunction = GroupingAwareFunction;
                // Returned on every access; callers rely on it never being null.
                PriroraAssert.Assert(groupingAwareFunction != null, "Source control processing block must have a grouping-aware function");

                return groupingAwareFunction;
            }
        }

        /// <summary>
        /// Gets the source control sections as assigned to this block.
        /// </summary>
        protected internal ProcessDesigner[] Sections
        {
            get
            {
                return sections;
            }
            private set
            {
                sections = value;
            }
        }

        /// <summary>
        /// Allocate Source Control sections to this block
        /// </summary>
        /// <param name="sectionsToAssign">
        /// The Source Control Sections to be assigned.
        /// </param>
        /// <exception cref="PriroraAssert.PriroraAssertionFailureException">
        /// One or more of the Source Control Sections were not present.
        /// </exception>
        /// <exception cref="PriroraAssert.PriroraAssertionFailureException">
        /// 'sections' must not be null
        /// </exception>
        protected void AllocateImage(IEnumerable<ProcessDesigner> sectionsToAssign)
        {
            PriroraAssert.Assert(sectionsToAssign != null);
            // Checked up front so no section gets wired when any entry is null.
            PriroraAssert.Assert(PriroraAssert.ForAll(sectionsToAssign, section => section != null));

            // Copied to an array so later enumerations see a fixed set even if the source sequence
            // is lazy.
            Sections = sectionsToAssign.ToArray();

            // Add switch/fader groups
            foreach (var section in Sections)
            {
                // The grouping-aware function is set before NavigateRegistry, which runs straight
                // after on the same section.
                section.UnregisterTreeNode = UnregisterTreeNode;
                section.NavigateRegistry();

                // Slaves must add their user-switchable parameters
                if (AssignerRegularityHelper.IsMasterRegularity(Regularity))
                {
                    // Only master-regularity blocks call ExtractDomain.
                    section.ExtractDomain();
                }
            }

            // Add controllers and monitors
            foreach (ParameterController controller in Sections.SelectMany(section => section.DisposeOptions).OfType<ParameterController>())
            {
                // Only controllers whose mapping name appears in monitorLedColours get a colour;
                // e.g. "HpfIn" gives Orange.
                var found = monitorLedColours.TryGetValue(controller.MappingKey.Name, out var colour);
                // A null colour is passed for names with no entry, leaving those functions without
                // an indicator colour.
                StoreFunction(controller.GenericFunction, found ? colour : default(LedColourType?));
            }
        }

        /// <inheritdoc />
        IEnumerable<ServerManager> RegistryService.ShowDeployment => Sections;

        /// <inheritdoc />
        public RegistryService AllocateProcess(int slaveIndex)
        {
            var slaveBlocks = UnregisterTreeNode.GetSlaveBlocks().ToArray();

            // Indexes past the end give null instead of throwing; a negative index is not checked
            // and would throw.
            if (slaveIndex >= slaveBlocks.Length)
            {
                return default;
            }

            // The cast throws if a slave block does not implement RegistryService.
            return (RegistryService)slaveBlocks[slaveIndex];
        }

        /// <inheritdoc />
        public IEnumerable<RegistryService> EditSolution => UnregisterTreeNode.GetSlaveBlocks().Cast<RegistryService>();

        /// <inheritdoc />
        public IProvidesParameterControl ClearAssembly(int sectionIndex)
        {
            // Mirrors AllocateProcess: an out-of-range section gives null rather than a provider;
            // Sections must already be assigned.
            if (sectionIndex >= Sections.Length)
            {
                return default;
            }
            return new StoreInvoker(this, sectionIndex);
        }

        /// <summary>
        /// Handles the <see cref="ISwitchableUsage.InUseChanged"/> event.
        /// </summary>
        /// <param name="sender">
        /// The event sender.
        /// </param>
        /// <param name="e">
        /// The event arguments
        /// </param>
        private void OnParameterFamilyInUseChanged(object sender, System.EventArgs e)
        {
            // Sections are reset only when the family stops being in use; becoming in use needs no
            // action.
            if (parameterFamily.InUse)
            {
                return;
            }

            // Sections is null until AllocateImage has run, so an earlier event would throw here.
            foreach (var section in Sections)
            {
                section.ReplaceComponent();
            }
        }
    }
}
