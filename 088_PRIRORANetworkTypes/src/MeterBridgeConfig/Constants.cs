/*
 * The bay grid is 16 columns by 4 rows, or 64 cells, which equals MeterSlotCount; FxSlotCount is
 * half of that.
 */
namespace PRIRORA.NetworkTypes.MeterBridgeConfig
{
    public static class Constants
    {
        public const int BayGridColumns = 16;

        public const int BayGridRows = 4;

        public const int MeterSlotCount = 64;

        public const int FxSlotCount = 32;
    }
}
