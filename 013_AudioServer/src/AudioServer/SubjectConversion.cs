/*
 * Turns cue, effects-rack and event routing subjects into domains, each through a GetDomain paired
 * with a nested MEF-exported registrar that registers it for sources and destinations alike. Cue
 * and event conversions are shared parts holding an imported trigger IO registry. They find the
 * cue or event by the subject's display number, pick an output or input by IO style and index, and
 * look its domain up in that registry. Effects-rack conversion is static and walks the named IO
 * domain, the slot's slave list and the sub-domains, tracing each miss. Misses give null; wrong
 * regularity or unknown IO style throws.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AudioServer.CueAutomation;
using PRIRORA.AudioServer.EffectsRackLib;
using PRIRORA.ConsoleIO;
using PRIRORA.EventManagement;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
	[Export, PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class CueConversion
	{
		/// <summary>
		/// Set by MEF after the constructor runs, so GetDomain is only usable once composition has
		/// finished.
		/// </summary>
		[Import]
		LocalTriggerIORegistry mTriggerIORegistry;

		public CueConversion() {}

		public static IEnumerable<AssignerRegularity> SupportedRegularities
		{
			get
			{
				yield return AssignerRegularity.DawControl;
			}
		}

		internal Domain GetDomain(RoutingSubject subject)
		{
			var    cueNumber = subject.DisplayNumber;
			var cue = Singleton<CueManager>.Instance.FindCueByUniqueId(cueNumber);
			if( cue == null )
				return null;

			// Subject indices are one-based while the action lists are read zero-based, so subject
			// index 1 reads entry 0.
			var index = subject.Index - 1;
			var ioStyle = ( (Subject)subject ).IOStyle;
			switch( ioStyle )
			{
				case RoutingAssignerArgs.IoStyle.Nostyle:
					return null;
				case RoutingAssignerArgs.IoStyle.Outputs:
					var routableSource = cue.OutputActions.GetRoutableSource( index );
					if( routableSource == null )
						return null;

					return mTriggerIORegistry.Lookup( routableSource );
				case RoutingAssignerArgs.IoStyle.Inputs:
					var routableDest = cue.InputActions.GetRoutableDest( index );
					if( routableDest == null )
						return null;

					return mTriggerIORegistry.Lookup( routableDest );
				// Any IO style other than the three handled throws rather than returning null.
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		[Export( typeof( IRegistersSubjectToDomainConverters ) )]
		internal sealed class ConverterRegistrar : IRegistersSubjectToDomainConverters
		{
			/// <summary>
			/// The shared CueConversion from MEF, so both registrations reach the same imported
			/// trigger registry.
			/// </summary>
			readonly CueConversion mSubject;

			[ImportingConstructor]
			ConverterRegistrar( [Import] CueConversion subject )
			{
				mSubject = subject;
			}

			public void RegisterSourceConverters(
				ConverterRegistry<AssignerRegularity> registry )
			{
				// One method serves both directions; the subject's IO style picks outputs or
				// inputs inside GetDomain.
				registry.Register( SupportedRegularities, mSubject.GetDomain );
			}

			public void RegisterDestConverters(
				ConverterRegistry<AssignerRegularity> registry )
			{
				registry.Register( SupportedRegularities, mSubject.GetDomain );
			}
		}
	}

	internal static class EffectsRackConversion
	{
		static readonly SeverityTraceSource Tracer =
			new SeverityTraceSource( "SubjectConversion.EffectsRackConversion" );

		public static IEnumerable<AssignerRegularity> SupportedRegularities
		{
			get
			{
				yield return AssignerRegularity.EffectsRack;
			}
		}

		internal static Domain GetDomain(RoutingSubject subject)
		{
			if( !SupportedRegularities.Contains( subject.Regularity ) )
				throw new ArgumentException( "Subject has invalid regularity", "subject" );

			string domainName;
			// A routing point with no entry in SaveSymbol has no domain name, so no domain.
			if( !EffectsRackSlot.SaveSymbol.TryGetValue( subject.RoutingPoint, out domainName ) )
				return null;

			var subjectRegular = subject.DisplayNumber;

			var ioDomains =
				IoDomainLookup.GetIODomains( subject.Regularity, subjectRegular, ( (Subject)subject ).IOStyle );

			var domain = ioDomains.FindByName( domainName );
			if( domain == null )
			{
				Tracer.TraceEvent( TraceEventType.Warning, 0,
				                  $"{nameof( GetDomain )}: no domain of name '{domainName}' for subject '{subject}'" );

				return null;
			}

			// Index -1 selects the rack's named domain itself instead of one of its slaves.
			var slaveRegular = subject.Index;
			if( slaveRegular == -1 )
			{
				Tracer.TraceEvent( TraceEventType.Information, 0,
				                  $"{nameof( GetDomain )}: got '{domain}' for subject '{subject}'" );

				return domain;
			}

			// The slot is found by the subject's display number, the same number used for the IO
			// domain lookup.
			var slot = Singleton<WindowCollection>.Instance.QuoteDockingPane( subjectRegular );
			if( slot == null )
			{
				Tracer.TraceEvent( TraceEventType.Error, 0,
				                  $"{nameof( GetDomain )}: no slot of number '{subjectRegular}' for domain '{domainName}' and subject '{subject}'" );

				return null;
			}

			var activity = slot.FindActivity;
			if( activity == EffectsRackType.Nothing )
			{
				Tracer.TraceEvent( TraceEventType.Information, 0,
				                  $"{nameof( GetDomain )}: GetSlot returned slot with EffectsRackType '{EffectsRackType.Nothing}' for subjectRegular '{subjectRegular}', domain '{domainName}' and subject '{subject}'" );

				return null;
			}

			AssignerRegularity masterRegularity;
			int                masterRegular;
			AssignerRegularity slaveRegularity;
			List<int>          slaveRegulars;
			// Fills master and slave regularities and numbers; only the slave number list is used
			// below.
			if( !slot.JoinConnection(
					out masterRegularity, out masterRegular, out slaveRegularity, out slaveRegulars ) )
			{
				Tracer.TraceEvent( TraceEventType.Error, 0,
				                  $"{nameof( GetDomain )}: slot {slot} failed to return its regulars for domain '{domainName}' and subject '{subject}'" );

				return null;
			}

			if( slaveRegulars == null )
			{
				Tracer.TraceEvent( TraceEventType.Error, 0,
				                  $"{nameof( GetDomain )}: slot {slot} returned null slave regulars for domain '{domainName}' and subject '{subject}'" );

				return null;
			}

			// The subject's Index is a slave number, located by its position in the slot's list.
			var slaveIndex = slaveRegulars.IndexOf( slaveRegular );
			if( slaveIndex == -1 )
			{
				Tracer.TraceEvent( TraceEventType.Warning, 0,
				                  $"{nameof( GetDomain )}: no slave of index '{slaveRegular}' in slot {slot} for domain '{domainName}' and subject '{subject}'" );

				return null;
			}

			// Example: slaveRegulars [12, 17, 20] with Index 17 gives slaveIndex 1 and slaveNumber
			// 2, so the sub-domain with Index 2 is chosen.
			var slaveNumber = slaveIndex + 1;
			// FirstOrDefault yields null when no sub-domain matches; that null is still traced at
			// verbose level and returned.
			var slaveDomain = CoreComponentsImporter.DomainsManager.GetSubDomains( domain.Address ).FirstOrDefault( pw => pw.Index == slaveNumber );

			Tracer.TraceEvent( TraceEventType.Verbose, 0,
			                  $"{nameof( GetDomain )}: got '{slaveDomain}' for subject '{subject}' with slave number '{slaveNumber}' in domain '{domainName}'" );

			return slaveDomain;
		}

		[Export( typeof( IRegistersSubjectToDomainConverters ) )]
		internal sealed class ConverterRegistrar : IRegistersSubjectToDomainConverters
		{
			public void RegisterSourceConverters(
				ConverterRegistry<AssignerRegularity> registry )
			{
				registry.Register( SupportedRegularities, GetDomain );
			}

			public void RegisterDestConverters(
				ConverterRegistry<AssignerRegularity> registry )
			{
				registry.Register( SupportedRegularities, GetDomain );
			}
		}
	}
}

namespace PRIRORA.AudioServer.Routing.SubjectConversion
{
	[Export, PartCreationPolicy(CreationPolicy.Shared)]
	public sealed class EventConversion
	{
		/// <summary>
		/// Set by MEF after construction, like the cue converter's registry.
		/// </summary>
		[Import]
		LocalTriggerIORegistry mTriggerIORegistry;

		public EventConversion() {}

		public static IEnumerable<AssignerRegularity> SupportedRegularities
		{
			get
			{
				yield return AssignerRegularity.Event;
			}
		}

		internal Domain GetDomain(RoutingSubject subject)
		{
			var eventNumber = subject.DisplayNumber;
			var evnt = Singleton<EventManager>.Instance.FindEventByRoutingId( eventNumber );
			if( evnt == null )
				return null;

			// Passed unchanged to the routing-id lookups, with no one-based shift as in cue
			// conversion.
			var index = subject.Index;
			var ioStyle = ( (Subject)subject ).IOStyle;
			switch( ioStyle )
			{
				case RoutingAssignerArgs.IoStyle.Nostyle:
					return null;
				case RoutingAssignerArgs.IoStyle.Outputs:
					// A missing destination or host passes null through the null-conditionals, and
					// a routable that is not ITriggerSelriFen becomes null through as.
					var routableSource =
						( (EventModule)evnt.FindEventDestinationByRoutingId( index ) )?.Host?.GetRoutable()
						 as ITriggerSelriFen;
					if( routableSource == null )
						return null;

					return mTriggerIORegistry.Lookup( routableSource );
				case RoutingAssignerArgs.IoStyle.Inputs:
					// Inputs mirror outputs, using the event's source and requiring
					// ITriggerSignalDest.
					var routableDest =
						( (EventModule)evnt.FindEventSourceByRoutingId( index ) )?.Host?.GetRoutable()
						 as ITriggerSignalDest;
					if( routableDest == null )
						return null;

					return mTriggerIORegistry.Lookup( routableDest );
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		[Export( typeof( IRegistersSubjectToDomainConverters ) )]
		internal sealed class ConverterRegistrar : IRegistersSubjectToDomainConverters
		{
			/// <summary>
			/// The shared EventConversion from MEF, so both registrations reach its imported
			/// trigger registry.
			/// </summary>
			readonly EventConversion mSubject;

			[ImportingConstructor]
			ConverterRegistrar( [Import] EventConversion subject )
			{
				mSubject = subject;
			}

			public void RegisterSourceConverters(
				ConverterRegistry<AssignerRegularity> registry )
			{
				registry.Register( SupportedRegularities, mSubject.GetDomain );
			}

			public void RegisterDestConverters(
				ConverterRegistry<AssignerRegularity> registry )
			{
				registry.Register( SupportedRegularities, mSubject.GetDomain );
			}
		}
	}
}
