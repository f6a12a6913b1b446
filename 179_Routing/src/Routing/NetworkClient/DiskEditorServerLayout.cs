/*
 * Looks up a net.tcp endpoint in the network database for a channel contract type and a component
 * type, keyed also by this host's main IP address.
 */
using System;
using PRIRORA.Severity;

namespace Routing.NetworkClient
{
   public static class DiskEditorServerLayout
   {
      static readonly SeverityTraceSource traceSource = new SeverityTraceSource("Routing.NetworkClient.RoutingClient", true);

      public static TChannel LoadPage<TChannel, TCallback>(
         PRIRORA.NetworkDatabaseLib.NetworkComponentType componentType, TCallback callbackInstance)
         where TChannel : class
      {
         // The lookup key is TChannel's full runtime type name, taken from Type.ToString, so a
         // nested contract type appears with a plus sign, as in Outer+Inner.
         var address = PRIRORA.NetworkDatabaseLib.NetworkDatabase.Instance.FindEndpoint(typeof(TChannel).ToString(),
                                                                                    Uri.UriSchemeNetTcp,
                                                                                    componentType,
                                                                                    PRIRORA.UtilsLib.Singleton<PRIRORA.NetworkUtils.HostNetworkInfo>.Instance.GetMainIpAddress());
         return null;
      }
   }
}
