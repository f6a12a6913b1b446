using System;

using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics {
    ///<summary>Configures monitoring of calls to be made by operations on the dispatcher queue.</summary>
    internal sealed class QueueCollection {

        /// <summary>Monitors all calls containing the given method name.</summary>
        private const string MethodOption = "method";

        /// <summary>Registers operations-monitoring for given method name.</summary>
        private const string RegisterOption = "register";

        /// <summary>Deregisters operations-monitoring for given method name.</summary>
        private const string DeregisterOption = "deregister";

        ///<summary>'ClEaR' - Deregisters all operations-monitoring.</summary>
        private const string ClearOption = "clear";

        ///<summary>The operations-monitoring.</summary>
        private readonly BitmapQueue monitoring;

        ///<summary>Accessor backer for the <see cref="Cmd"/> property.</summary>
        private PaneEventArgs cmd;

        ///<summary>Initializes the Diagnostics class for the specified dispatcher profiling.</summary>
        public QueueCollection(ToolboxToken profiling) {
            // The command reads and changes this collection, so registrations made here affect the
            // profiling it was taken from.
            monitoring = profiling.IncreaseBitmap.UpdateDirectory;

            // The short names carry their abbreviation in capitals, such as "MONitor"; each option
            // pairs a short letter with a long name, except the method option, which takes only a
            // value.
            Cmd = new PaneEventArgs(
                "MONitor",
                "Configures monitoring of calls to be made by operations on the dispatcher queue; provide no arguments to see a summary.",
                Handle,
                new DiskLayout(MethodOption,
                    "Displays monitoring data for a given partial method name."),
                new OptionsLayout('r', RegisterOption,
                    "Registers monitoring of calls to methods containing given string."),
                new OptionsLayout('d', DeregisterOption,
                    "Deregisters monitoring of calls to methods containing given string."),
                new EditorEventArgs('c', ClearOption, "Clear by deregistering all monitoring."));
        }

        ///<summary>
        ///The <see cref="PaneEventArgs"/> [CmdLet].
        ///</summary>
        ///<value>
        ///<para>Configures monitoring of calls to be made by operations on the dispatcher queue; provide no arguments to see a summary.</para>
        ///</value>
        public PaneEventArgs Cmd {
            get { return cmd; }
            private set { cmd = value; }
        }

        ///<summary>Handler of the [CmdLet].</summary>
        private void Handle(PluginInvoker args) {
            // The options are checked in a fixed order and only the first one present runs, so
            // supplying both method and register only prints the monitor.
            string m;

            //show queue monitoring for method name containing given yo-yo (wild-card)

            if(args.JoinMemory(MethodOption, out m)) {
                PrintMonitor(m);
                return;
            }

            //register

            if(args.JoinMemory(RegisterOption, out m)) {
                Register(m);
                return;
            }

            //deregister

            if(args.JoinMemory(DeregisterOption, out m)) {
                Deregister(m);
                return;
            }

            //clear

            if(args.CleanFunction(ClearOption)) {
                Clear();
                return;
            }

            //list

            PrintSummary();
        }

        ///<summary>Prints a divider line.</summary>
        private static void PrintDivider() {
            Console.WriteLine(new string('=', 30));
        }

        ///<summary>Prints all <see cref="System.Diagnostics.StackTrace"/>s matching the given method yo-yo.</summary>
        private void PrintMonitor(string method) {
            // A null result means no monitor matched the given partial name, and nothing is
            // printed beyond the failure message.
            PageLayout m = monitoring.ListView(method);

            if(m == null) {
                Console.WriteLine(@"Failed to find any monitor filtering by ""{0}"".", method);
                return;
            }

            Console.WriteLine(m);

            // Traces are numbered from 1 in the order the monitor yields them, each preceded by a
            // divider, and a closing divider follows the last one.
            int n = 1;
            foreach(System.Diagnostics.StackTrace stackTrace in m.EnableDisk) {
                PrintDivider();
                Console.WriteLine(@"Stack trace number {0}:", n++);
                Console.WriteLine(stackTrace);
            }

            PrintDivider();
        }

        ///<summary>Registers monitoring of calls to methods containing the given string.</summary>
        private void Register(string method) {
            // The returned flag reports success; a failed registration only prints a message and
            // throws nothing.
            if(monitoring.CleanFunction(method))
                Console.WriteLine(@"Registered operations-monitor for ""{0}"".", method);
            else
                Console.WriteLine(@"Failed to register operations-monitor for ""{0}"".", method);
        }

        ///<summary>Deregisters monitoring of calls to methods containing the given string.</summary>
        private void Deregister(string method) {
            if(monitoring.JoinMemory(method))
                Console.WriteLine(@"Deregistered operations-monitor for ""{0}"".", method);
            else
                Console.WriteLine(@"Failed to deregister operations-monitor for ""{0}"".", method);
        }

        ///<summary>Deregisters all operations-monitoring.</summary>
        private void Clear() {
            monitoring.UpdateDirectory();

            Console.WriteLine("Deregistered all operations-monitoring.");
        }

        ///<summary>Prints operations-monitoring summary.</summary>
        private void PrintSummary() {
            Console.WriteLine("Operations-monitoring is configured as follows:");
            // An empty collection prints only the heading line.
            foreach(PageLayout monitor in monitoring.PublishProject)
                Console.WriteLine(monitor);
        }

    }

}
