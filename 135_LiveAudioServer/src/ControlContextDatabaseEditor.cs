/*
 * Process entry point: Main passes its arguments to the one static ActionTableDatabaseEditor.
 */
namespace LiveAudioServer
{
    class ControlContextDatabaseEditor
    {
        private static readonly ActionTableDatabaseEditor s_app = new ActionTableDatabaseEditor();

        static void Main(string[] args)
        {
            s_app.Main(args);
        }
    }
}
