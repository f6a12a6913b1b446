/*
 * Registers an interactive "Assign" command that takes ten named parameters, five describing a
 * function and five describing a control. When the command runs, AssignCommand reads each
 * parameter back under the same name, echoes both descriptions to the console, and asks the
 * assigner to bind them by name. The parameter strings in the constructor and in AssignCommand
 * must match exactly, or the lookups find nothing.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;

namespace PRIRORA.Assigner
{
	internal sealed class DeviceTableServerLayout
    {
        private readonly TreeNodeSerializer command;

        public DeviceTableServerLayout()
        {
            // Parameters are declared function first, then control; AssignCommand reads them in
            // that order.
            command = new TreeNodeSerializer("Assign", "Assign a function to a control", AssignCommand,

                    new TextFileManager("function name", "Function name"),
                    new TextFileManager("function regularity", "Function regularity"),
                    new TextFileManager("function regular", "Function regular"),
                    new TextFileManager("function index", "Function index"),
                    new TextFileManager("function location", "Function location"),

                    new TextFileManager("control name", "Control name"),
                    new TextFileManager("control regularity", "Control regularity"),
                    new TextFileManager("control regular", "Control regular"),
                    new TextFileManager("control index", "Control index"),
                    new TextFileManager("control location", "Control location")
                    );
        }

        /// <summary>
        /// Exposes the built command so the caller can register it.
        /// </summary>
        public TreeNodeSerializer LoadPage
        {
            get { return command; }
        }

        private static void AssignCommand(DriveInfo args)
        {
            string functionName;
            args.UncheckMethod("function name", out functionName);
            // Regularity and location values are read as typed values through GenerateDockingPane,
            // while regular and index values are read through ExitActivator as integers.
            args.GenerateDockingPane<AssignerRegularity>("function regularity", out AssignerRegularity functionTests);
            args.ExitActivator("function regular", out int functionRegular);
            args.ExitActivator("function index", out int functionIndex);
            args.GenerateDockingPane<AssignerFunctionLocation>("function location", out AssignerFunctionLocation functionLocation);

            string controlName;
            args.UncheckMethod("control name", out controlName);
            args.GenerateDockingPane<AssignerRegularity>("control regularity", out AssignerRegularity controlTests);
            args.ExitActivator("control regular", out int controlRegular);
            args.ExitActivator("control index", out int controlIndex);
            args.GenerateDockingPane<AssignerControlLocation>("control location", out AssignerControlLocation controlLocation);

            Console.WriteLine();
            Console.WriteLine("Function to assign: [{0} {1} {2} {3} {4}]", functionName, functionTests, functionRegular, functionIndex, functionLocation);
            Console.WriteLine("Control to assign to: [{0} {1} {2} {3} {4}]", controlName, controlTests, controlRegular, controlIndex, controlLocation);
            Console.WriteLine();

            // AssignByName takes the control's five values first and the function's five second,
            // the reverse of the order the command declares them.
            AssignerLib.Assigner.TheAssigner.AssignByName(
                controlName, controlTests, controlRegular, controlIndex, controlLocation,
                functionName, functionTests, functionRegular, functionIndex, functionLocation);
        }
    }
}
