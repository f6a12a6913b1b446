/*
 * Collects up to six octets in arrival order and formats them as hexadecimal values separated by
 * colons. HcDeviceStatusPushHandler fills one per port from the incoming message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace AudioEngine
{
    internal class MacAddress
    {
        public const Int32 NumOctets = 6;

        public MacAddress()
        {
        }

        public void AddOctet(byte octet)
        {
            // A seventh octet throws. Fewer than six is allowed and prints only the octets added
            // so far.
            if (octetQueue.Count == MacAddress.NumOctets)
                throw new InvalidOperationException("Attempted to add too many octets to the MAC address.");

            octetQueue.Enqueue(octet);
        }

        public override string ToString()
        {
            byte[] octets = octetQueue.ToArray();
            StringBuilder stringBuilder = new StringBuilder("MAC address: ");
            
            for (int x = octets.Length, i = 0; i < x; i++)
            {
                // The "X" format does not pad, so octet 0x05 prints as "5" and an address may read
                // like "MAC address: 0:1B:5:FF:A:C".
                stringBuilder.Append(octets[i].ToString("X"));
                if (i != x - 1)
                    stringBuilder.Append(":");
            }

            return stringBuilder.ToString();
        }

        private readonly Queue<byte> octetQueue = new Queue<byte>(NumOctets);
    }
}
