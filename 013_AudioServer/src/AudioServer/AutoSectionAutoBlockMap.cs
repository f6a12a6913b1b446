/*
 * Maps automation sections to the blocks that contain them, in both directions, from one
 * hand-written table of block-to-section sets. The static constructor inverts that table into a
 * section-to-block lookup and records the blocks, so every later lookup reads fixed data. The
 * extension methods answer three questions: which block owns a section, whether a block holds a
 * section, and which sections a block has.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal static class AutoSectionAutoBlockMap
    {
        /// <summary>
        /// This table is the single source for both lookups. Each section should appear under only
        /// one block, because the reverse lookup keeps whichever block is enumerated first.
        /// </summary>
        private static readonly Dictionary<AutoBlock, HashSet<AutoSection>> s_sectionsByBlock
            = new Dictionary<AutoBlock, HashSet<AutoSection>>
            {
                // DUT
                {AutoBlock.Input, new HashSet<AutoSection> {AutoSection.Input, AutoSection.Input2}},

                // Compressor
                {AutoBlock.Dynamics, new HashSet<AutoSection> {AutoSection.Gate, AutoSection.Compressor}},

                // DEQ
                {AutoBlock.EQ, new HashSet<AutoSection> {AutoSection.EQ, AutoSection.Filter}},

                // Generator
                {AutoBlock.Delay, new HashSet<AutoSection> {AutoSection.Delay}},

                // DynEQ
                {AutoBlock.Fader, new HashSet<AutoSection> {AutoSection.Fader, AutoSection.PathMute, AutoSection.Solo}},

                // Channel Volume
                {AutoBlock.Aux, new HashSet<AutoSection> {AutoSection.AuxSends}},

                // Loopback
                {AutoBlock.Bus, new HashSet<AutoSection> {AutoSection.DspStemBusRouting, AutoSection.DryStemBusRouting, AutoSection.DspMasterBusRouting, AutoSection.DryMasterBusRouting }},

                // Noise Gate
                {AutoBlock.Pan, new HashSet<AutoSection> {AutoSection.Panning}},
            };

        private static readonly Dictionary<AutoSection, AutoBlock> s_blockBySection = new Dictionary<AutoSection, AutoBlock>();
        private static readonly List<AutoBlock> s_blocks = new List<AutoBlock>();
        /// <summary>
        /// This shared empty set is returned for blocks missing from the table, so callers get an
        /// empty collection instead of null. Callers must not add to it, because every such block
        /// shares it.
        /// </summary>
        private static readonly HashSet<AutoSection> s_noSections = new HashSet<AutoSection>();

        static AutoSectionAutoBlockMap()
        {
            foreach (var pair in s_sectionsByBlock)
            {
                var block = pair.Key;

                foreach (var section in pair.Value)
                {
                    // A repeated section raises an assertion and is skipped, leaving its first
                    // block in the reverse lookup.
                    if (s_blockBySection.ContainsKey(section))
                    {
                        PriroraAssert.Assert(false, "AutoSectionAutoBlockMap: " + section.ToString() + " is specified for more than one AutoBlock.");
                        continue;
                    }

                    s_blockBySection.Add(section, block);
                }

                // Dictionary keys are unique, so Blocks lists each table key exactly once.
                s_blocks.Add(block);
            }
        }

        public static IReadOnlyList<AutoBlock> Blocks
        {
            get { return s_blocks; }
        }

        public static AutoBlock GetAutoBlock(this AutoSection section)
        {
            AutoBlock block;
            // Sections absent from the map give AutoBlock.Invalid instead of throwing.
            if (!s_blockBySection.TryGetValue(section, out block))
                return AutoBlock.Invalid;
            return block;
        }

        public static bool ContainsSection(this AutoBlock block, AutoSection section)
        {
            HashSet<AutoSection> sections;
            // Returns false both for a block with no entry and for a section outside that block's
            // set.
            return s_sectionsByBlock.TryGetValue(block, out sections) && sections.Contains(section);
        }

        public static ICollection<AutoSection> GetAutoSections(this AutoBlock block)
        {
            HashSet<AutoSection> sections;
            // Returns the table's own set rather than a copy, so changing it would change every
            // later lookup.
            if (s_sectionsByBlock.TryGetValue(block, out sections))
                return sections;

            return s_noSections;
        }
    }
}
