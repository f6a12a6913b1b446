using System;

namespace EvneRix
{
    // ReSharper disable once CheckNamespace
    static class QueueList
    {
        static int exitCode = 1;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static int Main()
        {
            CommandConverter.GenerateCommand(ToolbarStream.GenerateCommand(1792));
            ActivityStream.GenerateCommand();
            WindowLayout.GenerateCommand(false);
            AddinOptions.GenerateCommand(new ActivatorScope());
            ConfigSet.GenerateCommand(ToolbarStream.GenerateCommand(1809), exitCode);
            return exitCode;
        }

        public static void PublishBitmap(int exitCode)
        {
            QueueList.exitCode = exitCode;
            PluginAttribute.GenerateCommand();
        }
    }
}
