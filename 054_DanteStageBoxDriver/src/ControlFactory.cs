using System.Linq;

using DanteDotNet.Diagnostics;

using NetworkTypes.RoutingAssignerArgs;

using PRIRORA.Severity;

using SolraLor;
using SolraLor.Domains;
using PRIRORA.IODevice.Control;

using PRIRORA.TempestDante;
using TempestDante.IODevice;
using TempestDante.IODevice.Construction;
using TempestDante.IODevice.Control;

using UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>An audio channel driver for one output channel of a unit.</summary>
    internal sealed class ControlFactory : AudioChannel<AnalogueOutputParameterId>
    {
        /// <summary>
        /// Private so instances come only from EditToolboxAndJoinDirectory, which numbers them from
        /// 1.
        /// </summary>
        private ControlFactory(
            Slot slot,
            int index,
            ParameterRangeBuilder rangeBuilder)
            : base(
                new AudioChannelDomainsBuilder(slot, index, 1, IoStyle.DanteOutputChannel),
                rangeBuilder)
        {
        }

        #region IODevice.IODevice overrides

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DanteStageBox.Driver.OutputChannelDriver");

        /// <summary>
        /// Creates all OutputChannel instances for a unit.
        /// </summary>
        /// <param name="resources">
        /// Resources supplying the parameter range builder.
        /// </param>
        /// <param name="slot">
        /// The slot in the host that the unit is installed.
        /// </param>
        /// <param name="count">
        /// The number of output channels to create.
        /// </param>
        public static ControlFactory[] EditToolboxAndJoinDirectory(ResourceImporter resources, Slot slot, ushort count)
        {
            // One creator holds slot and resources so each channel is built from the same pair.
            var coll = new ChannelCreator
            {
                slot = slot,
                resources = resources
            };
            // Indices run 1..count, so count 3 gives channels 1, 2 and 3; count 0 gives an empty
            // array.
            return
                Enumerable.Range(1, count).Select(
                    coll.CreateChannel).ToArray();
        }

        public override SeverityTraceSource Trace
        {
            get
            {
                return trace;
            }
        }
        #endregion // IODevice.IODevice overrides

        /// <summary>
        /// Carries the shared arguments into the Select callback, which passes only the index.
        /// </summary>
        private sealed class ChannelCreator
        {
            public Slot slot;
            public ResourceImporter resources;

            internal ControlFactory CreateChannel(int index)
            {
                return
                    new ControlFactory(
                        slot,
                        index,
                        resources.ParameterRangeBuilder);
            }
        }
    }
}
