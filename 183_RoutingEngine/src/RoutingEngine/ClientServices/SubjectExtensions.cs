using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Querying;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
   /// <summary>Methods related to Routes and Subjects.</summary>
   internal static class SubjectExtensions
   {
      /// <summary>Gets the address to use in a RoutingQueryResult for subjects related to the specified route.</summary>
      public static Address GetResultsAddress(this Route route, QuerySubjects subjects)
      {
         PriroraAssert.Assert(route != null, "route is null");
         PriroraAssert.Assert(subjects != null, "subjects is null");

         switch (subjects.IOStyle) {
            // With no IO style, the fully masked address is reported instead of either route
            // endpoint.
            case IoStyle.None:       return Address.FullyMasked;
            // A source-only subject reports the opposite end of the route, its destination, and a
            // dest-only subject reports the source.
            case IoStyle.SourceOnly: return route.Destination.Address;
            case IoStyle.DestOnly:   return route.Source.Address;
            default:                 throw new ArgumentOutOfRangeException();
         }
      }

      /// <summary>Determines whether the original address for the specified domain is routed by the specified route.</summary>
      public static bool MatchesRedirected(this Route route, Domain domain)
      {
         PriroraAssert.Assert(route != null, "route is null");
         PriroraAssert.Assert(domain != null, "domain is null");

         // An alias takes precedence over the domain's own address, so an aliased domain is
         // matched by its alias.
         var aliasOrAddress = domain.Aliasing != Domain.NoAlias ? domain.Aliasing : domain.Address;

         switch (aliasOrAddress.IOStyle) {
            // A domain with no IO style never matches any route.
            case IoStyle.None:       return false;
            // The route's source is mapped back to its original domain before comparing. When the
            // redirector finds no original, the source address itself is compared.
            case IoStyle.SourceOnly: return aliasOrAddress.EqualsOrNests(NetManager.Instance.Domains.Redirector.GetOriginalDomain(route.Source.Address)?.Address      ?? route.Source.Address);
            case IoStyle.DestOnly:   return aliasOrAddress.EqualsOrNests(NetManager.Instance.Domains.Redirector.GetOriginalDomain(route.Destination.Address)?.Address ?? route.Destination.Address);
            // Any IoStyle value not listed above is rejected rather than treated as a non-match.
            default:                 throw new ArgumentOutOfRangeException();
         }
      }

      /// <summary>Converts RoutingQueryResult objects in the specified collection to a form that conforms to the specified Subject.</summary>
      public static IEnumerable<RoutingQueryResult> Resolve(this Route route, QuerySubjects subjects, IEnumerable<RoutingQueryResult> resultsToUpdate)
      {
         PriroraAssert.Assert(route != null,            "route is null");
         PriroraAssert.Assert(resultsToUpdate != null,  "resultsToUpdate is null");
         PriroraAssert.Assert(subjects != null,         "subjects is null");

         // The results are updated in place and handed back one at a time as they are enumerated.
         // No copies are made.
         foreach (var result in resultsToUpdate) {
            result.AnyIsRouted = true;
            route.GetResultsAddress(subjects);
            result.SubjectIsRouted   = true;
            result.SubjectIsRoutable = true;
            yield return result;
         }
      }

      /// <summary>Updates the RoutingQueryResults in the specified collection to include whether the received Address is routed.</summary>
      internal static IEnumerable<RoutingQueryResult> AnyRouted(this Route route, QuerySubjects subjects, IEnumerable<RoutingQueryResult> resultsToUpdate)
      {
         PriroraAssert.Assert(route != null,           "route is null");
         PriroraAssert.Assert(subjects != null,        "subjects is null");
         PriroraAssert.Assert(resultsToUpdate != null, "resultsToUpdate is null");

         foreach (var result in resultsToUpdate) {
            result.AnyIsRouted = true;
            route.GetResultsAddress(subjects);
            yield return result;
         }
      }

      /// <summary>Marks the RoutingQueryResults as routed and routable when the Route routes the original address of the specified Domain.</summary>
      internal static IEnumerable<RoutingQueryResult> MarkSubjectRouted(this Route route, IEnumerable<RoutingQueryResult> resultsToUpdate, Domain subjectDomain)
      {
         PriroraAssert.Assert(route != null,           "route is null");
         PriroraAssert.Assert(resultsToUpdate != null, "resultsToUpdate is null");
         PriroraAssert.Assert(subjectDomain != null,   "subjectDomain is null");

         // Because this is an iterator, these asserts and the match check run only when
         // enumeration starts, not at the call. Nothing is marked unless the caller enumerates,
         // and enumerating twice marks the same objects twice.
         if (!route.MatchesRedirected(subjectDomain))
            yield break;

         foreach (var result in resultsToUpdate) {
            result.AnyIsRouted = true;
            // The routed flag is set before ownership is updated, so UpdateOwnership sees it set.
            QueryResultExtensions.UpdateOwnership(result);
            result.SubjectIsRouted   = true;
            result.SubjectIsRoutable = true;
            yield return result;
         }
      }

      /// <summary>Marks the RoutingQueryResults as routed when the Route does not route the original address of the specified Domain.</summary>
      internal static IEnumerable<RoutingQueryResult> MarkAnyRouted(this Route route, IEnumerable<RoutingQueryResult> resultsToUpdate, Domain subjectDomain)
      {
         PriroraAssert.Assert(route != null,           "route is null");
         PriroraAssert.Assert(resultsToUpdate != null, "resultsToUpdate is null");
         PriroraAssert.Assert(subjectDomain != null,   "subjectDomain is null");

         // This is the inverse of the check in MarkSubjectRouted, so for the same route and domain
         // at most one of the two yields results.
         if (route.MatchesRedirected(subjectDomain))
            yield break;

         foreach (var result in resultsToUpdate) {
            result.AnyIsRouted = true;
            // The subject flags are left untouched here. Only the any-routed flag and ownership
            // change.
            QueryResultExtensions.UpdateOwnership(result);
            yield return result;
         }
      }

      /// <summary>Updates RoutingQueryResults to describe the relationship between their addresses and the specified Domain's addresses.</summary>
      internal static IEnumerable<RoutingQueryResult> AddressList(this Route route, IEnumerable<RoutingQueryResult> resultsToUpdate, Domain domain)
      {
         PriroraAssert.Assert(route != null,           "route != null");
         PriroraAssert.Assert(resultsToUpdate != null, "resultsToUpdate != null");
         PriroraAssert.Assert(domain != null,          "subjectDomain is null");

         // Results are produced only when this route routes the domain's original address.
         // Otherwise the sequence is empty.
         if (!route.MatchesRedirected(domain))
            yield break;

         foreach (var result in resultsToUpdate) {
            var springAddress = result.Address;
            // Unlike the Mark methods, the routed flag here comes from the route database for each
            // result's own address instead of being forced to true.
            result.AnyIsRouted = RouteDatabase.Instance.AddressIsRouted(springAddress);
            QueryResultExtensions.UpdateOwnership(result);
            // The subject is marked routable but not routed, and the summing capacity is reported
            // as not full.
            result.SubjectIsRouted         = false;
            result.SubjectIsRoutable       = true;
            result.IsSummingCapacityFull = false;
            yield return result;
         }
      }

      /// <summary>Updates RoutingQueryResults in the specified collection using the specified Subject when the Route does not route the original address of the specified Domain.</summary>
      internal static IEnumerable<RoutingQueryResult> DescribeDomain(this Route route, QuerySubjects subjects, IEnumerable<RoutingQueryResult> resultsToUpdate, Domain subjectDomain)
      {
         PriroraAssert.Assert(route != null,           "route != null");
         PriroraAssert.Assert(resultsToUpdate != null, "resultsToUpdate != null");
         PriroraAssert.Assert(subjectDomain != null,   "subjectDomain is null");

         // Results are produced only when this route does not route the domain's original address.
         if (route.MatchesRedirected(subjectDomain))
            yield break;

         foreach (var result in resultsToUpdate) {
            var springAddress     = result.Address;
            // The ownership and subject updates follow this, so they see the routed flag already
            // set from the database.
            result.AnyIsRouted    = RouteDatabase.Instance.AddressIsRouted(springAddress);
            QueryResultExtensions.UpdateOwnership(result);
            QueryResultExtensions.ApplySubjects(result, subjects);
            yield return result;
         }
      }
   }
}
