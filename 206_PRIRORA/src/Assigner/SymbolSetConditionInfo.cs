/*
 * Registers an "Assign" command that takes ten mandatory arguments, five describing a function and
 * five describing a control. AssignFunction reads each argument by its string name, echoes both
 * descriptions to the console, and then hands them to Assigner.TheAssigner.AssignByName. The Cmd
 * is built once in the constructor and exposed through the DisconnectNetwork property.
 */
namespace PRIRORA.Assigner
{
    using System;

    using PRIRORA.AssignerLib;
    using PRIRORA.CmdInterp;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Defines the command that assigns a function to a control.
    /// </summary>
    internal sealed class SymbolSetConditionInfo
    {
        /// <summary>
        /// Built once per instance and never replaced, so every read of DisconnectNetwork returns
        /// the same Cmd.
        /// </summary>
        private readonly Cmd command;

        public SymbolSetConditionInfo()
        {
            // Each argument name given here is the key that AssignFunction later uses to read its
            // value, so a rename must change both places.
            this.command = new Cmd(
                "Assign",
                "Assign a function to a control",
                AssignFunction,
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

        public Cmd DisconnectNetwork => this.command;

        /// <summary>
        /// The Get...ValueForArgument calls return values that are ignored, so each variable keeps
        /// whatever the out parameter was set to.
        /// </summary>
        private static void AssignFunction(UserArgumentValues clientParser)
        {
            string functionName;
            clientParser.GetValueForArgument("function name", out functionName);

            AssignerRegularity functionRegularity;
            // Regularity and location are parsed into enum types, while "regular" and "index" are
            // parsed as 32-bit integers.
            clientParser.GetEnumValueForArgument("function regularity", out functionRegularity);

            int functionRegular;
            clientParser.GetInt32ValueForArgument("function regular", out functionRegular);

            int functionIndex;
            clientParser.GetInt32ValueForArgument("function index", out functionIndex);

            AssignerFunctionLocation functionLocation;
            clientParser.GetEnumValueForArgument("function location", out functionLocation);

            string controlName;
            clientParser.GetValueForArgument("control name", out controlName);

            AssignerRegularity controlRegularity;
            clientParser.GetEnumValueForArgument("control regularity", out controlRegularity);

            int controlRegular;
            clientParser.GetInt32ValueForArgument("control regular", out controlRegular);

            int controlIndex;
            clientParser.GetInt32ValueForArgument("control index", out controlIndex);

            AssignerControlLocation controlLocation;
            clientParser.GetEnumValueForArgument("control location", out controlLocation);

            // The blank lines frame the two bracketed summaries, each printed in the same order
            // the arguments are declared.
            Console.WriteLine();
            Console.WriteLine(
                "Function to assign: [{0} {1} {2} {3} {4}]",
                functionName,
                functionRegularity,
                functionRegular,
                functionIndex,
                functionLocation);
            Console.WriteLine(
                "Control to assign to: [{0} {1} {2} {3} {4}]",
                controlName,
                controlRegularity,
                controlRegular,
                controlIndex,
                controlLocation);
            Console.WriteLine();
            // AssignByName takes the five control values first and the five function values
            // second, the reverse of the order in which the command declares its arguments.
            Assigner.TheAssigner.AssignByName(
                controlName,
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
