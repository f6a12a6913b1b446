/*
 * Maps routing subjects of the docking-pane regularity to domains, for destinations only, since
 * the exported registrar's source registration leaves the registry untouched. GetDomain finds the
 * IO domain whose name is the subject's routing point. For index 0 it returns that domain; for any
 * other index it returns the sub-domain carrying that index.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote;
using PRIRORA.RoutingEngine.ClientServices.Subjects;

namespace AudioServer
{
	internal static class NamedDomainConversion
	{
		[Export( typeof( IRegistersSubjectToDomainConverters ) )]
		internal class ConverterRegistrar : IRegistersSubjectToDomainConverters
		{
			public void RegisterSourceConverters(
				ConverterRegistry<AssignerRegularity> registry )
			{
			}

			public void RegisterDestConverters(
				ConverterRegistry<AssignerRegularity> registry )
			{
				registry.Register( SupportedRegularities, GetDomain );
			}
		}

		public static IEnumerable<AssignerRegularity> SupportedRegularities
		{
			get
			{
				yield return AssignerRegularity.DockingPane;
			}
		}

		internal static Domain GetDomain(RoutingSubject subject)
		{
			// Guards direct callers, since the registry only routes docking-pane subjects here.
			if( !SupportedRegularities.Contains( subject.Regularity ) )
				throw new ArgumentException( "Subject has invalid regularity", "subject" );

			var unique = subject.DisplayNumber;

			var component = IoDomainLookup.GetIODomains( subject.Regularity, unique, ( (Subject)subject ).IOStyle )
			                              .FindByName( subject.RoutingPoint.ToString() );

			if( component == null )
				return null;

			var hostIndex = subject.Index;

			if( hostIndex == 0 )
				return component;

			// Yields null when no sub-domain matches, e.g. index 3 when only sub-domains 1 and 2
			// exist.
			return CoreComponentsImporter.DomainsManager.GetSubDomains( component.Address ).FirstOrDefault( pw => pw.Index == hostIndex );
		}
	}
}
