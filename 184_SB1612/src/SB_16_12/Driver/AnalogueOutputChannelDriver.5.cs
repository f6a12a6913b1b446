/*
 * Represents one analogue output channel of a slot and adds no state beyond its static trace
 * source. The private constructor hands the base class a domains builder for the Output routing
 * style with a count of 1. The static Build factory creates drivers numbered 1 to count. The name
 * and label properties look up their parameters by id and assert that each one is found.
 */
using System;
using System.Linq;

using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.SB_16_12;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;

namespace SB_16_12.Driver
{
    /// <summary>
    ///     A representation of a SB_16_12 analogue output channel appropriate for use by DSM devices.
    ///     These Analogue outputs can be either Line or SpeakerCal (Speaker calibrated output), depending
    ///     on the AnalogueOutputModeDeviceParameter value.
    /// </summary>
    internal sealed class AnalogueOutputChannelDriver : AudioOutputChannel<AnalogueOutputParameterId>
    {
        #region Private Constructors

        /// <summary>
        /// Unlike the input drivers, this constructor sets up no gain handlers, ownership or name
        /// refresh; everything comes from the base class and the builder.
        /// </summary>
        private AnalogueOutputChannelDriver(Slot parent, int number) : base(new AudioChannelDomainsBuilder(
                                                                   parent,
                                                                   number,
                                                                   1,
                                                                   RoutingAssignerArgs.IoStyle.Output))
        {
        }

        #endregion

        #region Private Static Fields

        /// <summary>
        /// One trace source is shared by every output channel and returned through Trace.
        /// </summary>
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("SB_16_12.Driver.AnalogueOutputChannelDriver");

        #endregion

        #region Public Static Methods

        /// <summary>
        ///     Builds the list of 'count' continuous SB_16_12 output channels.
        /// </summary>
        public static AnalogueOutputChannelDriver[] Build(Slot slot, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");

            // Channel numbers start at 1, so a count of 8 yields drivers 1 through 8, and a count
            // of 0 yields an empty array.
            AnalogueOutputChannelDriver[] returnValue = Enumerable.Range(1, count)
                                                                  .Select(
                                                                      channelNumber =>
                                                                          new AnalogueOutputChannelDriver(
                                                                              slot, channelNumber))
                                                                  .ToArray();

            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");

            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, channel => channel != null), "returnValue.All(!null)");

            return returnValue;
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets the device name parameter.
        /// </summary>
        public override StringDeviceParameter NameParameter
        {
            get
            {
                // The lookup is repeated on every get rather than cached, and a missing parameter
                // trips the assert instead of returning null silently.
                var returnValue = GetDeviceParameter<StringDeviceParameter>(AnalogueOutputParameterId.Name);

                PriroraAssert.Assert(returnValue != null);

                return returnValue;
            }
        }

        /// <summary>
        ///     Gets the device label parameter.
        /// </summary>
        public override StringDeviceParameter LabelParameter
        {
            get
            {
                var returnValue = GetDeviceParameter<StringDeviceParameter>(AnalogueOutputParameterId.Label);

                PriroraAssert.Assert(returnValue != null);

                return returnValue;
            }
        }

        /// <summary>
        ///     See <see cref="DanteDeviceIO.Trace" />
        /// </summary>
        public override SeverityTraceSource Trace => traceSource;

        #endregion
    }
}
