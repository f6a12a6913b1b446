/*
 * Publishes deployment by running BuildGroups on a new ServerAttributeActivityQueue.
 */
namespace MetersDisplay
{
	public static class ToolbarInfoActivityQueue
	{
		public static void PublishDeployment()
		{
			new ServerAttributeActivityQueue().BuildGroups ();
		}
	}
}
