/*
 * Two extension helpers over routing state. TogglePlugin lazily yields each address that
 * RouteDatabase reports as routed within the query's AddressesForRouting, without duplicates and
 * in first-seen order. SaveStream counts effective sub-domains across the domains of a
 * SubjectDomainMap.
 */
using System;
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Querying;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Routing;
using PRIRORA.RoutingEngine.ClientServices.Subjects;

namespace RoutingEngine.ClientServices
{
   internal static class DockingPaneServiceSymbolSite
   {
      /// <summary>
      /// Because this is an iterator, the route database is queried only as the caller enumerates,
      /// and each new enumeration starts with a fresh duplicate set.
      /// </summary>
      internal static IEnumerable<Address> TogglePlugin(this QuerySubjects querySubjects)
      {
         var addresses = new HashSet<Address>();

         foreach( var subject in querySubjects.AddressesForRouting )
         {
            foreach( var address in RouteDatabase.Instance.GetRoutedAddressesWithinDomain( subject ) )
            {
               // An address routed within several subjects is yielded only the first time it is
               // seen.
               if( addresses.Contains( address ) )
               {
                  continue;
               }

               addresses.Add( address );
               yield return address;
            }
         }
      } public static ushort SaveStream(this DomainsManager domainsManager, SubjectDomainMap subjectDomainMap)
      {
         // A null map counts as zero sub-domains.
         if( subjectDomainMap == null )
            return 0;
         ushort totalEffectiveSubDomains = 0;
         foreach( var domain in subjectDomainMap.Domains )
         {
            var subDomains = domainsManager.GetSubDomains( domain.Address );
            // A domain with no sub-domains counts as one, so domains with 3 and 0 sub-domains give
            // a total of 4.
            totalEffectiveSubDomains += ( ushort )(subDomains.Length != 0 ? subDomains.Length : 1);

         }
         return totalEffectiveSubDomains;
      }
   }
}
