/*
 * Drives the analogue output channels of a slot and adds no handlers of its own. The base class
 * builds each channel's output parameters from its slot, number and range builder, and Discover
 * creates one driver per channel.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SB_32_24;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_32_24.Driver
{
    internal sealed class AnalogueOutputChannelDriver : AudioChannel<AnalogueOutputParameterId>
    {
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("SB_32_24.Driver.AnalogueOutputChannelDriver");
        #region Constructors

        /// <summary>
        /// Internal use only - should not be instantiated by third-party code.
        /// </summary>
        private AnalogueOutputChannelDriver( Slot slot, int number, ResourceImporter resources )
            : base(new AudioChannelDomainsBuilder(slot, number, 1, IoStyle.Output), resources.ParameterRangeBuilder)
        {

        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Internal use only - should not be called by third-party code.
        /// </summary>
        public static AnalogueOutputChannelDriver[] Discover( ResourceImporter resources, Slot slot, ushort number )
        {
            // Channels are numbered from 1, so number 3 gives channels 1 to 3 and 0 gives an empty
            // array. Unlike the input drivers, this method checks neither its arguments nor the
            // resulting array.
            return Enumerable.Range( 1, number ).Select( n => new AnalogueOutputChannelDriver( slot, n, resources ) ).ToArray();
        }
        #endregion

        #region Overrides
        public override SeverityTraceSource Trace { get { return TraceSource; } }
        #endregion

    }
}
