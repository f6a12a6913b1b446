/*
 * Creates one BookmarkToken per studio-monitor regular, all sharing a single WindowManager, and
 * keeps them in an array indexed by each regular's offset from the lowest regular. Lookups by
 * regular go through ToIndex and return null for regulars outside the array. It also registers a
 * STUdiomonitor command level with the global interpreter. Its handlers print monitor formats,
 * list the available formats and set a monitor's format by index, writing errors to the console
 * rather than throwing.
 */
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System;
using System.Linq;

namespace AudioServer
{
    class QueueScope
    {
        /// <summary>
        /// Regularity of the TB Studio Monitors
        /// </summary>
        public const AssignerRegularity nameToken = AssignerRegularity.PerStudioMonitor;
        /// <summary>
        /// Holds one slot per regular. Slot 0 belongs to the lowest regular, because ToIndex
        /// subtracts the minimum.
        /// </summary>
        readonly BookmarkToken[] studioMonitors = new BookmarkToken[AssignerRegularityHelper.NumRegulars(nameToken)];

        /// <summary>
        /// This object handles the assignment of Studio Monitoring properties to TBGroups
        /// </summary>
        public QueueScope()
        {
            // One instance is built here and handed to every monitor created in the loop below.
            WindowManager assignerScope = new WindowManager();

            // Create the studio monitors
            foreach (int regular in AssignerRegularityHelper.AllRegulars(nameToken))
            {
                studioMonitors[ToIndex(regular)]
                    = new BookmarkToken(nameToken, regular, assignerScope);
            }

            // Runs after the loop, so the command handlers find the monitors already stored.
            RegisterCommands();
        }

        public static string CheckComponent(int regular)
        {
            // Turns the zero-based index into a one-character digit: the lowest regular gives '1',
            // the next gives '2'.
            return ((char)(ToIndex(regular) + '1')).ToString();
        }
        static int ToIndex(int regular)
        {
            return regular - AssignerRegularityHelper.Min(nameToken);
        }

        /// <summary>
        /// Gets the Studio Monitor
        /// </summary>
        /// <param name="regular">Regular of the studio monitor to return</param>
        /// <returns>The Studio Monitor at the specific index or null</returns>
        public BookmarkToken SortVector(int regular)
        {
            BookmarkToken result = null;
            int key = ToIndex(regular);
            // Out-of-range regulars give null instead of an index exception.
            if (key >= 0 && key < studioMonitors.Length)
            {
                result = studioMonitors[key];
            }
            return result;
        }

        private void RegisterCommands()
        {
            //CmdInterp Commands
            CmdLevel smLevel = new CmdLevel("STUdiomonitor", "Studio Monitor diagnostics");
            smLevel.AddCmd(new Cmd("SEtf", "<regular> <format> Sets format (0 based) of Studio Monitor", SetFormatCommand));
            smLevel.AddCmd(new Cmd("SHow", "<regular> Shows format of specified Studio Monitor, or for all", ShowCommand));
            smLevel.AddCmd(new Cmd("FOrmats", "Shows available formats", FormatsCommand));

            Singleton<Interp>.Instance.AddCmd(smLevel);
        }

        private void ShowMonitor(int regular)
        {
            int index = ToIndex(regular);
            if (index < 0 || index >= studioMonitors.Length)
            {
                Console.WriteLine("Regular " + regular + " not valid");
                return;
            }

            if (studioMonitors[index] == null)
            {
                Console.WriteLine("Regular " + regular + " not created");
                return;
            }

            // Prints the monitor's own string form, followed by the display name of its current
            // format.
            Console.WriteLine("Regular " + regular + ": " + studioMonitors[index] + " : "
                + studioMonitors[index].InsertControl.DisplayName);
        }

        /// <summary>
        /// CmdLine interpreter method to print the format of the
        /// Studio Monitor
        /// </summary>
        private void ShowCommand()
        {
            //No regular means show all

            if (Singleton<Interp>.Instance.EndOfLine())
            {
                foreach (int regular in AssignerRegularityHelper.AllRegulars(nameToken))
                {
                    ShowMonitor(regular);
                }
            }
            else
            {
                int regular;
                Singleton<Interp>.Instance.GetInt(out regular);
                ShowMonitor(regular);
            }
        }

        private void SetFormatCommand()
        {
            int regular;
            // Arguments are read in order: the regular first, then the zero-based format index.
            Singleton<Interp>.Instance.GetInt(out regular);
            int format;
            Singleton<Interp>.Instance.GetInt(out format);

            int index = ToIndex(regular);
            if (index < 0 || index >= studioMonitors.Length)
            {
                Console.WriteLine("Regular " + regular + " not valid");
                return;
            }

            BookmarkToken monitor = studioMonitors[index];

            if (monitor == null)
            {
                Console.WriteLine("Regular " + regular + " not created");
                return;
            }

            // The format index must fall inside the list Format.GetAllFormats returns. With four
            // formats, 0 to 3 pass, and 4 prints the valid range 0..3.
            if (format < 0 || format >= Format.GetAllFormats().Count)
            {
                Console.WriteLine("format {0} invalid.  Valid range is 0..{1}",
                                  format, Format.GetAllFormats().Count - 1);
                return;
            }

            Format studioFormat = Format.GetAllFormats()[format];
            Console.WriteLine("setting StudioMonitor {0} to format {1}",
                              regular, studioFormat.DisplayName);
            // Assigning the format to the monitor's InsertControl is the only effect; nothing here
            // re-reads or confirms it.
            monitor.InsertControl = studioFormat;
        }

        private void FormatsCommand()
        {
            // The indices printed here are the same zero-based values SEtf accepts.
            for (int index = 0; index < Format.GetAllFormats().Count; index++)
            {
                Console.WriteLine("format {0} : {1}", index, Format.GetAllFormats()[index].DisplayName);
            }
        }
    }
}
