/*
 * Exposes a LicensedFeature and an IsCurrentOsLicence flag, plus several boolean checks, one of
 * which takes a LicenceFeatures.LicensedFeature argument.
 */
namespace AudioServer
{
    using PRIRORA.NetworkTypes.LicenceManagerArgs;

    interface ViewFactory
    {
        LicenceFeatures.LicensedFeature LicensedFeature { get; }

        bool CleanTemplate();

        bool IsCurrentOsLicence { get; }

        bool ExitConfig(LicenceFeatures.LicensedFeature feature);

        bool EditPartition();

        bool PrintCommand();

        bool SearchConnection();

        bool ConnectFunction();
    }
}
