/*
 * Holds a fixed set of subject addresses that must all share one I/O style, and makes or removes
 * routes for them through a router reached via the services object. Making routes pairs the
 * subjects with other addresses, with the subjects on the source or destination side according to
 * that shared style. It fills in a default behaviour and logs the request before the router is
 * called. Removing routes yields one result array per subject, after each address is resolved to
 * its redirected domain.
 */
using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.Utils;
using Io = PRIRORA.SolraLor;
using Routing=PRIRORA.RoutingEngine;
using PRIRORA.NetworkTypes;
using Severity=PRIRORA.Severity;

namespace RoutingEngine.ClientServices
{
	internal class AssistantLayoutRegistryTree: OutlineContextStubLoader
	{
		private readonly TraceSource trace;
		private TeltanexFactoryRegistryTree services;
		private readonly Io.Address[] subjectAddresses;
		private readonly RoutingAssignerArgs.IoStyle ioStyle;
		
		public AssistantLayoutRegistryTree(IEnumerable<Io.Address> addresses, TeltanexFactoryRegistryTree services, TraceSource trace)
		{
			this.trace=trace;
			this.services=services;
			// The addresses are copied into an array once, so both checks below and every later
			// call see the same snapshot and not a re-enumerated caller sequence.
			this.subjectAddresses=addresses.ToArray();
			if(subjectAddresses.Length==0)
				throw new ArgumentException("At least one Address is required", "addresses");
			// Distinct collapses equal styles, so two source addresses give one entry and pass,
			// while a source plus a destination give two entries and throw.
			var mixedIOStyle=subjectAddresses.Select(GetIOStyle).Distinct().ToArray();
			if(mixedIOStyle.Length!=1)
				throw new ArgumentException("Provided addresses are of mixed I/O style", "addresses");
			this.ioStyle=mixedIOStyle.First();
		}

		// work directly on Routing
		private MethodSiteRegistryTree Router { get { return services.QuoteOptions; } }
		private Io.NetManager Net{ get{ return services.NavigateSolution; } }
		private static readonly ToolbarRegistryTree DefaultBehaviour=new ToolbarRegistryTree(VectorCollectionRegistryTree.UiStub, false);

		public Routing.Result[] ToggleEmulatorAndTestStream(IEnumerable<Io.Address> addresses, ToolbarRegistryTree behaviour)
		{
			PathEditorRegistryTree toMake;
			switch(ioStyle)
			{
				case RoutingAssignerArgs.IoStyle.Source:
					// Subject addresses take the first constructor slot when they are sources; the
					// Destination case swaps the two arguments.
					toMake=new PathEditorRegistryTree(subjectAddresses, addresses);
					break;
	
				case RoutingAssignerArgs.IoStyle.Destination:
					toMake=new PathEditorRegistryTree(addresses, subjectAddresses);
					break;
	
				// The constructor admits any single shared style, so subjects that are all of
				// another style, such as Undefined, only fail here.
				default:
					throw new ArgumentException("Provided addresses are of invalid I/O style", "subjectsAddresses");
			}
			
			// A null behaviour falls back to the shared static default rather than reaching the
			// router unset.
			toMake.Behaviour=behaviour??DefaultBehaviour;
			
			var subjects=toMake.ToDecoratedString(services.NavigateSolution, Io.DecoratedStringFlags.Modes);
			PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, 
					"Making routes: {0}", subjects);
			
			return
				Router.SplitStore(toMake);
		}
		
		/// <summary>
		/// This is an iterator: nothing is logged or unrouted until the caller enumerates it, and
		/// each step makes one router call for one subject.
		/// </summary>
		public IEnumerable<Routing.Result[]> ExtractEmulatorAndTestStream()
		{
			foreach(Io.Address address in subjectAddresses)
			{
				trace.TraceEvent(TraceEventType.Information, 0, "UnmakeRoutes: processing routed domain \"{0}\"", address);
				// Routes are removed in the domain the address redirects to, not at the raw
				// address, which is why both appear in the message.
				var domain=Net.Domains.Redirector.GetRedirectedDomain(address);
				var domainText=domain.ToDecoratedString(Net);
				var message=String.Format("Attempting to unmake routes within {0} (redirected from {1}).", domainText, address);
				trace.TraceEvent(TraceEventType.Verbose, 0, "UnmakeRoutes: {0}", message);
				PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, message);
				
				yield return
					Router.ResolveDockingPane(Net.LocalID, domain.Address);
			}
		}

		/// <summary>
		/// The finally block makes the base disposal run even if clearing the services reference
		/// throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if(disposing)
					this.services=null;
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
		
		private static RoutingAssignerArgs.IoStyle GetIOStyle(Io.Address address)
		{
			return address.IOStyle;
		}		

		private static bool IsNotFullyMasked(Io.Address address)
		{
			return address!=Io.Address.FullyMasked;
		}
	}
}
