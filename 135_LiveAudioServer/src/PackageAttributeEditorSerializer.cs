/*
 * Holds one static NetworkScopeEditorSerializer and passes argument arrays from its private
 * ReplaceBuilder to that instance's Main.
 */
namespace LiveAudioServer
{
    class PackageAttributeEditorSerializer
    {
        private static readonly NetworkScopeEditorSerializer Program = new NetworkScopeEditorSerializer();

        private static void ReplaceBuilder(string[] args)
        {
            Program.Main(args);
        }
    }
}
