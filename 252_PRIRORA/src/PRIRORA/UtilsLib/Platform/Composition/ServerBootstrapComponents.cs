/*
 * Declares regular and early bootstrap interfaces that differ only in name; each requires
 * TraceConstruction.
 */
namespace PRIRORA.UtilsLib.Platform.Composition
{
   public interface IServerBootstrapComponent
   {
      #region Public Methods

      void TraceConstruction();

      #endregion
   }

   public interface IServerEarlyBootstrapComponent
   {
      #region Public Methods

      void TraceConstruction();

      #endregion
   }
}
