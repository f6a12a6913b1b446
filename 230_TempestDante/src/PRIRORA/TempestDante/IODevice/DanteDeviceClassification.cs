/*
 * Base for Dante device classifications that match browsed devices by manufacturer ID and model
 * ID. Each instance registers itself with DanteDevicesHost when constructed. Subclasses override
 * ManufacturerId and ModelIds, and the default CheckBrowsedDevice compares them with a browsed
 * device's properties. A classification with no model IDs counts as generic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolteRen;

namespace PRIRORA.TempestDante.IODevice
{
    public abstract class DanteDeviceClassification : PRIRORA.NetworkTypes.IODevice.Classification
    {
        /// <summary>
        /// Registration happens inside the base constructor, before any subclass constructor body
        /// has run.
        /// </summary>
        protected DanteDeviceClassification(string name) : base(name, false)
        {
            DanteDevicesHost.Instance.RegisterSupportedClassification(this);
        }

        public virtual string ManufacturerId
        {
            get { return string.Empty; }
        }

        public virtual IEnumerable<Id64> ModelIds
        {
            get { yield break; }
        }

        public virtual bool IsGeneric
        {
            // With the default empty ModelIds this is true.
            get { return !ModelIds.Any(); }
        }

        /// <summary>
        /// Subclasses should override this function to indicate if this classification
        /// matches a browsed device.
        /// </summary>
        /// <param name="browsedDeviceProperties">Describes a device found by browsing.</param>
        protected internal virtual bool CheckBrowsedDevice(BrowsedDeviceProperties browsedDeviceProperties)
        {
            PRIRORA.UtilsLib.PriroraAssert.Assert(browsedDeviceProperties != null);

            string manufacturerId = browsedDeviceProperties.ManufacturerId;
            Id64 modelId = browsedDeviceProperties.ModelId;

            // A browsed device missing either ID never matches.
            if (manufacturerId == null || modelId == null)
            {
                return false;
            }

            // Manufacturer IDs are compared with string.Equals, which is case-sensitive, and the
            // model ID must be in ModelIds. With the default empty ModelIds the result is always
            // false, so a generic classification never matches here.
            return ManufacturerId.Equals(browsedDeviceProperties.ManufacturerId)
            && ModelIds.Contains(modelId);
        }
    }
}
