/*
 * Adapts the network connection manager to IProvidesSurfaceId through the Singleton base: surface
 * id queries pass straight through, and the manager's surface id change event is raised again to
 * this provider's subscribers.
 */
namespace PRIRORA.FrontPanel.Shared
{
   using System;
   using PRIRORA.UIFramework.Assigner;
   using PRIRORA.UtilsLib;

   public class SurfaceIdProvider : Singleton<SurfaceIdProvider>, IProvidesSurfaceId
   {
      public SurfaceIdProvider()
      {
         NetworkConnectionManagerLib.NetworkConnectionManager.Instance.SurfaceIdChanged += this.ReportSurfaceIdChanged;
      }

      public NetworkTypes.SurfaceId? GetSurfaceId()
      {
         return NetworkConnectionManagerLib.NetworkConnectionManager.Instance.GetSurfaceId();
      }
      public event EventHandler SurfaceIdChanged;

      private void ReportSurfaceIdChanged(object sender, EventArgs e)
      {
         // Passes on the manager's original sender and arguments, and does nothing when no one has
         // subscribed.
         this.SurfaceIdChanged?.Invoke(sender, e);
      }
   }
}
