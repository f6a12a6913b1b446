/*
 * Resolves an event manager request for a path given by regularity and regular. The shared path
 * store is searched; a path that is found is wrapped in a new FunctionFactory adapter, and a
 * missing one yields null.
 */
using PRIRORA.EventManagement.Hosts.AudioServerInterfaces;
using PRIRORA.NetworkTypes;
using global::AudioServer;
using PRIRORA.AudioServer.Common.PathLib;

namespace PRIRORA.AudioServer.EventManagement
{
   public class EventManagerPathAccess : IEventManagerPathAccessor
   {
      static readonly IStoresPaths psuPaths = PathBuilder.Instance.PathStore;

      IEventManagerAccessiblePath IEventManagerPathAccessor.GetPath(AssignerRegularity assignerRegularity, int regular)
      {
         PathLib.Path path = psuPaths.FindPath(assignerRegularity, regular);
         if (path != null)
         {
            return new FunctionFactory(path);
         }
         return null;
      }
   }
}
