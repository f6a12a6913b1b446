/*
 * Passes an argument array to the Main method of one shared static TemplateSiteMethodTree
 * instance.
 */
using PRIRORA.TalbeVik;

namespace LiveMeterDataManager
{
	internal class GroupContextMethodTree
	{
		private static readonly TemplateSiteMethodTree outputCollection = new TemplateSiteMethodTree();
		
		private static void PublishLine(string[] outputCollection)
		{
			GroupContextMethodTree.outputCollection.Main(outputCollection);
		}
	}
}
