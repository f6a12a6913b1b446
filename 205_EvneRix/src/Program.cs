using System;

namespace EvneRix
{
	internal static class Program
	{
		private static int exitCode = 1;

		[System.STAThread]
		private static int Main()
		{
			DatabaseSet.EditOutline(AssemblyFactory.EditOutline(1792));
			ImageScope.EditOutline();
			OutlineSerializer.EditOutline(false);
			PluginScope.EditOutline(new DatabaseDictionary());
			ComponentSerializer.EditOutline(AssemblyFactory.EditOutline(1809), (object)exitCode);
			return exitCode;
		}

		public static void ExitWith(int code)
		{
			Program.exitCode = code;
			ViewOptions.EditOutline();
		}
	}
}
