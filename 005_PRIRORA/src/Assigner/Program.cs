/*
 * Defines the "Assign" console command, which takes ten mandatory arguments describing a function
 * and a control. The handler reads each argument by name into a string, enum or int. It echoes
 * both descriptions to the console and then asks the shared Assigner to assign the function to the
 * control by name.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AssignerLib
{
    internal sealed class AssignCommand
    {
        /// <summary>
        /// Built once in the constructor and exposed only through the Cmd property.
        /// </summary>
        private readonly Cmd SendAssignableFunctionsCmd;

        public AssignCommand()
        {
           // These argument names must match the strings AssistantCmd looks up exactly: the five
           // function fields come first, then the five control fields.
           this.SendAssignableFunctionsCmd = new Cmd("Assign", "Assign a function to a control",
                AssistantCmd,
                new Argument[] {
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
                }
                );
        }

        public Cmd Cmd { get { return SendAssignableFunctionsCmd; } }

        /// <summary>
        /// Static, so it uses no instance state and relies only on the parsed argument values.
        /// </summary>
        private static void AssistantCmd(UserArgumentValues args)
        {
            string function;
            args.GetValueForArgument("function name", out function);
            AssignerRegularity funcRegularity;
            // Function and control regularity share the AssignerRegularity enum, while their
            // locations use separate enums.
            args.GetEnumValueForArgument<AssignerRegularity>("function regularity", out funcRegularity);
            int funcRegular;
            args.GetInt32ValueForArgument("function regular", out funcRegular);
            int funcIndex;
            args.GetInt32ValueForArgument("function index", out funcIndex);
            AssignerFunctionLocation funcLocation;
            args.GetEnumValueForArgument<AssignerFunctionLocation>("function location", out funcLocation);

            string control;
            args.GetValueForArgument("control name", out control);
            AssignerRegularity ctrlRegularity;
            args.GetEnumValueForArgument<AssignerRegularity>("control regularity", out ctrlRegularity);
            int ctrlRegular;
            args.GetInt32ValueForArgument("control regular", out ctrlRegular);
            int ctrlIndex;
            args.GetInt32ValueForArgument("control index", out ctrlIndex);
            AssignerControlLocation ctrlLocation;
            args.GetEnumValueForArgument<AssignerControlLocation>("control location", out ctrlLocation);

            Console.WriteLine();
            // Prints the five function values in argument order, separated by spaces and wrapped
            // in brackets.
            Console.WriteLine("Function to assign: [{0} {1} {2} {3} {4}]", function, funcRegularity, funcRegular, funcIndex, funcLocation);
            Console.WriteLine("Control to assign to: [{0} {1} {2} {3} {4}]", control, ctrlRegularity, ctrlRegular, ctrlIndex, ctrlLocation);
            Console.WriteLine();
            // AssignByName takes the control fields first and the function fields second, the
            // reverse of the command's argument order.
            PRIRORA.AssignerLib.Assigner.TheAssigner.AssignByName(control, ctrlRegularity, ctrlRegular, ctrlIndex, ctrlLocation, function, funcRegularity, funcRegular, funcIndex, funcLocation);
        }
    }
}
