/*
 * Wraps one analogue output channel on an SB_16_12 slot. Unlike the input drivers it holds no gain
 * handlers or ownership enforcer: it builds domains for one output channel, exposes the Name and
 * Label parameters and supplies its trace source. RebuildDevice is the only factory and returns
 * one driver per channel number on the slot.
 */
#region Using Directives

using PRIRORA.WelveZo.Ownership;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SB_16_12;
using PRIRORA.TalbeVik.IO;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;
using System;
using System.Linq;

#endregion


namespace SB_16_12.Driver
{
    /// <summary>
    /// The driver/wrapper for an instance of an analogue
    /// <see cref="PRIRORA.SolraLor.Directionality.Output"/> <see cref="PRIRORA.SolraLor.Channels.IAudioChannel"/> on SB_16_12.
    /// </summary>
    internal sealed class AnalogueOutputChannelDriver
        : AudioOutputChannel<AnalogueOutputParameterId>
    {
        #region Fields

        /// <summary>
        /// Returned by the Trace override, so one source is shared by every output channel driver.
        /// </summary>
        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource($"{nameof(SB_16_12)}.{nameof(Driver)}.{nameof(AnalogueOutputChannelDriver)}");

        #endregion

        #region Constructors

        /// <summary>
        /// Private so drivers come only from RebuildDevice; each gets domains for one output
        /// channel with the given number, and unlike the input drivers the body does no further
        /// setup and does not call RefreshName.
        /// </summary>
        private AnalogueOutputChannelDriver(
            Slot slot,
            int number)
            : base(
                new AudioChannelDomainsBuilder(
                    slot,
                    number,
                    1,
                    IoStyle.Output
                    ))
        {
        }
        #endregion

        #region Properties

        /// <summary>
        /// Numbers channels from 1, so count 4 yields drivers 1 to 4 and count 0 an empty array;
        /// the asserts check that the length matches count and that every entry is non-null.
        /// </summary>
        public static AnalogueOutputChannelDriver[] RebuildDevice(Slot slot, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");

            var result =
                Enumerable
                .Range(1, count)
                .Select(i => new AnalogueOutputChannelDriver(slot, i))
                .ToArray();
            PriroraAssert.Assert(
                result.Length == count
                , "returnValue.Length == count"
            );
            PriroraAssert.Assert(
                PriroraAssert.ForAll(result, x => x != null)
                , "returnValue.All(!null)"
            );

            return result;
        }

        #endregion

        #region Implementation of DanteDeviceIO<WrappedDeviceParameter<AnalogueOutputParameterId>,AnalogueOutputParameterId>

        /// <summary>
        /// A string name parameter
        /// </summary>
        [System.Diagnostics.Contracts.Pure]
        public override PRIRORA.TempestDante.IODevice.Control.StringDeviceParameter NameParameter
        {
            get
            {
                // Looked up by identifier on each access rather than cached; the assert flags a
                // domain set without a Name parameter.
                var result =
                    GetDeviceParameter<PRIRORA.TempestDante.IODevice.Control.StringDeviceParameter>(
                        AnalogueOutputParameterId.Name
                        );

                PriroraAssert.Assert(result != null);

                return result;
            }
        }

        /// <summary>
        /// A string label parameter
        /// </summary>
        [System.Diagnostics.Contracts.Pure]
        public override PRIRORA.TempestDante.IODevice.Control.StringDeviceParameter LabelParameter
        {
            get
            {
                // Same lookup for Label; a missing parameter is reported by the assert rather than
                // by a null check in callers.
                var result =
                    GetDeviceParameter<PRIRORA.TempestDante.IODevice.Control.StringDeviceParameter>(
                        AnalogueOutputParameterId.Label
                        );

                PriroraAssert.Assert(result != null);

                return result;
            }
        }
        #endregion

        #region Implementation of AudioOutputChannel<AnalogueOutputParameterId>

        /// <summary>
        /// Gets the severity trace source to use for this object instance
        /// </summary>
        public override SeverityTraceSource Trace => Log;

        #endregion

    }
}
