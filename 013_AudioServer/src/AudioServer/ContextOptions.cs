/*
 * Publishes licensed-feature values from a LicenceManager to displays through an assigner function
 * named LicensedFeatures. The constructor subscribes to the manager's outputHeader event. Each
 * raised event whose arguments are LicensedFeaturesValueEventArgs is forwarded with
 * SendToDisplays. Input coming back from displays is ignored.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.LicenceManager;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.LicenceManagerArgs;

namespace AudioServer
{
    /// <summary>
    /// Class for sending licence options from audio server.
    /// </summary>
    internal class ContextOptions : AssignerFunction
    {
        public ContextOptions(LicenceManager manager)
            : base(
                "LicensedFeatures",
                AssignerRegularity.OneToMany,
                0,
                0,
                DisplayAs.SymbolLit,
                null,
                InputValidity.NoInputValidation,
                OutputValidity.NumericOutput,
                DisplayUnits.NoUnits,
                LedColourType.Default,
                true)
        {
            manager.outputHeader += HandleLicensedFeatures;
        }

        private void HandleLicensedFeatures(object sender, EventArgs e)
        {
            // The handler receives plain EventArgs, so the type is checked at run time, and
            // arguments of any other type are dropped without logging.
            var args = e as LicensedFeaturesValueEventArgs;
            if (args != null)
            {
                SendToDisplays(args);
            }
        }

        protected override void Input(ValueEventArgs e)
        {
            //Not needed.
        }
    }
}
