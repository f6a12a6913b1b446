/*
 * Creates and serves the digital input channel drivers of a slot. The static Create factory makes
 * one domains provider per pair index with IoStyle.Rx and builds one driver from it for each entry
 * of NumbersInPair. Each driver fixes its channel number once and keeps a local ownership enforcer
 * whose context is handed out through IOwnable. Its ownership domain is always Local.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SB_32_24;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TalbeVik.IO;
using PRIRORA.UtilsLib;

namespace SB_32_24.Driver
{
	internal sealed class DigitalInputChannelDriver : AudioInputChannel<DigitalInputParameterId>, ITransmittedChannel, IOwnable
	{
		//======================================================================
		private readonly ushort number_;
		/// <summary>
		/// This field is built once in the constructor and only read afterwards, so
		/// IOwnable.OwnershipContext always returns this enforcer's context.
		/// </summary>
		private readonly LocalOwnershipEnforcer<DigitalInputParameterId> context_;
		
		
		//======================================================================
		private DigitalInputChannelDriver(IProvidesChannelDomains domains) : base( domains )
		{
			// NetIO and NetComponents can be read here because the base constructor has already
			// run with the given domains. First() throws if there are no components.
			number_ = RensaviaAudioHelpers.GetMonoChannelNumber( NetIO.Index, NetComponents.First().Index );
			context_ = this.BuildLocalOwnershipEnforcer();
			RefreshName();
		}
		
		
		//======================================================================
		private static readonly SeverityTraceSource trace_ = new SeverityTraceSource
			( "SB_32_24.Driver.DigitalInputChannelDriver" );
	

		//======================================================================
		IOwnershipContext IOwnable.OwnershipContext{ get { return context_.OwnershipContext; } }
		
		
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
				// The parameter is looked up on each get, not cached, and the assertion expects
				// the base to hold a string parameter under this id.
				var rv = GetDeviceParameter<StringDeviceParameter>(DigitalInputParameterId.Name);
				PriroraAssert.Assert(rv != null);
				return rv;
			}
		}
		
		
		//======================================================================
		public override StringDeviceParameter LabelParameter
		{
			get
			{
				var rv = GetDeviceParameter<StringDeviceParameter>(DigitalInputParameterId.Label);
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
		public override DomainId? OwnershipDomainId
		{
			get
			{ 
				return DomainId.Local;
			}
		}
			
			
		//======================================================================
        public static DigitalInputChannelDriver[] Create(Slot slot, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");
			
            // Integer division drops any remainder: count 6 gives pair indexes 1, 2 and 3, count 5
            // gives only 1 and 2, and count 0 gives an empty array.
            var rv = Enumerable.Range(1, count/2)
                               .SelectMany(x =>
                               {
                                   var provider = new RensaviaAudioChannelDomainsProvider(slot, (uint)x, IoStyle.Rx, 1u);
                                   // Both drivers of a pair share one provider and differ only by
                                   // the member number passed to GetDomainsProvider.
                                   return RensaviaAudioHelpers.NumbersInPair.Select(y => new DigitalInputChannelDriver(provider.GetDomainsProvider((int)y)));
                               })
                               .ToArray();
			
            // This holds only when count is even and each pair yields two drivers, for example 3
            // pairs times 2 gives 6.
            PriroraAssert.Assert(rv.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(rv, _ => _ != null), "returnValue.All(!null)");
			
            return rv;
        }
	}
}
