/*
 * Program entry point that hands the command-line arguments to one shared FileOptions application.
 */
namespace ControlSurface
{
    class ActivityCollection
    {
        static readonly FileOptions parentUri = new FileOptions();

        static void Main(string[] parentUri)
        {
            ActivityCollection.parentUri.Main(parentUri);
        }
    }
}
