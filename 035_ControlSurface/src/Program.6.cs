/*
 * Entry point: a static LiveControlSurfaceApp is built before first use, and Main hands it the
 * command-line arguments.
 */
using PRIRORA.Severity;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.NetworkTypes;

namespace ControlSurface
{
  internal class Program
  {
    #region Non-Public Static Data

    private static readonly LiveControlSurfaceApp app = new LiveControlSurfaceApp();

    #endregion

    #region Non-Public Methods

    private static void Main(
      string[] args)
    {
      app.Main(args);
    }

    #endregion
  }
}
