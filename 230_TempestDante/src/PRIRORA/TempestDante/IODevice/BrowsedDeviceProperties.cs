/*
 * Holds the identifying facts of a device found by network browsing: name, device ID, model ID and
 * manufacturer ID. SortVector builds an instance from a browsed Device, giving null when the name
 * or device ID is missing. A shared None instance stands for no device and prints as "None".
 * Classifications read these values to decide whether they match a device.
 */
using System.Text;
using SolteRen;
using SolteRen.Browsing;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    public class BrowsedDeviceProperties
    {
         #region Static Fields

        /// <summary>
        /// A sentinel with every field null, built through the private constructor; ToString tells
        /// it apart by reference.
        /// </summary>
        public static readonly BrowsedDeviceProperties None = new BrowsedDeviceProperties();

        #endregion
        #region Static Methods

        /// <summary>
        /// Returns null rather than an incomplete object when the device has no name or its ID
        /// cannot be read; model and manufacturer IDs are copied even when null.
        /// </summary>
        internal static BrowsedDeviceProperties SortVector(Device device)
        {
            string name = device.Name;
            if (name == null)
            {
                return null;
            }

            DeviceId deviceId = device.SafelyGetDeviceId();
            if (deviceId == null)
            {
                return null;
            }

            return new BrowsedDeviceProperties(name, deviceId, device.ModelId, device.ManufacturerIdCharsAsString);
        }

        #endregion

        #region Private Fields

        private readonly string name;
        private readonly DeviceId deviceId;
        private readonly Id64 modelId;
        private readonly string manufacturerId;

        #endregion

        private BrowsedDeviceProperties() { }

        /// <summary>
        /// Name and device ID are asserted non-null; model and manufacturer IDs may be null, and
        /// CheckBrowsedDevice treats that as no match.
        /// </summary>
        public BrowsedDeviceProperties(string name, DeviceId deviceId, Id64 modelId, string manufacturerId)
        {
            PriroraAssert.Assert(name != null, "name != null");
            PriroraAssert.Assert(deviceId != null, "deviceId != null");
            
            this.name = name;
            this.deviceId = deviceId;
            this.modelId = modelId;
            this.manufacturerId = manufacturerId;
        }

        #region Public Properties

        public string Name
        {
            get { return name; }
        }

        public DeviceId DeviceId
        {
            get { return deviceId; }
        }

        public Id64 ModelId
        {
            get { return modelId; }
        }

        public string ManufacturerId
        {
            get { return manufacturerId; }
        }

        #endregion

        public override string ToString()
        {
            if (this == None)
            {
                return "None";
            }
            // Produces "name deviceId modelId", with "<no model ID>" in place of a null model ID.
            return new StringBuilder().Append(Name).Append(" ").Append(DeviceId).Append(" ").Append(ModelId ?? (object) "<no model ID>").ToString();
        }
    }
}
