/*
 * Creates the per-console tile setup functions once and, when the path layer lock option is
 * present, one path lock function per strip regular. The created objects are not stored in any
 * variable here.
 */
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.FrontPanel.Shared.Functions;

namespace PRIRORA.FrontPanel.Helper
{
    public static class TileSetupFunctions
    {
        #region public methods

        public static void MakeFunctions()
        {
            new ScreenFollowSelectStateFunction("ScreenFollowSelectMode", AssignerRegularity.PerConsole, 0, 0);
            new ChanTileBitmapDisplayShowFunction("ChanTileLcdShowType", AssignerRegularity.PerConsole, 0, 0, EnumValueEventArgs<PathLabelLcd>.GetEnumValueEventArgs(PathLabelLcd.ShowInfo), null);
            new KeypadLockStateFunction("KeypadLockMode", AssignerRegularity.PerConsole, 0, 0);
            new TileConfigurationStateGenericFunction("TileCalibrationState", AssignerRegularity.PerConsole, 0, 0);

            // this depends on the set option and is not always set.
            if( Options.Options.HasPathLayerLock )
            {
                // Each strip regular gets its own function under the same name, told apart by its
                // regular index, so N strip regulars give N instances.
                foreach( int pathMasterIndex in AssignerRegularityHelper.AllRegulars( AssignerRegularity.PerStrip ) )
                {
                    new PathLockedRegularityRegularFunction( "PathLockFunctions.PathLockedFunc", AssignerRegularity.PerStrip, pathMasterIndex, 0 );
                }
            }
        }

        #endregion
    }
}
