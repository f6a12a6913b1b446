/*
 * Implements the PARAM console command that lists or sets the device parameters of one host. The
 * constructor registers the command with its options. When the command runs, Execute hands the
 * parsed arguments to DisposeDirectory, which takes parameters from one named IO family or from
 * the whole host, optionally narrows them by name, and then either writes a value to each one or
 * prints them as a table. Two static layouts define the table columns: a full status view and a
 * shorter view of accepted input.
 */
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor.Domains;
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice
{
    public class XmlFileEventArgsRegistryTree
    {
        const string InputOption = "input";
        /// <summary>
        /// Full status table, where each column pairs a header with an accessor. The host column
        /// uses a typed converter that first casts the parameter's host with GetHostIo and then
        /// formats it with FormatHostIo.
        /// </summary>
        private static readonly DirectoryLayout<LineSiteRegistryTree> parameterLayout = new DirectoryLayout<LineSiteRegistryTree>(
            ToolboxConverter<LineSiteRegistryTree>.UnregisterEditor<PaneContextRegistryTree>(
                        "host", // All have the same host
                        GetHostIo,
                        FormatHostIo,
                        null),
            new ToolboxConverter<LineSiteRegistryTree>(
                        "name",
                        GetName),
            new ToolboxConverter<LineSiteRegistryTree>(
                        "value",
                        GetValue),
            new ToolboxConverter<LineSiteRegistryTree>(
                        "enabled",
                        GetEnabled),
            new ToolboxConverter<LineSiteRegistryTree>(
                        "active",
                        GetActive),
            new ToolboxConverter<LineSiteRegistryTree>(
                        "read-only",
                        GetReadOnly),
            new ToolboxConverter<LineSiteRegistryTree>(
                        "propagation",
                        GetPropagation),
            new ToolboxConverter<LineSiteRegistryTree>(
                        "can set",
                        GetCanSet),
            new ToolboxConverter<LineSiteRegistryTree>(
                        "colour",
                        GetColour)
            );

        /// <summary>
        /// Used instead of the full table when the input switch is present, and shows only each
        /// name and its AcceptedValues text.
        /// </summary>
        private static readonly DirectoryLayout<LineSiteRegistryTree> inputLayout = new DirectoryLayout<LineSiteRegistryTree>(
            new ToolboxConverter<LineSiteRegistryTree>(
                        "name",
                        GetInputName),
            new ToolboxConverter<LineSiteRegistryTree>(
                        "accepted input",
                        GetAcceptedValues));
        private readonly StubOptionsRegistryTree host;
        public XmlFileEventArgsRegistryTree(StubOptionsRegistryTree host, SymbolScope commands)
        {
            this.host = host;
            // The description embeds the host's string form, and the option list is copied into an
            // array from HideMethod at registration time.
            commands.HideMethod(new TeltanexScope("PARAM",
                string.Format("Gets/sets values of device parameters of {0}.", host),
                Execute,
                HideMethod.ToArray()));
        }

        /// <summary>
        /// Yields the option descriptors in the order d, s, n, p, i, v. All but i take their name
        /// and help from the NodeTokenRegistryTree table, while i is a plain switch built here.
        /// </summary>
        public static IEnumerable<SolutionLoader> HideMethod
        {
            get
            {
                yield return NodeTokenRegistryTree.UnregisterEditor(TextFileTypeRegistryTree.urlList, 'd');
                yield return NodeTokenRegistryTree.UnregisterEditor(TextFileTypeRegistryTree.cancelInitialized, 's');
                yield return NodeTokenRegistryTree.UnregisterEditor(TextFileTypeRegistryTree.parentVersion, 'n');
                yield return NodeTokenRegistryTree.UnregisterEditor(TextFileTypeRegistryTree.childUrl, 'p');
                yield return new SelectionConverter('i', InputOption, "Print the accepted input values.");
                yield return NodeTokenRegistryTree.UnregisterEditor(TextFileTypeRegistryTree.userDataID, 'v');
            }
        }

        private void Execute(IconDesigner arguments)
        {
            try
            {
                DisposeDirectory(arguments, host);
            }
            catch (Exception e)
            {
                // Any exception from selecting, parsing or setting ends up here as one console
                // line with its message, so errors are reported rather than propagated.
                Console.WriteLine("Encountered an error getting/setting device parameter values: {0}", e.Message);
            }
        }

        /* The command parameters from the command line
         * are fed into this function */
        public static void DisposeDirectory(IconDesigner arguments, StubOptionsRegistryTree host)
        {
            // -d : deviceIOName
            // -p : paramName
            // -s : ioStyle
            // -n : ioNumber
            // -v : value

            IEnumerable<LineSiteRegistryTree> selection;
            string deviceIOName;
            // When deviceIOName is given, ioStyle also becomes mandatory inside GetParametersOfIo.
            // Otherwise every parameter of the host is used.
            if (arguments.QuoteOptions(TextFileTypeRegistryTree.urlList.TestStream(), out deviceIOName))
            {
                // The list was specified
                selection = GetParametersOfIo(host, arguments, deviceIOName);
            }
            else
            {
                // List not specified, use all
                selection = GetAllParameters(host);
            }

            /* selection could be null if either:
                * The specified domain name is wrong
                * The IO name/style/number combination
                * is bad.
                * In either case, the user will get the
                * appropriate error message. 
                */
            if (selection == null)
                return;

            string paramName;
            // The filter compares lower-cased text by substring, so paramName "gain" keeps both
            // "Gain" and "InputGain". Where is lazy, so the filter runs only when the selection is
            // enumerated below.
            if (arguments.QuoteOptions(TextFileTypeRegistryTree.childUrl.TestStream(), out paramName))
            {
                // Parameter name specified, filter for that parameter name only
                selection = selection.Where(_ => _.Name.ToLower().Contains(paramName.ToLower()));
            }

            string value;
            // Setting and listing are exclusive. With a value, every selected parameter gets the
            // same text through its own SetValue, and the method returns without printing a table.
            // An empty selection prints nothing.
            if (arguments.QuoteOptions(TextFileTypeRegistryTree.userDataID.TestStream(), out value))
            {
                foreach (var param in selection)
                {
                    // Each parameter parses the text itself, so one value can succeed for some
                    // parameters and fail for others, and each gets its own result line.
                    Console.WriteLine(param.SetValue(value) ?
                        "Set \"{0}\" to \"{1}\"" :
                        "Failed to set \"{0}\" to \"{1}\"", param.Name, value);
                }

                // Don't display any further output
                return;
            }

            DirectoryLayout<LineSiteRegistryTree> directory;
            if (arguments.LoadControl(InputOption))
            {
                directory = inputLayout;
            }
            else
            {
                directory = parameterLayout;
            }

            // A lazy selection is enumerated here, with any name filter applied.
            Console.WriteLine(directory.SplitStore(selection, false));
        }

        static IEnumerable<LineSiteRegistryTree> GetAllParameters(StubOptionsRegistryTree host)
        {
            // A host that is a ContextLayoutRegistryTree contributes its own parameters, and any
            // other host contributes none. In both cases the parameters of every IO found by
            // InsertPane are added, and the two sequences are passed to ConnectWindow.
            var del = host as ContextLayoutRegistryTree;
            return new[]
            {
                del != null ? del.EnableEditorAndTestStream : Enumerable.Empty<LineSiteRegistryTree>(),
                EditorListRegistryTree.InsertPane(host).SelectMany(_=>_.EnableConfig)
            }.ConnectWindow();
        }

        static IEnumerable<LineSiteRegistryTree> GetParametersOfIo(StubOptionsRegistryTree host, IconDesigner arguments, string deviceIOName)
        {
            TemplateSerializerRegistryTree.IoSlotId ioStyle;
            // Without ioStyle the family name alone is not used. A message is printed, and null
            // tells DisposeDirectory to stop.
            if (!arguments.NavigateSolution(TextFileTypeRegistryTree.cancelInitialized.TestStream(), out ioStyle))
            {
                Console.WriteLine("{0} must be supplied if {1} is specified.",
                    TextFileTypeRegistryTree.cancelInitialized,
                    TextFileTypeRegistryTree.urlList);
                return null;
            }

            int ioNumber;
            // With ioNumber, which the help text calls 1-based, a single IO is looked up. Without
            // it, all IOs matching the name and style are looked up.
            if (arguments.DisconnectDialog(TextFileTypeRegistryTree.parentVersion.TestStream(), out ioNumber))
            {
                // IO number specified
                var io = EditorListRegistryTree.JoinAspect(host, deviceIOName, ioStyle, ioNumber);
                // Null means no IO matched. The message names what was searched, and returning
                // null stops the caller.
                if (io == null)
                {
                    Console.WriteLine(
                        "Failed to find \"{0}\" {1} {2} in \"{3}\"",
                        deviceIOName,
                        ioStyle,
                        ioNumber,
                        host
                        );
                    return null;
                }

                // ToArray fixes the parameter list at this point, so later filtering and setting
                // work on this snapshot.
                return io.EnableConfig.ToArray();
            }
            else
            {
                // IO number not specified
                var ios = EditorListRegistryTree.JoinAspect(host, deviceIOName, ioStyle);
                if (ios == null)
                {
                    Console.WriteLine("Failed to find \"{0}\" {1} in \"{2}\"", deviceIOName, ioStyle, host);
                    return null;
                }

                // Flattens the parameters of every matching IO into one array. For example, two
                // IOs with three parameters each give six entries.
                return ios.SelectMany(_ => _.EnableConfig).ToArray();
            }
        }

        static PaneContextRegistryTree GetHostIo(LineSiteRegistryTree parameter)
        {
            // Yields null when the parameter's host is not a PaneContextRegistryTree.
            return parameter.Host as PaneContextRegistryTree;
        }

        static object FormatHostIo(PaneContextRegistryTree ioHost)
        {
            // Produces "style name" from the IO behind the host. For example, style Out and name
            // Pump give "Out Pump".
            var io = ioHost.DeleteProcessAndTestStream;
            return string.Format(
                "{0} {1}",
                io.IOStyle,
                io.Name);
        }

        static object GetName(LineSiteRegistryTree parameter)
        {
            return parameter.Name;
        }

        static object GetValue(LineSiteRegistryTree parameter)
        {
            return parameter.RebuildDomain;
        }

        static object GetEnabled(LineSiteRegistryTree parameter)
        {
            return parameter.IsEnabled.ConnectWindow();
        }

        static object GetActive(LineSiteRegistryTree parameter)
        {
            return parameter.IsActive.ConnectWindow();
        }

        static object GetReadOnly(LineSiteRegistryTree parameter)
        {
            var readOnly = parameter.IsReadOnly.ConnectWindow();
            // When EnableStubAndTestStream is set, the read-only text gets the suffix " (local)".
            if (parameter.EnableStubAndTestStream)
            {
                readOnly += " (local)";
            }

            return readOnly;
        }

        static object GetPropagation(LineSiteRegistryTree parameter)
        {
            return parameter.PropagationPolicy;
        }

        static object GetCanSet(LineSiteRegistryTree parameter)
        {
            return parameter.CanSetValueInHost.ConnectWindow();
        }

        static object GetColour(LineSiteRegistryTree parameter)
        {
            return parameter.Colour;
        }

        static object GetInputName(LineSiteRegistryTree parameter)
        {
            return parameter.Name;
        }
        
        static object GetAcceptedValues(LineSiteRegistryTree parameter)
        {
            return parameter.AcceptedValues;
        }
    }
}
