/*
 * Describes which touch digitizer belongs to a screen and tests a candidate device against that
 * description. The settings are plain properties for XML serialization: the hex vendor and product
 * strings are stored, while their parsed integer forms are marked XmlIgnore. Each IsValid method
 * treats an unset criterion (an empty string or a zero port) as matching anything. A caller can
 * therefore require a device to pass all of them, and only the configured fields constrain it.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;

namespace PRIRORA.ScreenConfigurationLib
{
    public class DigitizerSettings
    {
        public DigitizerSettings()
        {
        }

        public PRIRORA.NetworkTypes.ScreenID Id { get; set; }
        public string DigitizerProduct { get; set; }
        public string CollectionId { get; set; }
        public string TouchVendorId { get; set; }
        public string TouchProductId { get; set; }
        public UInt64 TouchPortNumber { get; set; }
        public string TouchLocation { get; set; }


        [XmlIgnore]
        public int VendorId => int.TryParse(TouchVendorId, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out var result) ? result : 0;

        [XmlIgnore]
        public int ProductId => int.TryParse(TouchProductId, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out var result) ? result : 0;

        public void Show(string preamble)
        {
            Console.WriteLine($"{preamble}ScreenID \"{Id}\"");
            Console.WriteLine($"{preamble}DigitizerProduct \"{DigitizerProduct}\"");
            Console.WriteLine($"{preamble}CollectionId \"{CollectionId}\"");
            Console.WriteLine($"{preamble}Digitizier vId " + TouchVendorId + ", pId \"" + TouchProductId + "\" ");
            Console.WriteLine($"{preamble}TouchPortNumber \"{TouchPortNumber}\"");
            Console.WriteLine($"{preamble}TouchLocation \"{TouchLocation}\"");
            Console.WriteLine($"{preamble}ScreenID \"{Id}\"");
        }

        public override string ToString()
        {
            return $"id {Id}, vId {TouchVendorId}, pId {TouchProductId}, product '{DigitizerProduct}', TouchPortNumber {TouchPortNumber}, DigitizerLocation {TouchLocation}, Collection '{CollectionId}'";
        }

        public bool IsValidCollection(string devicePath)
        {
            // Case-insensitive substring match; devicePath must be non-null once CollectionId is
            // set.
            return string.IsNullOrEmpty(CollectionId) || devicePath.ToUpperInvariant().Contains(CollectionId.ToUpperInvariant());
        }

        public bool IsValidVendorAndProductId(int vendorId, int productId)
        {
            // Neither id is compared unless both are configured.
            if (string.IsNullOrEmpty(TouchVendorId) || string.IsNullOrEmpty(TouchProductId))
            {
                return true;
            }
            // An id that failed to parse compares as 0.
            return (VendorId == vendorId) && (ProductId == productId);
        }

        public bool IsValidTouchPort(UInt64 touchPort)
        {
            if (TouchPortNumber == 0)
            {
                return true;
            }
            return touchPort == TouchPortNumber;
        }

        public bool IsValidTouchLocation(string touchPort)
        {
            if (string.IsNullOrEmpty(TouchLocation))
            {
                return true;
            }
            // Unlike the collection check, this substring match is case-sensitive.
            return touchPort.Contains(TouchLocation);
        }

    }
}
