/*
 * Builds an "Assign" command that takes ten mandatory arguments, five describing a function and
 * five describing a control, each as name, regularity, regular, index and location. When run,
 * AssignFunction reads the values back by the same argument names and echoes both descriptions to
 * the console. It then hands them to the shared assigner's AssignByName, control first. The
 * command is built once in the constructor and exposed through Cmd.
 */
namespace PRIRORA.AssignerLib
{
    using System;
    using PRIRORA.AssignerLib;
    using PRIRORA.CmdInterp;
    using PRIRORA.NetworkTypes;

    internal sealed class ResourceSet
    {
        private readonly Cmd cmd;

        public ResourceSet
            ()
        {
            // The names given here are the keys AssignFunction later looks the values up by, so
            // both places must change together.
            cmd = new Cmd
                (
                    "Assign", "Assign a function to a control", AssignFunction, [
                            new MandatoryArgument("function name", "Function name"),
                            new MandatoryArgument("function regularity", "Function regularity"),
                            new MandatoryArgument("function regular", "Function regular"),
                            new MandatoryArgument("function index", "Function index"),
                            new MandatoryArgument("function location", "Function location"),
                            new MandatoryArgument("control name", "Control name"),
                            new MandatoryArgument("control regularity", "Control regularity"),
                            new MandatoryArgument("control regular", "Control regular"),
                            new MandatoryArgument("control index", "Control index"),
                            new MandatoryArgument("control location", "Control location")
                        ]
                );
        }

        public Cmd Cmd => cmd;

        private static void AssignFunction
            (UserArgumentValues userArgumentValues)
        {
            // Each lookup returns a result that is discarded, and only the out values are used;
            // regularity and location are read as enums, regular and index as Int32, and names as
            // strings.
            _ = userArgumentValues.GetValueForArgument("function name", out string functionName);
            _ = userArgumentValues.GetEnumValueForArgument("function regularity", out AssignerRegularity functionRegularity);
            _ = userArgumentValues.GetInt32ValueForArgument("function regular", out int functionRegular);
            _ = userArgumentValues.GetInt32ValueForArgument("function index", out int functionIndex);
            _ = userArgumentValues.GetEnumValueForArgument("function location", out AssignerFunctionLocation functionLocation);

            _ = userArgumentValues.GetValueForArgument("control name", out string controlName);
            _ = userArgumentValues.GetEnumValueForArgument("control regularity", out AssignerRegularity controlRegularity);
            _ = userArgumentValues.GetInt32ValueForArgument("control regular", out int controlRegular);
            _ = userArgumentValues.GetInt32ValueForArgument("control index", out int controlIndex);
            _ = userArgumentValues.GetEnumValueForArgument("control location", out AssignerControlLocation controlLocation);

            // The blank lines frame the two echoed descriptions, which print the values in
            // argument order.
            Console.WriteLine();
            Console.WriteLine
                (
                    "Function to assign: [{0} {1} {2} {3} {4}]", functionName, functionRegularity, functionRegular,
                    functionIndex, functionLocation
                );
            Console.WriteLine
                (
                    "Control to assign to: [{0} {1} {2} {3} {4}]", controlName, controlRegularity, controlRegular,
                    controlIndex, controlLocation
                );
            Console.WriteLine();

            // AssignByName takes the control's five values before the function's, the reverse of
            // the argument order, and its result is discarded.
            _ = Assigner.TheAssigner.AssignByName
                (controlName, controlRegularity, controlRegular, controlIndex, controlLocation,
                    functionName, functionRegularity, functionRegular, functionIndex, functionLocation
                );
        }
    }
}
