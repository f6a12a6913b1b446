/*
 * Renders routes for display without auxiliary detail and prefixes each with its zero-based
 * position, so a second route prints as "1: text".
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
   public static class FileInvokerServerLayout
   {
      public static IEnumerable<string> LoadPage(this IEnumerable<Route> routes, NetManager netManager)
      {
         return routes.Select(route => route.ToDecoratedString(netManager, DecoratedStringFlags.NeverShowAuxiliary)).Select(Number);
      }

      /// <summary>
      /// Used through the Select overload that passes each element's index.
      /// </summary>
      private static string Number(string text, int index)
      {
         return string.Format("{0}: {1}", index, text);
      }
   }
}
