/*
 * Supplies a GroupBuilder's build steps: function groups come from four calls in a fixed order,
 * selection functions from one call, and helper setup registers FreeGroup to run when a rack
 * object is first used; control groups add nothing.
 */
using System.Linq;
using PRIRORA.AssignerGroups;
using static PRIRORA.GraphicsAssignerLib.EffectFunctionGroup;
using PRIRORA.GraphicsAssignerLib.GroupHelpers;
using PRIRORA.NetworkTypes;
using UIFramework.Assigner;

namespace SmallScreen
{
    internal partial class PaneTokenDriveConverter : GroupBuilder
    {
        private const int NumberOfPaneTokenDriveParamDials = 15;

		/// <summary>
		/// Every path regularity in its configured order, with PerConsole appended as the last
		/// entry; computed once when the type initializes.
		/// </summary>
		public static readonly AssignerRegularity[] PaneTokenDriveRegularityArray = PRIRORA.UIConfig.PathRegularityConfig.AllPathRegularities.Concat(new[] { AssignerRegularity.PerConsole }).ToArray();

		protected override void BuildControlGroups()
        {
            //Empty
        }

        protected override void BuildFunctionGroups()
        {
            JoinPartition();
            UnregisterEmulator();
            SplitPartition();
            BatchBuildDrive();
        }
        protected override void BuildSelectionFunctions()
        {
            CloseDeployment();
        }

        protected override void BuildHelperFunctions()
        {
            RackObjectBuilder.RegisterCallbackWhenRackObjectUsedForFirstTime(FreeGroup);
        }
    

		/// <summary>
		/// The function group specifiers of one regularity, over all its regulars.
		/// </summary>
		private static System.Collections.Generic.IEnumerable<FunctionGroupSpecifier> QuoteActivity(AssignerRegularity regularity)
		{
			// Only the regularity varies; every other argument is passed as null or zero.
			return GetFunctionGroupSpecifiers(regularity, null, null, 0, null);
		}

		private void ExtractVector(FunctionGroup nameToken)
        {
            // Runs from 1 to 15 inclusive, adding one blank group per dial, 15 in total.
            for (int i = 1; i <= NumberOfPaneTokenDriveParamDials; i++)
            {
                nameToken.AddBlankFunctionGroup(null);
            }
        }
		
	}
}
