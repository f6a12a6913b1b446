/*
 * Builds the condition layout groups by creating a ConditionLayoutActivityService and calling its
 * BuildGroups.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace OverviewScreen
{
    public static class DomainStreamActivityService
    {
		public static void BuildMemory()
		{
			var groupBuilder = new ConditionLayoutActivityService();
			groupBuilder.BuildGroups();
		}
    }
}
