/*
 * Defines paired 16-bit message codes: each request code has a response code equal to the request
 * plus 32768, which is the request with the top bit of the ushort set. Because of this, a code
 * below 32768 marks a request and a code of 32768 or above marks a response, and the paired
 * response can be found by adding 32768.
 */
namespace PRIRORA.AudioServer
{
    internal class ComponentTable
    {
        public const ushort IP_SETTINGS = 0;
        /// <summary>
        /// Adding 32768 turns IP_SETTINGS 0 into 32768, so no response value can match any request
        /// value below 32768.
        /// </summary>
        public const ushort IP_SETTINGS_RESPONSE = IP_SETTINGS + 32768;
        public const ushort NETWORK_ADAPTER_NAME = 1;
        public const ushort NETWORK_ADAPTER_NAME_RESPONSE = NETWORK_ADAPTER_NAME + 32768;
        public const ushort NETWORK_ADAPTER_ASSIGN_MDNS_NAME = 2;
        public const ushort NETWORK_ADAPTER_ASSIGN_MDNS_NAME_RESPONSE = NETWORK_ADAPTER_ASSIGN_MDNS_NAME + 32768;
        public const ushort DANTE_SETTINGS = 3;
        public const ushort DANTE_SETTINGS_RESPONSE = DANTE_SETTINGS + 32768;
        public const ushort DANTE_GET_SETTINGS = 5;
        public const ushort DANTE_GET_SETTINGS_RESPONSE = DANTE_GET_SETTINGS + 32768;
        public const ushort DANTE_SET_SETTINGS = 7;
        public const ushort DANTE_SET_SETTINGS_RESPONSE = DANTE_SET_SETTINGS + 32768;
        public const ushort DANTE_SET_CLOCKING = 8;
        public const ushort DANTE_SET_CLOCKING_RESPONSE = DANTE_SET_CLOCKING + 32768;
        public const ushort CLOCK_CARD = 11;
        public const ushort CLOCK_CARD_RESPONSE = CLOCK_CARD + 32768;
        public const ushort DANTE_FAULTS_AND_INFO = 12;
        public const ushort DANTE_FAULTS_AND_INFO_RESPONSE = DANTE_FAULTS_AND_INFO + 32768;
        public const ushort HUBBERT = 13;
        public const ushort HUBBERT_RESPONSE = HUBBERT + 32768;
        public const ushort DANTE_PTP_STATUS = 242;
        /// <summary>
        /// For example, 242 + 32768 = 33010, which stays within ushort range because every request
        /// here is below 32768.
        /// </summary>
        public const ushort DANTE_PTP_STATUS_RESPONSE = DANTE_PTP_STATUS + 32768;
        public const ushort DIGIRAIL = 243;
        public const ushort DIGIRAIL_RESPONSE = DIGIRAIL + 32768;
    }
}
