/*
 * Entry point that passes command-line arguments to one static MeterDataManagerConsoleApp's Main.
 */
namespace LiveMeterDataManager
{
    class Program
    {
        public Program()
        {
        }

        static readonly MeterDataManagerConsoleApp app = new MeterDataManagerConsoleApp();

        static void Main(string[] args)
        {
            app.Main(args);
        }
    }
}
