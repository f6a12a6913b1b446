/*
 * Builds an A/B options set from a path's group-host block. It pairs suffix labels with that
 * block's functions to create sections, and sets up forwarding so that a source-select value
 * reaches every prefix and suffix function. It then assigns a listener to the "LinkAB" control.
 * Prepare events record whether the link output is valid, and later display events link or unlink
 * the first two sections' functions only while it is valid.
 */
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.GenericFunctionLib;

namespace AudioServer
{
    internal class MemoryInfo : OptionsSet 
    {
        public MemoryInfo(AssignerRegularity regularity, int regular, AutoSection autoSection, Path path, 
                         LedColourType ledColour = LedColourType.Green)
            : base(path, regularity, regular, autoSection, ledColour)
        {

            CreateSections(path);
            CreateSourceForwarding();

            AutoEventAssignerControl actrl = new AutoEventAssignerControl("Automatic", AssignerRegularity.ProcessingBlock, 0, 0);
            actrl.PrepareChanged += this.OnLinkPrepareChanged;
            actrl.DisplayChanged += this.OnLinkDisplayChanged;
            // The listener is attached to "LinkAB" for this block's regularity and regular.
            Assigner.TheAssigner.AssignByName(actrl, "LinkAB", regularity, regular, 0, AssignerFunctionLocation.Here);
        }

        /// <summary>
        /// Sections[0] and Sections[1] assume that CreateSections produced at least two sections.
        /// </summary>
        internal ConfigFactory AttachEmulator
        {
            get { return this.Sections[0]; }
        }

        internal ConfigFactory ToggleTextFile
        {
            get { return this.Sections[1]; }
        }

        private void CreateSections(Path path)
        {
            // The group-host block must be a ComponentTree; otherwise the "as" cast gives null and
            // reading CleanForm throws.
            var functions = (path.GetProcessingBlock(Path.ProcessingBlockType.GroupHost) as ComponentTree).CleanForm;

            // Zip pairs each suffix label with a function and stops at the shorter of the two
            // sequences.
            var items = ComponentTree.CloseAssistant.Zip(functions, this.CreateSection);

            this.PublishMenu(items.ToArray());
        }

        private void CreateSourceForwarding()
        {
            string[] suffixes = ComponentTree.CloseAssistant.ToArray();

            FunctionId sendFunctionId = new FunctionId("SourceABSelect", Regularity, Regular, 0);

            // Every prefix from both name lists is combined with every suffix; prefix "P" with
            // suffixes "A" and "B" forwards to "PA" and "PB".
            var mapList =
                from prefix in ConfigFactory.NavigateDisk.Concat(ResourceQueue.ProcessDrive)
                select new ReferenceScope<string, int, AssignerRegularity, FunctionId[]>(
                    prefix, this.Regular, this.Regularity,
                    suffixes.Select(suffix => new FunctionId(prefix + suffix, this.Regularity, this.Regular, 0)).ToArray());

            foreach (var forwarding in mapList)
            {
                // The lambda turns the enum value into a zero-based index by subtracting one, so
                // an enum value of 1 selects index 0.
                new FunctionForwardingAssignerFunction<EnumValueEventArgs<ChannelSource>>(
                    forwarding.ForwardingFunctionName,
                    forwarding.ForwardingFunctionRegularity,
                    forwarding.ForwardingFunctionRegular,
                    0,
                    sendFunctionId,
                    AssignerFunctionLocation.Here,
                    val => (int)val.EnumValue - 1,
                    AssignerFunctionLocation.Here,
                    forwarding.ForwardedFunctionIDs);
            }
        }

        /// <summary>
        /// Set by prepare events and checked by display events, so a display event is acted on only
        /// after a prepare event that did not mark the output invalid.
        /// </summary>
        bool m_linkOutputValid = false;
        void OnLinkPrepareChanged(object sender, PrepareEventArgs e)
        {
            ComponentTree.activeSession.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, 
                                                     "{0} got link status prepare from {1}: {2}", this, sender, e);
            // Any validity other than OutputInvalid counts as valid.
            m_linkOutputValid = !(e.OutputValid == OutputValidity.OutputInvalid);
        }

        void OnLinkDisplayChanged(object sender, ValueEventArgs e)
        {
            ComponentTree.activeSession.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                                                     "{0} got link status display from {1}: {2}", this, sender, e);

            if (m_linkOutputValid == true)
            {
                LedValueEventArgs linkStatus = (LedValueEventArgs)e;

                // Any LED state other than Off links the two sections; Off unlinks each section
                // separately.
                if (linkStatus.LedStatus != LedStatus.Off)
                {
                    ActionLink.LinkWith(
                        AttachEmulator.ActionLinkableFunctions,
                        ToggleTextFile.ActionLinkableFunctions);

                }
                else
                {
                    ActionLink.Unlink(AttachEmulator.ActionLinkableFunctions);
                    ActionLink.Unlink(ToggleTextFile.ActionLinkableFunctions);
                }
            }
        }

        private ConfigFactory CreateSection(string label, RealGenericFunction function)
        {
            return new ConfigFactory(this, 0, label, function);
        }
    }
}
