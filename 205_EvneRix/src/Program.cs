using System;

namespace EvneRix
{
	internal static class Program
	{
		private static int exitCode = 1;

		[System.STAThread]
		private static int Main()
		{
			DatabaseSet.EditOutline(DriveStack.ChangeLine(1792));
			ImageScope.EditOutline();
			OutlineSerializer.EditOutline(false);
			PluginScope.EditOutline(new FileStack());
			ComponentSerializer.EditOutline(DriveStack.ChangeLine(1809), (object)exitCode);
			return exitCode;
		}

		public static void ExitWith(int code)
		{
			Program.exitCode = code;
			ViewOptions.EditOutline();
		}
	}
}
