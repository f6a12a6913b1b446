/*
 * Builds the digital input channel drivers in pairs. The static method takes count / 2 pair
 * indices. For each one the factory makes one RensaviaAudioChannelDomainsProvider for the slot and
 * index, then creates one driver for each entry of RensaviaAudioHelpers.NumbersInPair from that
 * provider. Each driver works out its mono channel number from its NetIO index and its first net
 * component index, caches it for Number, then creates a local ownership enforcer for the IOwnable
 * context and refreshes its name. Dispose releases the enforcer before the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo.Ownership;

using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik.IO;
using RensaviaAudioHelpers = PRIRORA.TalbeVik.IO.RensaviaAudioHelpers;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class DigitalInputChannelDriver : AudioInputChannel<DigitalInputParameterId>
                                                    , ITransmittedChannel
                                                    , IOwnable
    {
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource(
                "MixedFormatStageBox.Driver.DigitalInputChannelDriver");

        private readonly LocalOwnershipEnforcer<DigitalInputParameterId> currentPath;
		/// <summary>
		/// Set once in the constructor. The Number override returns it in place of the base
		/// numbering.
		/// </summary>
		private readonly ushort channelNumber;

        

        /// <summary>
        ///     Creates all of the DigitalInputChannelDrivers.
        /// </summary>
        public static DigitalInputChannelDriver[] DigitalInputChannelDrivers(Slot slot,
                                                                                    ushort count)
        {
            DigitalInputChannelDriverFactory f =
                new DigitalInputChannelDriverFactory();
            f.slot = slot;

            PriroraAssert.Assert(f.slot != null);

            // Count 8 gives pair indices 1 to 4, and SelectMany flattens each pair's drivers into
            // one array in pair order. Integer division drops any remainder, so the assertion
            // below checks that the pairs together produced exactly count drivers.
            DigitalInputChannelDriver[] result =
                Enumerable.Range(1, count / 2)
                          .SelectMany(f.Build)
                          .ToArray();

			PriroraAssert.Assert(result.Length == count, "result.Length == channelCount");

			return result;
        }

        private DigitalInputChannelDriver(IProvidesChannelDomains providesChannelDomains)
        : base(providesChannelDomains)
        {
			// Reads NetIO and NetComponents, which the base constructor has already set from the
			// domains provider. First throws InvalidOperationException if there are no net
			// components.
			channelNumber = RensaviaAudioHelpers.GetMonoChannelNumber(NetIO.Index, NetComponents.First().Index);

            // Created after the channel number so that the enforcer is built on a fully
            // constructed driver. Dispose releases it.
            this.currentPath = this.BuildLocalOwnershipEnforcer();

            this.RefreshName();
        }

        #region IOwnable Members

        IOwnershipContext IOwnable.OwnershipContext => this.currentPath.OwnershipContext;

        #endregion

		public override ushort Number => channelNumber;


        public override StringDeviceParameter NameParameter
        {
            get
            {
                StringDeviceParameter result =
                    this.GetDeviceParameter<StringDeviceParameter>(
                        DigitalInputParameterId.Name);
                PriroraAssert.Assert(result != null);
                return result;
            }
        }


        public override StringDeviceParameter LabelParameter
        {
            get
            {
                StringDeviceParameter result =
                    this.GetDeviceParameter<StringDeviceParameter>(
                        DigitalInputParameterId.Label);
                PriroraAssert.Assert(result != null);
                return result;
            }
        }


        #region AudioChannelDriver overloads

        public override SeverityTraceSource Trace => DigitalInputChannelDriver.trace;

        protected override string ParameterNamePrefix => "MixedFormatStageBox.DigitalInput.";

        public override DomainId? OwnershipDomainId
        {
            get
            {
                return DomainId.DigitalInputChannel;
            }
        }

        protected override void Dispose(Boolean disposing)
        {
            try
            {
                // The enforcer is released only when disposing is true, and the finally block runs
                // base.Dispose even if that release throws.
                if(disposing)
                {
                    this.currentPath.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion



        #region Nested type: DigitalInputChannelDriverFactory

        private sealed class DigitalInputChannelDriverFactory
        {
            public Slot slot;

            internal IEnumerable<DigitalInputChannelDriver> Build(int index)
            {
				// One provider serves the whole pair. The 1-based pair index is cast to uint for
				// it, and the style is Input.
				RensaviaAudioChannelDomainsProvider builder = new RensaviaAudioChannelDomainsProvider(slot,
                                                                                            (uint)index,
                                                                                            NetworkTypes.RoutingAssignerArgs.IoStyle.Input,
                                                                                            1);

                // Select is lazy, so the drivers are created when ToArray in
                // DigitalInputChannelDrivers enumerates the sequence. Every driver in the pair
                // reads its domains from the same captured provider.
                return RensaviaAudioHelpers.NumbersInPair.Select(i => new DigitalInputChannelDriver(builder.GetDomainsProvider(i)));
            }
        }

        #endregion
    }
}
