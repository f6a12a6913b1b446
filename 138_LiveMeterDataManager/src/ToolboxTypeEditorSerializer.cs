/*
 * Creates one static instance of the console application and passes a string array to its Main.
 */
namespace LiveMeterDataManager
{
    internal class ToolboxTypeEditorSerializer
    {
        private static readonly ResourceSiteEditorSerializer containerProxy = new ResourceSiteEditorSerializer();

        private static void ReplaceBuilder(string[] owner)
        {
            ToolboxTypeEditorSerializer.containerProxy.Main(owner);
        }
    }
}
