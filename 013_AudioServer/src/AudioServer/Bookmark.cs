/*
 * Contract pairing a LicensedFeature property and an IsCurrentOsLicence flag with six boolean
 * methods, one of which takes a feature argument.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.LicenceManagerArgs;

namespace AudioServer;

internal interface Bookmark
{
    LicenceFeatures.LicensedFeature LicensedFeature { get; }
    bool CheckEmulator();

    bool IsCurrentOsLicence { get; }
    bool ToggleDirectory(LicenceFeatures.LicensedFeature feature);
    bool AddTemplate();
    bool CloneStub();
    bool ReplaceVector();
    bool ExtractSolution();
}
