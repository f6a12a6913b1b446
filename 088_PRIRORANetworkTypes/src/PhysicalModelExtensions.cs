/*
 * Maps PhysicalModel values to the live, broadcast and Oracle families with plain equality chains.
 * The families here are not exclusive: TempestPC appears in both the broadcast and the live test.
 * A caller that checks the families in turn therefore gets whichever match it tries first.
 */
using System.Runtime.CompilerServices;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Family membership of physical console models.
    /// </summary>
    public static class PhysicalModelExtensions
    {
        /// <summary>
        /// Any value not listed returns false from all three tests.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsInBroadcastFamily(this PhysicalModel physicalModel) =>
            physicalModel == PhysicalModel.T500 ||
            physicalModel == PhysicalModel.Ts400 ||
            physicalModel == PhysicalModel.Ts300 ||
            physicalModel == PhysicalModel.TempestRack ||
            physicalModel == PhysicalModel.TempestPC;

        /// <summary>
        /// L500L500Plus is a single value covering both models, and LiveExpander also counts as
        /// live.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsInLiveFamily(this PhysicalModel physicalModel) =>
            physicalModel == PhysicalModel.L100 ||
            physicalModel == PhysicalModel.L200 ||
            physicalModel == PhysicalModel.L300 ||
            physicalModel == PhysicalModel.L350 ||
            physicalModel == PhysicalModel.L450 ||
            physicalModel == PhysicalModel.L500L500Plus ||
            physicalModel == PhysicalModel.L550 ||
            physicalModel == PhysicalModel.L650 ||
            physicalModel == PhysicalModel.LiveExpander ||
            physicalModel == PhysicalModel.TempestPC;

        /// <summary>
        /// Odyssey and OracleDesktop count as Oracle family alongside Oracle itself.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsInOracleFamily(this PhysicalModel physicalModel) =>
            physicalModel == PhysicalModel.Oracle ||
            physicalModel == PhysicalModel.Odyssey ||
            physicalModel == PhysicalModel.OracleDesktop;
    }
}
