/*
 * Wraps a command-interpreter Cmd named "Assign" that takes ten mandatory arguments: five
 * describing a function and five describing a control, each given as name, regularity, regular,
 * index and location. When the interpreter runs it, Assign reads the values back by those argument
 * names, prints both descriptions to the console, and passes them to the shared assigner's
 * AssignByName. Callers register the command through the Cmd property.
 */
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib {
    /// <summary>
    /// Command that assigns a function to a control by name.
    /// </summary>
    internal sealed class AssignCommand {
        private readonly Cmd cmd;

        public AssignCommand() {
            // The ten argument names given here are the keys that Assign reads back, so a rename
            // has to be made in both places.
            cmd = new Cmd("Assign", "Assign a function to a control", Assign,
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

        public Cmd Cmd { get { return cmd; } }

        /// <summary>
        /// Prints the requested assignment and assigns the named function to the named control.
        /// </summary>
        private static void Assign(UserArgumentValues args) {
            // Regularities and locations are parsed as enum types, while regular and index are
            // parsed as Int32.
            args.GetValueForArgument("function name", out string functionName);
            args.GetEnumValueForArgument("function regularity", out AssignerRegularity functionRegularity);
            args.GetInt32ValueForArgument("function regular", out int functionRegular);
            args.GetInt32ValueForArgument("function index", out int functionIndex);
            args.GetEnumValueForArgument("function location", out AssignerFunctionLocation functionLocation);
            args.GetValueForArgument("control name", out string controlName);
            args.GetEnumValueForArgument("control regularity", out AssignerRegularity controlRegularity);
            args.GetInt32ValueForArgument("control regular", out int controlRegular);
            args.GetInt32ValueForArgument("control index", out int controlIndex);
            args.GetEnumValueForArgument("control location", out AssignerControlLocation controlLocation);

            // The blank lines before and after set the two printed descriptions apart from other
            // console output.
            System.Console.WriteLine();
            System.Console.WriteLine($"Function to assign: [{functionName} {functionRegularity} {functionRegular} {functionIndex} {functionLocation}]");
            System.Console.WriteLine($"Control to assign to: [{controlName} {controlRegularity} {controlRegular} {controlIndex} {controlLocation}]");
            System.Console.WriteLine();

            // AssignByName takes the control's five values before the function's, which is the
            // reverse of the order in which they are declared and printed.
            Assigner.TheAssigner.AssignByName(controlName, controlRegularity, controlRegular, controlIndex, controlLocation, functionName, functionRegularity, functionRegular, functionIndex, functionLocation);
        }
    }
}
