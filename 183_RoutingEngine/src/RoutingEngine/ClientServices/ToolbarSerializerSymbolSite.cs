/*
 * Chooses the subject-to-domain mapper for a SubjectStyle and gives each new mapper the context it
 * is passed. None throws InvalidOperationException, and any value without a case throws
 * ArgumentOutOfRangeException.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.UtilsLib;
using System;

namespace RoutingEngine.ClientServices
{
   internal static class ToolbarSerializerSymbolSite
   {
      /// <summary>
      /// Each call creates a new mapper, so mappers are never shared across calls.
      /// </summary>
      public static SubjectsToDomainsMapper TogglePlugin(this SubjectStyle style, ISessionContext context)
      {
         PriroraAssert.Assert( context != null, "context is null" );

         switch( style )
         {
            case SubjectStyle.None:
               throw new InvalidOperationException( "Style of routing must be specified." );
            case SubjectStyle.Arbitrary:
               return new SingleSubjectToDomainsMapper( context );
            case SubjectStyle.Range:
               return new SubjectRangeToDomainsMapper( context );
            // Directory subjects use DirectoryResolverSymbolSite, which drops subjects that
            // convert to no domain.
            case SubjectStyle.Directory:
               return new DirectoryResolverSymbolSite( context );
            default:
               throw new ArgumentOutOfRangeException();
         }
      }
   }
}
