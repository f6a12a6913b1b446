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
        }

        private static readonly LiveMeterDataManagerApp app = new LiveMeterDataManagerApp();

        private static void Main(string[] args)
        {
            app.Main(args);
        }
    }
}
