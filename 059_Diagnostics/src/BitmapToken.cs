/*
 * Builds the "ProcessUtil" command menu. A Show command that lists ProcessUtil's public properties
 * through ViewProvider is always passed to the menu. A Write command that saves the settings to a
 * file is passed only when ProcessUtil.Publish is true. Write takes an optional filePath argument
 * and reports success or failure on the console.
 */
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Root of the commands that interrogate environmental settings such as those of ProcessUtil.
    /// </summary>
    public static class BitmapToken
    {
        public static TreeNodeInvoker ProcessVector()
        {
            MenuSite ret = new MenuSite("ProcessUtil", "Commands that interrogate environmental settings such as those of ProcessUtil.");
            // FormatAction is inherited from ViewProvider and yields the "Show" command named in
            // LineStream's constructor.
            ret.UnregisterActivator(new LineStream().FormatAction);
            if (ProcessUtil.Publish)
                ret.UnregisterActivator(new MemoryDictionary().ConnectStream);
            return ret;
        }
    }

    #region Commands
    internal sealed class MemoryDictionary
    {
        public TreeNodeInvoker ConnectStream
        {
            get
            {
                return new StoreEditor(
                    "Write",
                    string.Format("Writes configurable properties of {0}", typeof(ProcessUtil)),
                    WriteSettings, new OutlineCollection(FilePathArgument, "Optional path of the file to write to; omit to create/overwrite the standard config file."));
            }
        }
        private const string FilePathArgument = "filePath";
        private static void WriteSettings(ImageType arguments)
        {
            string filePath;
            // A false result means the argument was not given. The null path is then passed to
            // RegisterToolbox, which the argument's help text ties to the standard config file.
            if (!arguments.FreeClient(FilePathArgument, out filePath))
                filePath = null;

            if (ProcessUtil.RegisterToolbox(filePath))
                System.Console.WriteLine("Successfully wrote global settings to file at {0}.", filePath ?? "standard location");
            else
                System.Console.WriteLine("ERROR: failed to write global settings to file.");
        }
    }


    // Displays the current config settings.
    internal sealed class LineStream : ViewProvider
    {
        public LineStream() : base("Show", typeof(ProcessUtil)) { }
    }
    #endregion
}
