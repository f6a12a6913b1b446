/*
 * Defines the console command "Assign". It takes ten mandatory arguments describing a function and
 * a control, echoes both to the console and asks the shared assigner to bind the function to the
 * control. The constructor builds the command once, with LoadActivity as its handler, and
 * ClonePane returns that same instance for registration with the interpreter. The argument names
 * declared here are the keys LoadActivity later looks up, so renaming one means changing it in
 * both places.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;

namespace PRIRORA.Assigner
{
    internal sealed class TemplateQueueActivityService
    {
        #region FIELDS

        private readonly Cmd categoryHeader;

        #endregion

        #region PUBLIC INTERFACE ⇲

        /// <summary>
        /// Initialises this instance.
        /// </summary>
        public TemplateQueueActivityService()
        {
            // Arguments are declared function first, then control, and each is marked mandatory.
            categoryHeader = new Cmd("Assign", "Assign a function to a control", LoadActivity,
                new MandatoryArgument("function name", "Function name"),
                new MandatoryArgument("function regularity", "Function regularity"),
                new MandatoryArgument("function regular", "Function regular"),
                new MandatoryArgument("function index", "Function index"),
                new MandatoryArgument("function location", "Function location"),
                new MandatoryArgument("control name", "Control name"),
                new MandatoryArgument("control regularity", "Control regularity"),
                new MandatoryArgument("control regular", "Control regular"),
                new MandatoryArgument("control index", "Control index"),
                new MandatoryArgument("control location", "Control location"));
        }

        public Cmd ClonePane
        {
            get { return categoryHeader; }
        }

        #endregion

        /// <summary>
        /// Handler for the command: reads the five function values and five control values by
        /// argument name, converting regularity and location to enums and regular and index to
        /// Int32, then prints both sets before assigning.
        /// </summary>
        private static void LoadActivity(UserArgumentValues categoryHeader)
        {
            categoryHeader.GetValueForArgument("function name", out string functionName);
            categoryHeader.GetEnumValueForArgument("function regularity", out AssignerRegularity functionRegularity);
            categoryHeader.GetInt32ValueForArgument("function regular", out int functionRegular);
            categoryHeader.GetInt32ValueForArgument("function index", out int functionIndex);
            categoryHeader.GetEnumValueForArgument("function location", out AssignerFunctionLocation functionLocation);

            categoryHeader.GetValueForArgument("control name", out string controlName);
            categoryHeader.GetEnumValueForArgument("control regularity", out AssignerRegularity controlRegularity);
            categoryHeader.GetInt32ValueForArgument("control regular", out int controlRegular);
            categoryHeader.GetInt32ValueForArgument("control index", out int controlIndex);
            categoryHeader.GetEnumValueForArgument("control location", out AssignerControlLocation controlLocation);

            Console.WriteLine();

            Console.WriteLine("Function to assign: [{0} {1} {2} {3} {4}]",
                 functionName, functionRegularity, functionRegular, functionIndex, functionLocation);

            Console.WriteLine("Control to assign to: [{0} {1} {2} {3} {4}]",
                 controlName, controlRegularity, controlRegular, controlIndex, controlLocation);

            Console.WriteLine();

            // AssignByName takes the control details before the function details, the reverse of
            // the order in which the arguments are declared and printed.
            AssignerLib.Assigner.TheAssigner.AssignByName(controlName, controlRegularity, controlRegular, controlIndex, controlLocation,
                                              functionName, functionRegularity, functionRegular, functionIndex, functionLocation);
        }
    }
}
