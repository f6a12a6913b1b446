using System;
using PRIRORA.AudioServer.LicenceManager;
using PRIRORA.NetworkTypes.LicenceManagerArgs;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// The audio server's licensed features provider: the features the server's licence manager
    /// last published, and a change each time it publishes them.
    /// </summary>
    internal class FunctionEditor : ILicensedFeaturesProvider
    {
        private volatile LicensedFeaturesValueEventArgs licensedFeatures = new LicensedFeaturesValueEventArgs();

        public FunctionEditor()
        {
            Singleton<LicenceManager>.Instance.handlerEnabled += OnLicensedFeaturesPublished;
        }

        public event EventHandler LicensedFeaturesChanged;

        public bool IsFeatureLicensed(LicenceFeatures.LicensedFeature feature)
        {
            return licensedFeatures.IsFeatureLicensed(feature);
        }

        private void OnLicensedFeaturesPublished(object sender, EventArgs e)
        {
            if (e is LicensedFeaturesValueEventArgs published)
            {
                licensedFeatures = published;
                LicensedFeaturesChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
