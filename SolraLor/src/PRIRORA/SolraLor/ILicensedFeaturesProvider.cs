using System;
using PRIRORA.NetworkTypes.LicenceManagerArgs;

namespace PRIRORA.SolraLor
{
    /// <summary>
    /// The program's source of licensed features (its licence manager), which it registers with
    /// <see cref="LicensedFeaturesProviderRegistry"/>.
    /// </summary>
    public interface ILicensedFeaturesProvider
    {
        bool IsFeatureLicensed(LicenceFeatures.LicensedFeature feature);

        event EventHandler LicensedFeaturesChanged;
    }
}
