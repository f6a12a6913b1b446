/*
 * Defines an "Assign" console command that takes ten mandatory arguments: five describe the
 * function and five describe the target control. When the command runs, Assign reads each value by
 * its argument name and converts it to a string, an Int32 or one of the assigner enums. It prints
 * both sets of values, then passes them to AssignerLib.Assigner.TheAssigner.AssignByName. That
 * call takes the control fields first and the function fields second, the reverse of the order the
 * user types them.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;

namespace PRIRORA.Assigner
{
    sealed internal class ViewSerializerGroupAttribute
    {
        /// <summary>
        /// Built once in the constructor and exposed read-only through Cmd.
        /// </summary>
        private readonly Cmd cmd;

        public ViewSerializerGroupAttribute()
        {
            // Positional order is function name, regularity, regular, index and location, then the
            // same five for the control. The literal names here must match the lookup strings in
            // Assign.
            this.cmd = new Cmd("Assign",
                          "Assign a function to a control",
                          Assign,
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

        public Cmd Cmd { get { return this.cmd; } }

        /// <summary>
        /// Static because it uses only the parsed arguments and the shared TheAssigner instance,
        /// not any instance state.
        /// </summary>
        private static void Assign(UserArgumentValues arguments)
        {
            String functionName;
            arguments.GetValueForArgument("function name", out functionName);

            AssignerRegularity functionRegularity;
            // The regularity and location arguments are parsed into the AssignerRegularity,
            // AssignerFunctionLocation and AssignerControlLocation enums; "regular" and "index"
            // are read as Int32.
            arguments.GetEnumValueForArgument("function regularity", out functionRegularity);

            Int32 functionRegular;
            arguments.GetInt32ValueForArgument("function regular", out functionRegular);

            Int32 functionIndex;
            arguments.GetInt32ValueForArgument("function index", out functionIndex);

            AssignerFunctionLocation functionLocation;
            arguments.GetEnumValueForArgument("function location", out functionLocation);

            String controlName;
            arguments.GetValueForArgument("control name", out controlName);

            AssignerRegularity controlRegularity;
            arguments.GetEnumValueForArgument("control regularity", out controlRegularity);

            Int32 controlRegular;
            arguments.GetInt32ValueForArgument("control regular", out controlRegular);

            Int32 controlIndex;
            arguments.GetInt32ValueForArgument("control index", out controlIndex);

            AssignerControlLocation controlLocation;
            arguments.GetEnumValueForArgument("control location", out controlLocation);

            // The blank lines around the two bracketed lines set off the echo of the parsed values
            // from other console output.
            Console.WriteLine();
            Console.WriteLine("Function to assign: [{0} {1} {2} {3} {4}]",
                              functionName,
                              functionRegularity,
                              functionRegular,
                              functionIndex,
                              functionLocation);
            Console.WriteLine("Control to assign to: [{0} {1} {2} {3} {4}]",
                              controlName,
                              controlRegularity,
                              controlRegular,
                              controlIndex,
                              controlLocation);
            Console.WriteLine();

            // The order is reversed from the command line. For example, for "Assign f ... c ...",
            // c and its four fields fill the first five parameters, and f and its fields fill the
            // last five.
            AssignerLib.Assigner.TheAssigner.AssignByName(controlName,
                                              controlRegularity,
                                              controlRegular,
                                              controlIndex,
                                              controlLocation,
                                              functionName,
                                              functionRegularity,
                                              functionRegular,
                                              functionIndex,
                                              functionLocation);
        }
    }
}
