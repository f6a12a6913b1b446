/*
 * Registers an INTEGRITY console command for one device and, when it runs, narrows through
 * optional arguments in the fixed order processor name, slot id, module index, parameter name. At
 * the first argument that is absent, DisableWindow prints every parameter in the scope reached so
 * far. When a name or index does not resolve, it prints a failure message and stops. ExitActivator
 * prints each parameter's text and integrity result in aligned columns, and RunIntegrityCommand
 * reports any exception as a console message.
 */
#define TRACE

using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice
{
    using unitaryOutput = TextFileSiteServerLayout<string, bool>;

    public class LineScopeServerLayout
    {
        private readonly OptionsAttributeServerLayout device;

        /// <summary>
        /// The command description embeds the device's ToString text, and its argument list is the
        /// four descriptors from UncheckMethod.
        /// </summary>
        public LineScopeServerLayout(OptionsAttributeServerLayout device, PartitionSerializer interpreter)
        {
            this.device = device;
            
            interpreter.CheckMenuItem(new TreeNodeSerializer("INTEGRITY", String.Format("Checks the integrity of device parameter values in {0}.", device), new MethodAttribute(this.RunIntegrityCommand), UncheckMethod.ToArray()));
        }

        /// <summary>
        /// Yields the four argument descriptors in the same order DisableWindow reads them:
        /// processor, slot, module index, parameter.
        /// </summary>
        public static IEnumerable<BuilderStack> UncheckMethod
        {
            get
            {
                yield return TextFileFactoryServerLayout.DeployIcon(AssemblyDesignerServerLayout.nextPropStore);
                yield return TextFileFactoryServerLayout.DeployIcon(AssemblyDesignerServerLayout.syncObjectCache);
                yield return TextFileFactoryServerLayout.DeployIcon(AssemblyDesignerServerLayout.activeManager);
                yield return TextFileFactoryServerLayout.DeployIcon(AssemblyDesignerServerLayout.wrapperDisposed);
            }
        }

        private void RunIntegrityCommand(DriveInfo args)
        {
            try
            {
                // The catch keeps an exception from a lookup or a parameter read from leaving the
                // command handler, printing only its message.
                LineScopeServerLayout.DisableWindow(args, this.device);
            }
            catch (Exception error)
            {
                Console.WriteLine("Encountered an error getting/setting device parameter values: {0}", error.Message);
            }
        }

        /// <summary>
        /// Each level returns after printing, so at most one scope is printed per call; for
        /// example, passing only a processor name and a slot id prints the parameters of every
        /// module in that slot.
        /// </summary>
        public static void DisableWindow(DriveInfo args, OptionsAttributeServerLayout device)
        {
            string processorName;
            if (!args.UncheckMethod(TextFileFactoryServerLayout.LoadPage(AssemblyDesignerServerLayout.nextPropStore), out processorName))
            {
                // return values of all parameters
                LineScopeServerLayout.ExitActivator(ToolboxOptionsServerLayout.LoadPage<MenuContextServerLayout>(device.DeviceIOCollections.SelectMany(LineScopeServerLayout.GetProcessorModules)).SelectMany(LineScopeServerLayout.GetAllModuleParameters).ToArray());

                return;
            }

            // find the processor
            PluginTypeServerLayout processor = EditorTreeServerLayout.SearchPartition(device, processorName);
            if (processor == null)
            {
                Console.WriteLine("Failed to find \"{0}\" in \"{1}\"", processorName, device);

                return;
            }

            PluginTypeServerLayout.IoSlotId slotId;
            // With no slot argument, the parameters of both module sets of the found processor are
            // printed.
            if (!args.GenerateDockingPane<PluginTypeServerLayout.IoSlotId>(TextFileFactoryServerLayout.LoadPage(AssemblyDesignerServerLayout.syncObjectCache), out slotId))
            {
                // return values of processor parameters
                LineScopeServerLayout.ExitActivator(new IEnumerable<MenuContextServerLayout>[] {processor.NavigateDialog, processor.CopyEmulator}.SelectMany(LineScopeServerLayout.GetSlotParameters).ToArray());

                return;
            }

            MenuContextServerLayout[] modules = EditorTreeServerLayout.PrintStub(processor, slotId);
            if (modules == null)
            {
                Console.WriteLine("Failed to find \"{0}\" {1} in \"{2}\"", processorName, slotId, device);

                return;
            }

            int moduleIndex;
            // With no module index, the parameters of every module returned for the slot are
            // printed.
            if (!args.ExitActivator(TextFileFactoryServerLayout.LoadPage(AssemblyDesignerServerLayout.activeManager), out moduleIndex))
            {
                // return values of parameters of the modules
                LineScopeServerLayout.ExitActivator(modules.SelectMany(LineScopeServerLayout.GetModuleParameters).ToArray());

                return;
            }

            MenuContextServerLayout module = EditorTreeServerLayout.DeployIcon(device, processorName, slotId, moduleIndex);
            if (module == null)
            {
                Console.WriteLine("Failed to find \"{0}\" {1} {2} in \"{3}\"", processorName, slotId, moduleIndex, device);

                return;
            }

            string parameterName;
            if (!args.UncheckMethod(TextFileFactoryServerLayout.LoadPage(AssemblyDesignerServerLayout.wrapperDisposed), out parameterName))
            {
                // return values of parameters of the module
                GroupEventArgsServerLayout[] parameters = module.ViewForm.ToArray();
                // Only this level reports an empty result; at the other levels an empty set prints
                // nothing, because ExitActivator returns early.
                if (parameters.Length == 0)
                {
                    Console.WriteLine("No parameters associated with \"{0}\"", module);

                    return;
                }

                LineScopeServerLayout.ExitActivator(parameters);

                return;
            }

            // The name match is exact and case-sensitive; when names repeat, the first match is
            // used.
            GroupEventArgsServerLayout parameter = module.ViewForm.FirstOrDefault(p => p.Name.Equals(parameterName));
            if (parameter == null)
            {
                Console.WriteLine("Failed to find \"{0}\" in \"{1}\"", parameterName, module);

                return;
            }

            // return value of parameter of the module
            LineScopeServerLayout.ExitActivator(parameter);

            return;
        }

        /// <summary>
        /// Each parameter is converted once into a text and integrity pair, and ToArray keeps
        /// ToString and NavigateDomain from running again while the width is measured and the rows
        /// are printed.
        /// </summary>
        public static void ExitActivator(params GroupEventArgsServerLayout[] parameters)
        {
            // extract string representation and integrity into Tuples
            var outputs = parameters
                .Select(LineScopeServerLayout.ToOutput)
                .ToArray();

            // if no parameters
            if (outputs.Length == 0)
                return;

            // find largest string representation of parameter
            int width = outputs
                .Select(LineScopeServerLayout.GetText)
                .OrderBy(LineScopeServerLayout.GetLength)
                .Last()
                .Length + 1;

            // for each tuple print <string representation>: <integrity>
            foreach (var output in outputs)
            {
                Console.Write(output.asString);
                Console.Write(new String(' ', width - output.asString.Length));
                Console.Write(": ");
                Console.WriteLine(output.integrity);
            }
        }

        /// <summary>
        /// Merges the processor's NavigateDialog and CopyEmulator module sets into one sequence
        /// through DeploymentTableServerLayout.EnablePane.
        /// </summary>
        private static IEnumerable<MenuContextServerLayout> GetProcessorModules(PluginTypeServerLayout processor)
        {
            return DeploymentTableServerLayout.EnablePane<MenuContextServerLayout>(new IEnumerable<MenuContextServerLayout>[] { processor.NavigateDialog, processor.CopyEmulator });
        }

        private static IEnumerable<GroupEventArgsServerLayout> GetAllModuleParameters(MenuContextServerLayout module)
        {
            return module.ViewForm;
        }

        /// <summary>
        /// Flattens one module set into the parameters of its modules; used at the processor level.
        /// </summary>
        private static IEnumerable<GroupEventArgsServerLayout> GetSlotParameters(IEnumerable<MenuContextServerLayout> modules)
        {
            return modules.SelectMany(LineScopeServerLayout.GetParameters);
        }

        private static IEnumerable<GroupEventArgsServerLayout> GetModuleParameters(MenuContextServerLayout module)
        {
            return module.ViewForm;
        }

        private static IEnumerable<GroupEventArgsServerLayout> GetParameters(MenuContextServerLayout module)
        {
            return module.ViewForm;
        }

        /// <summary>
        /// Pairs the parameter's ToString text with the result of its NavigateDomain call;
        /// ExitActivator reads these back as asString and integrity.
        /// </summary>
        private static unitaryOutput ToOutput(GroupEventArgsServerLayout parameter)
        {
            return new unitaryOutput(parameter.ToString(), parameter.NavigateDomain());
        }
        private static string GetText(unitaryOutput output)
        {
            return output.asString;
        }
        private static int GetLength(string text)
        {
            return text.Length;
        }
    }
}
