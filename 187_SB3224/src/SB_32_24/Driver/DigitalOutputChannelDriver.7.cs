/*
 * Creates and serves the digital output channel drivers of a slot, like the input drivers but with
 * IoStyle.Tx and no ownership enforcer. Create builds one domains provider per pair index and one
 * driver from it for each NumbersInPair entry. Each driver caches its channel number at
 * construction. Name and label parameters are looked up by id on every access and asserted
 * non-null.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SB_32_24;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TalbeVik.IO;
using PRIRORA.UtilsLib;

namespace SB_32_24.Driver
{
	internal sealed class DigitalOutputChannelDriver : AudioOutputChannel<DigitalOutputParameterId>
	{
		//======================================================================
		private readonly ushort number_;
		
		
		//======================================================================
		private DigitalOutputChannelDriver(IProvidesChannelDomains domains) : base( domains )
		{
			// The base constructor has already set up NetIO and NetComponents from the domains.
			// First() throws if there are no components.
			number_ = RensaviaAudioHelpers.GetMonoChannelNumber(NetIO.Index, NetComponents.First().Index);
		}
		
		
		//======================================================================
		private static readonly SeverityTraceSource trace_ = new SeverityTraceSource
			( "SB_32_24.Driver.DigitalOutputChannelDriver" );

		
		//======================================================================
		public override ushort Number
		{
			get
			{
				return number_;
			}
		}
		
		
		//======================================================================
		public override StringDeviceParameter NameParameter
		{
			get
			{
				// The parameter is fetched on every get, not cached, and the assertion expects a
				// string parameter under this id.
				var rv = GetDeviceParameter<StringDeviceParameter>(DigitalOutputParameterId.Name);
				PriroraAssert.Assert(rv != null);
				return rv;
			}
		}
		
		
		//======================================================================
		public override StringDeviceParameter LabelParameter
		{
			get
			{
				var rv = GetDeviceParameter<StringDeviceParameter>(DigitalOutputParameterId.Label);
				PriroraAssert.Assert(rv != null);
				return rv;
			}
		}
		
		
		//======================================================================
		public override SeverityTraceSource Trace
		{
			get
			{
				return trace_;
			}
		}


		//======================================================================
        public static DigitalOutputChannelDriver[] Create(Slot slot, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");
			
            // count/2 truncates, so count 4 gives pair indexes 1 and 2, while an odd count builds
            // no driver for its last channel.
            var rv = Enumerable.Range(1, count/2)
                               .SelectMany(x =>
                               {
                                   // Both drivers of the pair share this provider, and each takes
                                   // its own domains from it by member number.
                                   var provider = new RensaviaAudioChannelDomainsProvider(slot, (uint)x, IoStyle.Tx, 1u);
                                   return RensaviaAudioHelpers.NumbersInPair.Select(y => new DigitalOutputChannelDriver(provider.GetDomainsProvider((int)y)));
                               })
                               .ToArray();
			
            // This passes only for an even count with two drivers per pair, for example 2 pairs
            // giving 4.
            PriroraAssert.Assert(rv.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(rv, _ => _ != null), "returnValue.All(!null)");
			
            return rv;
        }
	}
}
