using System;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik.IO;
using RensaviaAudioHelpers = PRIRORA.TalbeVik.IO.RensaviaAudioHelpers;
using PRIRORA.SolraLor.Domains;
using static System.Linq.Enumerable;
using Control = PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.SB_32_24.Driver
{
    /// <summary>
    /// Digital output channel driver for SB_32_24 devices.
    /// </summary>
	internal sealed class DigitalOutputChannelDriver : AudioOutputChannel<DigitalOutputParameterId>
	{
        private static readonly SeverityTraceSource log =
            new SeverityTraceSource("SB_32_24.Driver.DigitalOutputChannelDriver");

        /// <summary>
        /// The mono channel number.
        /// </summary>
        private readonly ushort channelNumber;

        /// <summary>
        /// Initializes a new instance of the <see cref="DigitalOutputChannelDriver"/> class.
        /// </summary>
        /// <param name="domainsProvider">Domains provider.</param>
        private DigitalOutputChannelDriver(IProvidesChannelDomains domainsProvider)
            : base(domainsProvider)
            {
            // The number is computed once here from the IO index and the first net component, so
            // the channel must have at least one net component when constructed, or First throws.
            this.channelNumber =
                RensaviaAudioHelpers.GetMonoChannelNumber(this.NetIO.Index, this.NetComponents.First().Index);
            }

        /// <summary>
        /// Creates the digital output channels of the given slot, two channels per pair.
        /// </summary>
        /// <param name="slot">Slot holding the channels.</param>
        /// <param name="count">Number of channels to create.</param>
        /// <returns>The created channels.</returns>
        public static DigitalOutputChannelDriver[] CreateChannels(Slot slot, ushort count)
        {
            PriroraAssert.Assert(slot != null, @"slot != null");
            // Integer division drops an odd remainder, so an odd count yields one channel fewer
            // than asked and the length assertion below fails; a count of 0 or 1 yields an empty
            // range.
            var returnValue = Range(1, count / 2)
             .SelectMany(pairNumber =>
             {
                 // One domains provider is shared by both channels of a pair; pair numbers start
                 // at 1, so a count of 16 gives pairs 1 to 8.
                 var pairProvider = new RensaviaAudioChannelDomainsProvider(
                     slot, (uint)pairNumber, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Output, 1u);
                 // Each pair expands into one channel per entry of NumbersInPair, so the total
                 // equals count only when that holds two entries.
                 return RensaviaAudioHelpers.NumbersInPair
                     .Select(numberInPair => new DigitalOutputChannelDriver(
                         pairProvider.GetDomainsProvider(numberInPair)));
             })
             .ToArray();
            // Guards the pairing arithmetic: with count 16 and two numbers per pair, 8 pairs must
            // produce exactly 16 channels.
            PriroraAssert.Assert(returnValue.Length == count, @"returnValue.Length == count");
            PriroraAssert.Assert(
                PriroraAssert.ForAll(returnValue, channel => channel != null), @"returnValue.All(!null)");
            return returnValue;
        }

        /// <summary>
        /// Gets the number.
        /// </summary>
        /// <value>The number.</value>
		public override ushort Number
		{
			get
			{
                return this.channelNumber;
            }
        }

        /// <summary>
        /// Gets parameter allowing to get and set audio output channel name.
        /// </summary>
        /// <value>The name parameter.</value>
		public override Control.StringDeviceParameter NameParameter
        {
            get
            {
				var returnValue = GetDeviceParameter<Control.StringDeviceParameter>(
					DigitalOutputParameterId.Name);
				// A missing name parameter is treated as a construction fault rather than returned
				// as null to callers.
				PriroraAssert.Assert(returnValue != null);
				return returnValue;
			}
		}

        /// <summary>
        /// Gets parameter allowing to get and set audio output channel label.
        /// </summary>
        /// <value>The label parameter.</value>
		public override Control.StringDeviceParameter LabelParameter
        {
            get
            {
				var returnValue = GetDeviceParameter<Control.StringDeviceParameter>(
					DigitalOutputParameterId.Label);
				PriroraAssert.Assert(returnValue != null);
				return returnValue;
			}
		}

        /// <summary>
        /// Gets the default trace source for the driver.
        /// </summary>
        /// <value>The trace.</value>
        public override SeverityTraceSource Trace
		{
			get
			{
				return log;
			}
		}

        protected override string ParameterNamePrefix => "SB_32_24.DigitalOutput.";
    }
}
