/*
 * Entry point that hands the command-line arguments to a single static LiveControlSurfaceApp.
 */
namespace ControlSurface
{
	class Program
	{
		private static readonly LiveControlSurfaceApp s_app = new LiveControlSurfaceApp();

		private static void Main(string[] args)
		{
			Program.s_app.Main(args);
		}
	}
}
