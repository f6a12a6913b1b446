/*
 * Defines byte constants that name the report identifiers used with the KVM card. Each value is a
 * compile-time constant. The numbering is not contiguous: nothing is defined between 6 and 10,
 * between 20 and 27, or between 31 and 69.
 */
using PRIRORA.UtilsLib;

namespace KvmCard
{
    internal class KvmReportIds
    {
        public const byte Enumerate = 1;
        public const byte Decoded = 2;
        public const byte ModelNum = 3;
        public const byte Undefined4 = 4;
        public const byte TxV1 = 5;
        public const byte RxV1 = 6;
        public const byte PacketCountAndFirmwareVer = 10;
        public const byte SystemPower = 11;
        public const byte GeneralInfo = 12;
        public const byte Undefined13 = 13;
        public const byte Undefined14 = 14;
        public const byte Undefined15 = 15;
        public const byte Error = 16;
        public const byte ReceiverInSlotCount = 17;
        public const byte ActiveDeviceCount = 18;
        public const byte MaxDeviceCount = 19;
        public const byte DDC_Info = 20;
        public const byte F_Key = 27;
        public const byte LED = 28;
        public const byte ReceiverPTZ_Load = 29;
        public const byte CopyEDIDToReceiverCmd = 30;
        public const byte ReceiverDSN = 31;
        public const byte LanCfg = 69;
        public const byte ForceReceiverDsn = 70;

        /// <summary>
        /// The class holds only constants, so an instance created here carries no state of its own.
        /// </summary>
        public KvmReportIds()
        {
        }
    }
}
