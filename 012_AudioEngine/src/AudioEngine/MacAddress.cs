/*
 * Collects up to six octets in the order they are added and formats them as colon-separated,
 * two-digit uppercase hex after a label. For example, 0x0A then 0xFF gives "MAC address: 0A:FF".
 * An address with fewer than six octets is formatted as it stands.
 */
using System;
using System.Collections.Generic;
using System.Text;


namespace AudioEngine
{
    class MacAddress
    {
        public const int AddressLength = 6;

        readonly Queue<Byte> macAddressOctets = new Queue<Byte>(AddressLength); 

        public MacAddress()
        {}

        public void AddOctet(byte octet)
        {
            // A seventh octet throws and leaves the queue unchanged.
            if (macAddressOctets.Count == AddressLength)
            {
                throw new InvalidOperationException("Attempted to add too many octets to the MAC address.");
            }
            macAddressOctets.Enqueue(octet);
        }

        public override String ToString()
        {
            var addressByteArray = macAddressOctets.ToArray();
            var builder = new StringBuilder("MAC address: ");
            int numberOfOctets = addressByteArray.Length;

            for (int i = 0; i < numberOfOctets; i++)
            {
                builder.Append(addressByteArray[i].ToString("X2"));
                // The colon is left off after the last octet, so there is no trailing separator.
                if (i != numberOfOctets-1)
                {
                    builder.Append(":");
                }
            }

            return builder.ToString();
        }
    }
}
