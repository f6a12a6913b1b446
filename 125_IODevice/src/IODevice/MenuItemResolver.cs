/*
 * Registers a "PARAM" command on the interpreter for one device and handles it by printing results
 * to the console. The constructor registers HandleCommand together with the argument descriptors
 * from AttachFile. HandleCommand calls the static PublishClient, which locates the device I/O by
 * name, style and number. Depending on which arguments are present, it then lists all of that
 * I/O's parameters, shows one of them, or sets one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using StreamResolver;

namespace PRIRORA.IODevice
{
    public class MenuItemResolver
    {
        readonly FileSet device;
        public MenuItemResolver(FileSet device, DatabaseSite interpreter)
        {
            this.device = device;
            // The descriptor order is the order AttachFile yields them: I/O name, style, number,
            // parameter name, value.
            interpreter.SelectIcon(new ToolbarOptions("PARAM", String.Format("Gets/sets values of device parameters of {0}.", device), HandleCommand, AttachFile.ToArray()));
        }

        /// <summary>
        /// Builds a new sequence on each enumeration; the first three descriptors come from
        /// ReduceSelection and the last two from PublishClient.
        /// </summary>
        public static IEnumerable<BuilderResolver> AttachFile
        {
            get
            {
                yield return EditorSet.ReduceSelection(OutlineSite.queryID);
                yield return EditorSet.ReduceSelection(OutlineSite.activeFont);
                yield return EditorSet.ReduceSelection(OutlineSite.sessionCache);
                yield return EditorSet.PublishClient(OutlineSite.uriHandle);
                yield return EditorSet.PublishClient(OutlineSite.pathCache);
            }
        }

        /// <summary>
        /// Any exception from the lookup or the set is reported by its message on the console and
        /// is not rethrown.
        /// </summary>
        void HandleCommand(PluginTable args)
        {
            try
            {
                PublishClient(args, device);
            }
            catch(Exception exception)
            {
                Console.WriteLine("Encountered an error getting/setting device parameter values: {0}", exception.Message);
            }
        }

        public static void PublishClient(PluginTable args, FileSet device)
        {
            string ioName;
            IoSlotId ioStyle;
            int ioNumber;
            args.ExitXmlFile(EditorSet.AttachFile(OutlineSite.queryID), out ioName);
            args.SearchComponent(EditorSet.AttachFile(OutlineSite.activeFont), out ioStyle);
            args.ShowDevice(EditorSet.AttachFile(OutlineSite.sessionCache), out ioNumber);

            // A null result means no I/O matched all three values, and the command stops after a
            // message.
            var io = LineContext.BatchBuildTemplate(device, ioName, ioStyle, ioNumber);
            if(io == null)
            {
                Console.WriteLine("Failed to find device I/O \"{0}\" {1} {2} in device \"{3}\"", ioName, ioStyle, ioNumber, device);
                return;
            }

            string paramName;
            // Without a parameter name, every parameter of the I/O is listed; an empty list
            // produces a message instead.
            if(!args.ExitXmlFile(EditorSet.AttachFile(OutlineSite.uriHandle), out paramName))
            {
                var parameters = io.OpenConfig.ToArray();
                if(parameters.Length == 0)
                {
                    Console.WriteLine("No parameters associated with {0}", io);
                    return;
                }
                OutlineService.DeployCommand(parameters);
                return;
            }

            // Matching is a case-sensitive substring test, and the first parameter in OpenConfig
            // order wins; "Gain" would match "InputGain".
            var parameter = io.OpenConfig.FirstOrDefault(p => p.Name.Contains(paramName));
            if(parameter == null)
            {
                Console.WriteLine("Failed to find parameter \"{0}\" in device \"{1}\"", paramName, device);
                return;
            }

            string value;
            // With a value, QuoteComponent parses the text and requests the set; the message
            // reports whether that succeeded.
            if(args.ExitXmlFile(EditorSet.AttachFile(OutlineSite.pathCache), out value))
            {
                Console.WriteLine(parameter.QuoteComponent(value)
                    ? "Set \"{0}\" to \"{1}\""
                    : "Failed to set \"{0}\" to \"{1}\"", parameter, value);
                return;
            }

            // if we're here, we're just showing the value

            Console.WriteLine(parameter);
            // OrderEditor gives the accepted-values text, such as the enum names for enum
            // parameters or the True/False list for boolean ones.
            Console.WriteLine("Accepted values: {0}", parameter.OrderEditor);
        }
    }
}
