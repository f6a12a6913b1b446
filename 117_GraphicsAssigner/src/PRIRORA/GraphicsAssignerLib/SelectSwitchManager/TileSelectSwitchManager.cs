/*
 * Specializes the bank manager for console tiles. Banks are added by bay regular, which is turned
 * into the tile's position among the channel tiles in configured order before being passed to the
 * base AddBank. A single shared instance comes from Instance, created lazily through the nested
 * class.
 */
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.Severity;

namespace PRIRORA.GraphicsAssignerLib.SelectSwitchManager
{
    public sealed class TileSelectSwitchManager : BankSelectSwitchManager
    {
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("TileSelectSwitchManager");

        public static TileSelectSwitchManager Instance
        {
            get
            {
                return Nested.instance;
            }
        }

        public TileSelectSwitchManager()
            :base(true)
        {
        }

        public void AddBank(int bayRegular, IEnumerable<FunctionId> selectFunctionIds, BankGroupAssigner bankGroupAssigner)
        {
            int bankIndex = GetOrderedTileIndex(bayRegular);
            base.AddBank(bankIndex, selectFunctionIds, bankGroupAssigner);
        }

        /// <summary>
        /// Returns -1 when no channel tile has the given bay regular. A tile whose bay regular
        /// cannot be found is logged and skipped, since null never equals the argument. Example: if
        /// the channel tiles in order have bay regulars 4, 7 and 9, asking for 7 gives 1.
        /// </summary>
        private static int GetOrderedTileIndex(int comparisonBayRegular)
        {
            int result = -1;

            TileConfig[] tileConfigs = ConsoleHardwareConfigStore.OrderTileConfigs(ConsoleHardwareConfigStore.GetTileConfigs().Where(r => r.TileType.IsChannelTileType()));
            for (int i = 0; i < tileConfigs.Length; ++i)
            {
                int? tileBayRegular = ConsoleHardwareConfigStore.GetBayRegularFromTileId(tileConfigs[i].Id);
                if (tileBayRegular == null)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "GetOrderedTileIndex: Unable to determine bay regular for tile with ID 0x{0:x4}.", tileConfigs[i].Id);
                }

                if (tileBayRegular == comparisonBayRegular)
                {
                    result = i;
                    break;
                }
            }

            return result;
        }

        private class Nested
        {
            internal static readonly TileSelectSwitchManager instance = new TileSelectSwitchManager();

            /// <summary>
            /// The explicit static constructor keeps the runtime from creating the instance before
            /// Instance is first read.
            /// </summary>
            static Nested()
            {
            }
        }
    }
}
