/*
 * Forwards licensed-feature updates from the LicenceManager to the displays. The constructor
 * subscribes to the manager's handlerEnabled event, and each LicensedFeaturesValueEventArgs raised
 * there is sent on through SendToDisplays. Assigner input is ignored, so data moves only from the
 * manager to the displays.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.LicenceManager;
using PRIRORA.NetworkTypes;
using LicenceManagerArgs = PRIRORA.NetworkTypes.LicenceManagerArgs;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer
{
    internal class LicensedFeaturesFunction : AssignerFunction
    {
        public LicensedFeaturesFunction(LicenceManager.LicenceManager manager)
               : base("LicensedFeatures", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsLicenceFeatures, null,
                  InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
            // The manager must be non-null here, and every instance built with it adds one more
            // handler.
            manager.handlerEnabled += OnLicensedFeaturesChanged;
        }

        private void OnLicensedFeaturesChanged(object sender, EventArgs e)
        {
            // Args of any other type are dropped without a trace.
            if (e is LicenceManagerArgs.LicensedFeaturesValueEventArgs licencedFeaturesValueEventArgs)
            {
                SendToDisplays(licencedFeaturesValueEventArgs);
            }
        }

        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
