/*
 * Registers one shared upgrader with SnapshotStorageGenericStorage for every suffixed ADC memento
 * name under each of four vendor values. AttachWindow takes the six names of each of the two
 * converters and registers the same upgrader instance for every name and vendor pair, which gives
 * 2 × 6 × 4 = 48 registrations. The nested upgrader returns the same static Vendors and
 * AdcConverters arrays, so the vendors it reports and the converters it applies match the
 * registrations.
 */
namespace LiveAudioServer
{
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    ///     Registers the upgraders for the stored ADC parameter mementos.
    /// </summary>
    public static class DriveConverterOutlineAttribute
    {
        /// <summary>
        /// One element with the default value 0, so both converters process index 0 only. Both
        /// share this array.
        /// </summary>
        private static readonly int[] AdcIndices = new int[1];

        /// <summary>
        /// AdcIndices must stay above this field, because static initializers run in textual order.
        /// If AdcIndices came after it, the converters would receive null and fail their assertion.
        /// </summary>
        private static readonly AdcParameterValueMementosConverter[] AdcConverters = new[]
            {
                new AdcParameterValueMementosConverter(" A", AdcIndices)
                    {
                        MementoAutoSection = AutoSection.Adc
                    },
                new AdcParameterValueMementosConverter(" B", AdcIndices)
                    {
                        MementoAutoSection = AutoSection.Adc
                    }
            };

        private static readonly AssignerRegularity[] Vendors = new[]
            {
                AssignerRegularity.Vendor,
                AssignerRegularity.Packaging,
                AssignerRegularity.D64,
                AssignerRegularity.D16
            };

        public static void AttachWindow()
        {
            var updater = new SnapshotStorageGenericStorageUpgrader<AdcMementosUpgrader>();

            foreach (var memento in
                AdcConverters.SelectMany(converter => converter.DisconnectPackage))
            {
                foreach (var vendor in Vendors)
                {
                    // The same upgrader instance is passed for every registration.
                    SnapshotStorageGenericStorage.RegisterUpgrader(updater, memento, vendor);
                }
            }
        }

        private sealed class AdcMementosUpgrader : ComponentHelperOutlineAttribute
        {
            protected override IEnumerable<AssignerRegularity> BuildMethod
            {
                get
                {
                    return Vendors;
                }
            }

            protected override IEnumerable<ViewTokenOutlineAttribute> EditTextFile
            {
                get
                {
                    return AdcConverters;
                }
            }
        }
    }
}
