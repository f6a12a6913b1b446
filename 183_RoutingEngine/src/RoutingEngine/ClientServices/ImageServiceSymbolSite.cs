/*
 * Decides whether any domain in a SubjectDomainMap has routes, and only for the by-logical-ID
 * IoStyle; any other style, or a null map or subject list, returns false. Each subject's domain is
 * tested through its sub-domains with ConnectNode, and a domain with no sub-domains is tested
 * itself.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.ClientServices.Subjects;

namespace RoutingEngine.ClientServices
{
   internal static class ImageServiceSymbolSite
   {
      internal static bool TogglePlugin(this SubjectDomainMap map, RoutingAssignerArgs.IoStyle ioStyle)
      {
         if( ioStyle != RoutingAssignerArgs.IoStyle.ByLogicalId ) return false;

         var subjects = map?.Subjects;

         if( subjects == null )
            return false;
         
         foreach( var subject in subjects )
         {
            // Subjects with no mapped domain are skipped rather than ending the search.
            var domain = map.GetDomain( subject );
            if( domain != null )
            {
               // Without a domains manager nothing counts as routed.
               var domainsManager = NetManager.Instance.Domains;
               if( domainsManager == null )
                  return false;

               var subDomains = domainsManager.GetSubDomains(domain.Address);
               // The first subject whose sub-domains pass this check ends the search with true.
               if( subDomains.TogglePlugin( a => a.ConnectNode() ) )
               {
                  return true;
               }
             
               // Only a leaf domain is tested directly; a domain that has sub-domains but fails
               // the check above is not tested itself.
               if( subDomains.Length == 0 &&
                        domain.ConnectNode())
                  return true;
            }
         }

         return false;
      }
   }
}
