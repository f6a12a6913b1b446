using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib.Platform.Composition;
using System.ComponentModel.Composition;


namespace PRIRORA.TempestDante.GenericControl
{
    /// <summary>
    /// Shared policy means one instance, so the function registers once per container.
    /// </summary>
    [Export(typeof(IServerEarlyBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
	public class Composer : ServerEarlyBootstrapComponent
	{
        #region Constructors
        public Composer()
        {
            SelectDockingPane();
        }
        #endregion

        #region Private Methods
        private void SelectDockingPane()
        {
            // The instance is never stored, so registration must happen inside this constructor or
            // elsewhere; the two labels give a short and a long form, and On keeps the indicator
            // lit.
            new EventTriggerSwitchAssignerFunction("RefreshDanteDevices", AssignerRegularity.PerConsole, 0, 0,
            new[]
                {
                    "Rfsh",
                    "Refresh Dante",
                },
                () => { AllocateBookmark(); },
                      null,
                      null,
                      LedStatus.On
            );
        }

        private void AllocateBookmark()
        {
            // Each press starts a fresh browse of Dante devices.
            ServiceDiscoveryManager.Instance.BrowseInvoke();
        }
        #endregion
    }
}
