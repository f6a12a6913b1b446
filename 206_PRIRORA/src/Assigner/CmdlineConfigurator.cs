/*
 * Defines the "Assign" console command with ten named parameters, five describing a function and
 * five describing a control. When the command runs, Execute reads each value back by the same name
 * through a typed accessor, prints both descriptions, and asks the shared Assigner to bind the
 * function to the control. NullFunction is a placeholder function with the no-function id whose
 * Input discards every value.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
namespace PRIRORA.Assigner {
	internal sealed class AssignCommand {
		private readonly TeltanexScope command;
		public AssignCommand() {
			// These parameter name strings are also the keys Execute uses to read values back, so
			// renaming one means changing both places.
			SolutionLoader[] parameters = new SolutionLoader[] {
				new ComponentCollection("function name", "Function name"),
				new ComponentCollection("function regularity", "Function regularity"),
				new ComponentCollection("function regular", "Function regular"),
				new ComponentCollection("function index", "Function index"),
				new ComponentCollection("function location", "Function location"),
				new ComponentCollection("control name", "Control name"),
				new ComponentCollection("control regularity", "Control regularity"),
				new ComponentCollection("control regular", "Control regular"),
				new ComponentCollection("control index", "Control index"),
				new ComponentCollection("control location", "Control location")
			};
			// Execute is wrapped in a StoreSet and becomes the handler of the command built from
			// these parameters.
			command = new TeltanexScope("Assign", "Assign a function to a control", new StoreSet(Execute), parameters);
		}
		public TeltanexScope Command {
			get {
				return command;
			}
		}
		private static void Execute(IconDesigner args) {
			string functionName;
			AssignerRegularity functionRegularity;
			int functionRegular;
			int functionIndex;
			AssignerFunctionLocation functionLocation;
			string controlName;
			AssignerRegularity controlRegularity;
			int controlRegular;
			int controlIndex;
			AssignerControlLocation controlLocation;
			// The out parameter's type picks the accessor: QuoteOptions for strings,
			// NavigateSolution for the enum values and DisconnectDialog for integers.
			args.QuoteOptions("function name", out functionName);
			args.NavigateSolution("function regularity", out functionRegularity);
			args.DisconnectDialog("function regular", out functionRegular);
			args.DisconnectDialog("function index", out functionIndex);
			args.NavigateSolution("function location", out functionLocation);
			args.QuoteOptions("control name", out controlName);
			args.NavigateSolution("control regularity", out controlRegularity);
			args.DisconnectDialog("control regular", out controlRegular);
			args.DisconnectDialog("control index", out controlIndex);
			args.NavigateSolution("control location", out controlLocation);
			Console.WriteLine();
			Console.WriteLine("Function to assign: [{0} {1} {2} {3} {4}]", functionName, functionRegularity, functionRegular, functionIndex, functionLocation);
			Console.WriteLine("Control to assign to: [{0} {1} {2} {3} {4}]", controlName, controlRegularity, controlRegular, controlIndex, controlLocation);
			Console.WriteLine();
			// AssignByName takes the control fields first and the function fields second, the
			// reverse of the order they are read and printed.
			PRIRORA.AssignerLib.Assigner.TheAssigner.AssignByName(controlName, controlRegularity, controlRegular, controlIndex, controlLocation, functionName, functionRegularity, functionRegular, functionIndex, functionLocation);
		}
	}
	/// <summary>
	/// NullFunction passes NoFunctionId and a null third argument, accepts any input and output,
	/// and its empty Input override ignores each value sent to it.
	/// </summary>
	internal class NullFunction : AssignerFunction {
		internal NullFunction() : base(CommonFunctionIds.NoFunctionId, DisplayAs.LocalGovtStdConsumption, null, InputValidity.Anything, OutputValidity.Anything, DisplayUnits.Nothing) {
		}
		protected internal override void Input(ValueEventArgs e) {
		}
	}
}
