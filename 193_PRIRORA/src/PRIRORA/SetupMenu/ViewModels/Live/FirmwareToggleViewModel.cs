/*
 * Exposes one LED switch that, once loaded in an assigner scope, is built under the key
 * "ToggleFirmware". It is then bound to a per-console network function located on the audio
 * server.
 */
using System.Collections.Generic;

using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.SetupMenu.ViewModels.Live
{
    public class FirmwareToggleViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        #region Fields

        /// <summary>
        /// Readonly, so ToggleFirmware always returns the instance created in the constructor.
        /// </summary>
        private readonly LedSwitchAssignerControlViewModel toggleFirmware;

        #endregion

        #region Constructor

        public FirmwareToggleViewModel()
        {
            AddChildren(new[]
                {
                    toggleFirmware = new LedSwitchAssignerControlViewModel()
                });
        }

        #endregion

        #region Properties

        public LedSwitchAssignerControlViewModel ToggleFirmware
        {
            get
            {
                return toggleFirmware;
            }
        }

        #endregion

        #region Methods

        public void LoadInScope(AssignerScope assignerScope)
        {
            var assignerMapQueue = new Dictionary<IBuildsAssignerControl, string>
            {
                { ToggleFirmware, "ToggleFirmware" }
            };

            Extensions.BuildAssignerControls(assignerScope, assignerMapQueue);
            // The function can be assigned only after BuildAssignerControls has run on the same
            // scope.
            ToggleFirmware.AssignControlToFunction(new NetworkFunctionId("ToggleInternal023CardFirmware", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer));
        }

        #endregion
    }
}
