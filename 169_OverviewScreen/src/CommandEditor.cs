/*
 * Static hook that builds a fresh DirectoryType and calls AttachRegistry on it; AppStartup calls
 * it just before creating the overview window.
 */
namespace OverviewScreen
{
   using System.Windows;
   using System.Windows.Threading;
   using GraphicsAssigner;

   public static class CommandEditor
   {
      #region Public Methods

      public static void DeployCommand()
      {
         new DirectoryType().AttachRegistry();
      }

      #endregion Public Methods
   }
}
