using System;
using System.Linq;

using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    /// Utility for resolving a classification from its name.
    /// </summary>
    public sealed class DeviceClassificationsResolver
    {
        /// <summary>
        /// Given the name of a classification, attempt to resolve a matching classification.
        /// </summary>
        /// <param name="classificationName">The name of the classification to try and find.</param>
        /// <param name="allowPartialMatch">
        /// If <see langword="false"/> then <paramref name="classificationName"/> has to match
        /// a classification name exactly.  Otherwise partial matching against each supported
        /// classification will be tried.
        /// </param>
        /// <returns><see cref="DanteDeviceClassification"/> or <see langword="null"/>.</returns>
        public static DanteDeviceClassification ResolveNameToClassification(String classificationName,
                                                                             Boolean allowPartialMatch = false)
        {
            // match unique classification names
            var provider = Singleton<SupportedDeviceClassificationsProvider>.Instance;
            // Exact match is case-sensitive and ordinal via String.Equals; a null
            // classificationName matches nothing here, but on the partial path below it throws on
            // ToLower.
            var matchingClassification =
                provider.AllSupportedDeviceClassifications.FirstOrDefault(classification => classification.Name.Equals(classificationName));

            // An exact hit always wins, even when partial matching is allowed; with partial
            // matching off a miss returns null.
            if (matchingClassification != null || !allowPartialMatch)
            {
                // May be null when nothing matches exactly.
                return matchingClassification;
            }

            // when provided the hardware name rather than classification name the solution is still useful
            return provider.AllSupportedDeviceClassifications.FirstOrDefault(classification =>
                classification.Name.ToLower().Contains(classificationName.ToLower()));
        }
    }
}
