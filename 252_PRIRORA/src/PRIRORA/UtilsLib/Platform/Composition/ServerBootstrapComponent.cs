/*
 * Base class for bootstrap components; its constructor traces every instance through the
 * IServerBootstrapComponent extension overload.
 */
namespace PRIRORA.UtilsLib.Platform.Composition
{
   public abstract class ServerBootstrapComponent : IServerBootstrapComponent
   {
      #region Constructors

      protected ServerBootstrapComponent()
      {
         TraceConstruction();
      }

      #endregion

      #region Public Methods

      public void TraceConstruction()
      {
         this.TraceConstructionExtension();
      }

      #endregion
   }
}
