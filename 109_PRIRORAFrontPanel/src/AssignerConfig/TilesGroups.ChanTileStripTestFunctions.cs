/*
 * Builds, once for each function group specifier returned for per-strip regularity, two trees of
 * test functions for the channel tile strip. One tree nests QueryTestFunctions, Query and Content,
 * and Content holds push-switch tests. The other tree is ChanTileStripTestFunctions, which holds a
 * bitmap display group, a solo group, a push-switch test added straight to it, and a meter group.
 * Each group's id comes from groupSpec.ToFunctionGroupId with a fixed name.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.AssignerConfig
{
	/// <summary>
	/// Groups of functions to be sent to the assigner
	/// </summary>
	partial class TilesGroups : GroupBuilder
	{
		/// <summary>
		/// Define function groups for the Blacklight's CHANTILE_TEST function 
		/// </summary>
		private void BuildChanTileStripTestFunctionGroups()
		{
			// The regularity selects which specifiers GetFunctionGroupSpecifiers yields, so the
			// loop body runs once per specifier.
			var iRegularity = AssignerRegularity.PerStrip;
			foreach (var groupSpec in GetFunctionGroupSpecifiers(iRegularity))
			{
				FunctionGroup queryTestFunctions = new FunctionGroup(groupSpec.ToFunctionGroupId(@"ChanTile.QueryTestFunctions"));
				FunctionGroup query = new FunctionGroup(groupSpec.ToFunctionGroupId(@"ChanTile.QueryTestFunctions.Query"));
				// The nesting goes QueryTestFunctions, then Query, then Content, and each child is
				// attached before functions are added to it.
				queryTestFunctions.AddFunctionGroup(query);
				FunctionGroup contentAndPins = new FunctionGroup(groupSpec.ToFunctionGroupId(@"ChanTile.QueryTestFunctions.Query.Content"));
				query.AddFunctionGroup(contentAndPins);

				contentAndPins.AddFunction(@"ChanTile.TestPushSwitchFunction", index: 4);
				contentAndPins.AddFunction(@"ChanTile.TestPushSwitchFunction", index: 4);

				FunctionGroup chanTileStripTestFunctions = new FunctionGroup(groupSpec.ToFunctionGroupId(@"ChanTileStripTestFunctions"));
				FunctionGroup testBitmap = new FunctionGroup(groupSpec.ToFunctionGroupId(@"ChanTile.TestBitmapDisplayGroup"));
				chanTileStripTestFunctions.AddFunctionGroup(testBitmap);
				testBitmap.AddFunction(@"ChanTile.TestSelectSwitchFunction.LED1", index: 0);
				// These nine NoFunctionId entries follow LED1, so the bitmap group has ten
				// positions with only the first one named.
				testBitmap.AddFunction(NoFunctionId);
				testBitmap.AddFunction(NoFunctionId);
				testBitmap.AddFunction(NoFunctionId);
				testBitmap.AddFunction(NoFunctionId);
				testBitmap.AddFunction(NoFunctionId);
				testBitmap.AddFunction(NoFunctionId);
				testBitmap.AddFunction(NoFunctionId);
				testBitmap.AddFunction(NoFunctionId);
				testBitmap.AddFunction(NoFunctionId);

				FunctionGroup soloTestFunctions = new FunctionGroup(groupSpec.ToFunctionGroupId(@"ChanTile.SoloTestFunctions"));
				chanTileStripTestFunctions.AddFunctionGroup(soloTestFunctions);
				soloTestFunctions.AddFunction(@"ChanTile.TestPushSwitchFunction", index: 3);

				// This push switch is added to the outer group itself and sits beside its
				// subgroups, not inside one.
				chanTileStripTestFunctions.AddFunction(@"ChanTile.TestPushSwitchFunction", index: 5);

				FunctionGroup meterTestFunctions = new FunctionGroup(groupSpec.ToFunctionGroupId(@"ChanTile.MeterTestFunctions"));
				chanTileStripTestFunctions.AddFunctionGroup(meterTestFunctions);
				// All three fader test functions in the meter group use index 0.
				meterTestFunctions.AddFunction(@"ChanTile.TestFaderFunction.Signal", index: 0);
				meterTestFunctions.AddFunction(@"ChanTile.TestFaderFunction.Gate", index: 0);
				meterTestFunctions.AddFunction(@"ChanTile.TestFaderFunction.Comp", index: 0);
			}
		}
	}
}
