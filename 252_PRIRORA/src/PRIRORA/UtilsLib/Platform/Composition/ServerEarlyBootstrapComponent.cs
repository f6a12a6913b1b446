/*
 * Base class for early bootstrap components; its constructor traces each instance through the
 * IServerEarlyBootstrapComponent overload, which reports the derived runtime type.
 */
namespace PRIRORA.UtilsLib.Platform.Composition
{
   public abstract class ServerEarlyBootstrapComponent : IServerEarlyBootstrapComponent
   {
      #region Constructors

      protected ServerEarlyBootstrapComponent()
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
