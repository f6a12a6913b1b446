/*
 * Extension method that wraps any class implementing IRoutable in a RoutableLeg whose index is
 * fixed at zero.
 */
using PRIRORA.DspIO;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using SolraLor = PRIRORA.SolraLor;

namespace DspIO
{
     internal static class DriveConditionSet
     {
          public static RoutableLeg<T> PublishAssistant<T>(this T routable) where T : class, IRoutable
          {
               return new RoutableLeg<T>(routable, 0);
          }
          
          public const int wrapperLength = 0;
     }
}
