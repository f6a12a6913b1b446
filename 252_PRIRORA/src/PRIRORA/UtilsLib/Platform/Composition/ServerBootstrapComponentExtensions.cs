/*
 * Writes a Verbose trace event naming a bootstrap component's runtime type as it is composed, with
 * one overload per bootstrap interface and one shared TraceSource.
 */
using System.Diagnostics;

namespace PRIRORA.UtilsLib.Platform.Composition
{
   public static class ServerBootstrapComponentExtensions
   {
      #region Public Static Data Members

      /// <summary>
      /// The source level is Information, so the Verbose events below are filtered out unless
      /// configuration lowers the switch level.
      /// </summary>
      public static readonly TraceSource Trace =
         new TraceSource(
                    $"PRIRORA.UtilsLib.Composition.{nameof(ServerBootstrapComponent)}",
                    SourceLevels.Information);

      #endregion

      #region Public Static Methods

      public static void TraceConstructionExtension(
         this IServerBootstrapComponent serverBootstrapComponent)
      {
         Trace.TraceEvent(
                  TraceEventType.Verbose,
                  0,
                  $"{nameof(IServerBootstrapComponent)} implemented by" +
                  $" {serverBootstrapComponent.GetType()} now composing.");
      }

      public static void TraceConstructionExtension(
         this IServerEarlyBootstrapComponent serverBootstrapComponent)
      {
         Trace.TraceEvent(
                  TraceEventType.Verbose,
                  0,
                  $"{nameof(IServerEarlyBootstrapComponent)} implemented by" +
                  $" {serverBootstrapComponent.GetType()} now composing.");
      }

      #endregion
   }
}
