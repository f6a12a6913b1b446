/*
 * Entry point that passes the command-line arguments to one static LiveMeterDataManagerApp
 * instance.
 */
namespace LiveMeterDataManager
{
    class Program
    {
        public Program()
        {
            // no-op
        }

        static private readonly LiveMeterDataManagerApp app = new LiveMeterDataManagerApp();

        static private void Main(string[] args)
        {
            app.Main(args);
        }
    }
}
