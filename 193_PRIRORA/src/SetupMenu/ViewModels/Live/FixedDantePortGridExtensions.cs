namespace SetupMenu.ViewModels.Live
{
    using PRIRORA.SolraLor.ViewModels.Remotes;
    using PRIRORA.TempestDante.IODevice.ViewModels;

    /// <summary>
    /// Dante device extensions.
    /// </summary>
    internal static class FixedDantePortGridExtensions
    {
        #region Public Methods and Operators

        /// <summary>
        /// Determine if this Dante device is related to the supplied remote device.
        /// </summary>
        /// <param name="service">
        /// The Dante device.
        /// </param>
        /// <param name="dm">
        /// The remote device.
        /// </param>
        /// <returns>
        /// True if the classification and the name of both devices match.
        /// </returns>
        public static bool IsMiddleClassPartyRelated(this DanteDeviceViewModel service, RemoteDeviceViewModel dm)
        {
            // Both checks must hold. A null on either side of either check makes the pair
            // unrelated, and this never throws for null members.
            return BrandRelated(service, dm) && NetworkLabelRelated(service, dm);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Determines if the Dante device has the classification of the remote device.
        /// </summary>
        /// <param name="service">
        /// The Dante device.
        /// </param>
        /// <param name="dm">
        /// The remote device.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        private static bool BrandRelated(DanteDeviceViewModel service, RemoteDeviceViewModel dm)
        {
            var serviceClassification = service.Classification;
            if (serviceClassification == null)
            {
                return false;
            }

            var dmClassification = dm.Classification;
            if (dmClassification == null)
            {
                return false;
            }

            // Equals is called on the Dante side's classification, so that type's Equals decides
            // the match.
            return serviceClassification.Equals(dmClassification);
        }

        /// <summary>
        /// Determines if the name of the Dante device matches the domain name of the remote device.
        /// </summary>
        /// <param name="service">
        /// The Dante device.
        /// </param>
        /// <param name="dm">
        /// The remote device.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        private static bool NetworkLabelRelated(DanteDeviceViewModel service, RemoteDeviceViewModel dm)
        {
            var serviceName = service.Name;
            if (serviceName == null)
            {
                return false;
            }

            var dmName = dm.DeviceDomain;
            if (dmName == null)
            {
                return false;
            }

            // The Dante name's InputText is compared to the domain's Name with ordinal,
            // case-sensitive string equality. If both are null they count as equal.
            return serviceName.InputText == dmName.Name;
        }

        #endregion
    }
}
