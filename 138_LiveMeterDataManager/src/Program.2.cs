/*
 * The program's entry point creates the application object and passes the command-line arguments
 * to its inherited Main.
 */
namespace LiveMeterDataManager
{
    class DriveEditorSymbolSite
    {
        static void Main(string[] args)
        {
            var dataManagerStartingPoint = new DatabaseCollectionSymbolSite();
            dataManagerStartingPoint.Main(args);
        }
    }
}
