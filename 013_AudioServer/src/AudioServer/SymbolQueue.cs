/*
 * An abstract processing block that owns a set of XmlFileTree sections and exposes them, along
 * with its slave blocks, through ConfigEditor. The constructor subscribes to the usage's
 * InUseChanged event and adds the grouping-aware function. A subclass must then call DisposeLine,
 * which links each section to that function, resolves it, and registers the generic function of
 * every ParameterController with the block. Sections stays null until DisposeLine runs, so
 * OnUsageChanged, DeleteVector and ReduceActivator depend on that call having happened. When the
 * usage stops being in use, RebuildNetwork runs on every section.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// A PB that manages a SC. It contains its slave PBs, which reflect the channels of the SC.
    /// </summary>
    internal abstract class SymbolQueue : ProcessingBlock, ConfigEditor
    {
        private readonly ISwitchableUsage _usage;

        /// <summary>
        /// Maps mapping-key names to LED colours. Only HpfIn gets a colour (Orange); every other
        /// controller is stored with a null colour.
        /// </summary>
        private readonly Dictionary<string, LedColourType> _parameterColours = new Dictionary<string, LedColourType>
            {
                {
                    "HpfIn",
                    LedColourType.Orange
                }
            };

        protected SymbolQueue(ISwitchableUsage usage, AssignerRegularity regularity, int index,
            AutoSection autoSection, LedColourType ledColour = LedColourType.Green)
            : base(regularity, index, autoSection, ledColour, false, false)
        {
            PriroraAssert.Assert(usage != null);
            _usage = usage;
            usage.InUseChanged += OnUsageChanged;
            // DisposeLine reads LoadServer, which asserts that a grouping-aware function exists,
            // so this call in the constructor comes before any section setup.
            AddGroupAwareFunction();
        }

        public ProcessingBlockGroupingAwareFunction LoadServer
        {
            get
            {
                ProcessingBlockGroupingAwareFunction function = GroupingAwareFunction;
                PriroraAssert.Assert(function != null, "Source control processing block must have a grouping-aware function");
                return function;
            }
        }

        protected internal XmlFileTree[] Sections { get; private set; }

        protected void DisposeLine(IEnumerable<XmlFileTree> sections)
        {
            PriroraAssert.Assert(sections != null);
            PriroraAssert.Assert(PriroraAssert.ForAll(sections, (XmlFileTree section) => section != null));
            // The sequence is turned into an array once, so Sections stays fixed even if the
            // caller's collection changes later.
            Sections = sections.ToArray();
            foreach (XmlFileTree section in Sections)
            {
                // Within each section, LoadServer is assigned before ResolveToolbox and
                // ExtractTeltanex run.
                section.LoadServer = LoadServer;
                section.ResolveToolbox();
                // Only master-regularity blocks call ExtractTeltanex on their sections.
                if (AssignerRegularityHelper.IsMasterRegularity(Regularity))
                {
                    section.ExtractTeltanex();
                }
            }
            // Runs only after every section is set up. It flattens each section's
            // UnregisterNetwork items and keeps only the ParameterController ones.
            foreach (
                ParameterController controller in
                    from m in Sections.SelectMany((XmlFileTree section) => section.UnregisterNetwork)
                                            where m is ParameterController
                                            select (ParameterController)m)
            {
                LedColourType mappedColour;
                // A name of "HpfIn" gives Orange; any other name gives null.
                LedColourType? colour = _parameterColours.TryGetValue(controller.MappingKey.Name, out mappedColour)
                    ? mappedColour
                    : (LedColourType?)null;
                base.StoreFunction(controller.GenericFunction, colour);
            }
        }

        IEnumerable<ClientScope> ConfigEditor.ReduceActivator
        {
            get { return Sections; }
        }

        public ConfigEditor EnableLine(int index)
        {
            ProcessingBlock[] slaves = LoadServer.GetSlaveBlocks().ToArray();
            // The slave list is fetched fresh on each call. An index at or past the end returns
            // null, a negative index throws IndexOutOfRangeException, and a slave that is not a
            // ConfigEditor throws InvalidCastException.
            return index >= slaves.Length ? null : (ConfigEditor)slaves[index];
        }

        public IEnumerable<ConfigEditor> ProcessDisk
        {
            // The cast is lazy, so a slave that is not a ConfigEditor throws only when enumeration
            // reaches it.
            get { return LoadServer.GetSlaveBlocks().Cast<ConfigEditor>(); }
        }

        public IProvidesParameterControl DeleteVector(int index)
        {
            // Uses the same bounds rule as EnableLine and builds a new PluginStack around this
            // block and the index on every call.
            return index >= Sections.Length ? null : new PluginStack(this, index);
        }

        private void OnUsageChanged(object sender, EventArgs e)
        {
            // Only a change to not-in-use triggers the rebuild; becoming in use does nothing.
            if (_usage.InUse)
            {
                return;
            }
            foreach (XmlFileTree section in Sections)
            {
                section.RebuildNetwork();
            }
        }
    }
}
