/*
 * Builds the digital output channel drivers in pairs, in the same way as the digital inputs but
 * with the Output style. The static method creates count / 2 pair indices. For each one the
 * factory makes one RensaviaAudioChannelDomainsProvider and one driver for each entry of
 * RensaviaAudioHelpers.NumbersInPair. Each driver computes its mono channel number once, from its
 * NetIO index and first net component index, and returns it from Number. There is no ownership
 * enforcer and no Dispose override.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik.IO;
using RensaviaAudioHelpers = PRIRORA.TalbeVik.IO.RensaviaAudioHelpers;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class DigitalOutputChannelDriver : AudioOutputChannel<DigitalOutputParameterId>
    {
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource(
                "MixedFormatStageBox.Driver.DigitalOutputChannelDriver");

	    /// <summary>
	    /// Set once in the constructor and returned by the Number override.
	    /// </summary>
	    private readonly ushort channelNumber;

        /// <summary>
        ///     Creates all of the DigitalOutputChannelDrivers.
        /// </summary>
        public static DigitalOutputChannelDriver[] DigitalOutputChannelDrivers(Slot slot,
                                                                                      ushort count)
        {
            DigitalOutputChannelDriverFactory f =
                new DigitalOutputChannelDriverFactory();
            f.slot = slot;

            PriroraAssert.Assert(f.slot != null, "slot != null");

            // Count 4 gives pair indices 1 and 2, and SelectMany joins the drivers of each pair in
            // order. Because of integer division, the assertions below check the total length and
            // that no entry is null.
            DigitalOutputChannelDriver[] result =
                Enumerable.Range(1, count / 2)
                          .SelectMany(f.Build)
                          .ToArray();

			PriroraAssert.Assert(result.Length == count);
            PriroraAssert.Assert(PriroraAssert.ForAll(result, c => c != null));

	        return result;
        }

        private DigitalOutputChannelDriver(IProvidesChannelDomains outputCollection)
        : base(outputCollection)
        {
			// Uses NetIO and NetComponents set by the base constructor. First throws
			// InvalidOperationException if there are no net components.
			channelNumber = RensaviaAudioHelpers.GetMonoChannelNumber(NetIO.Index, NetComponents.First().Index);
		}

		public override ushort Number => channelNumber;

        public override StringDeviceParameter NameParameter
        {
            get
            {
                StringDeviceParameter result =
                    this.GetDeviceParameter<StringDeviceParameter>(
                        DigitalOutputParameterId.Name);
                // Asserts that the Name lookup found a parameter before returning it.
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
                        DigitalOutputParameterId.Label);
                PriroraAssert.Assert(result != null);
                return result;
            }
        }


        #region AudioChannelDriver overloads

        public override SeverityTraceSource Trace => DigitalOutputChannelDriver.trace;

        protected override string ParameterNamePrefix => "MixedFormatStageBox.DigitalOutput.";

        #endregion



        #region Nested type: DigitalOutputChannelDriverFactory

        private sealed class DigitalOutputChannelDriverFactory
        {
            public Slot slot;

            internal IEnumerable<DigitalOutputChannelDriver> Build(int index)
            {
	            // A single provider is shared by both drivers of the pair, built from the slot,
	            // the pair index cast to uint, and the Output style.
	            var builder = new RensaviaAudioChannelDomainsProvider(slot, (uint)index, NetworkTypes.RoutingAssignerArgs.IoStyle.Output, 1);

                // This sequence is evaluated lazily; the drivers are created only when ToArray
                // enumerates it.
                return RensaviaAudioHelpers.NumbersInPair
                                      .Select(i => new DigitalOutputChannelDriver(builder.GetDomainsProvider(i)));
            }
        }

        #endregion
    }
}
