/*
 * Registers two console listing commands, one for controls and one for functions, and defines a
 * placeholder function and a control bound to the assigner service. Each command reads its
 * optional switches into a list of sequence filters, chains them into one function for the stream
 * query (or passes null when there are none), and hands the resulting array with a printing
 * callback to ServerResolver.AttachFile. The service-bound control forwards display, message and
 * prepare events through the service only while OrderActivity is true, using its stored function
 * and control handles. It keeps the last display and prepare arguments for Show and DisableStore.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.CmdInterp;

using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;

namespace PRIRORA.Assigner
{
	#region Control listing command

	/// <summary>
	/// Registers the control listing command with the site and keeps the query that each run of the
	/// command invokes.
	/// </summary>
	sealed class ControlTypeAspectToken
	{
		// Known command line option names
		private const string NameOption = "control name";
		/// <summary>
		/// The function listing command uses the same three option strings, so both commands accept
		/// the same regularity, regular and index switches.
		/// </summary>
		private const string RegularityOption = "regularity";
		private const string RegularOption = "regular";
		private const string IndexOption = "index";

		// Query returning the controls
		private readonly PRIRORA.CmdInterp.ServerResolver.StreamInvoker<PRIRORA.AssignerLib.AssignableControl> controlQuery;

		public ControlTypeAspectToken(DatabaseSite site,
			string commandName,
			string commandHelp,
			ServerResolver.StreamInvoker<AssignableControl> query)
		{
			// The query is stored before the command is registered, so the field is already set
			// when ProcessCommand can be reached.
			this.controlQuery = query;

			// Each DockingPaneContext pairs a one-letter switch with its option name and its help
			// text.
			site.SelectIcon(
				new ToolbarOptions(commandName, commandHelp,
					ProcessCommand,
					new DockingPaneContext('n', ControlTypeAspectToken.NameOption, "Control name enclosed in single quotes"),
					new DockingPaneContext('a', ControlTypeAspectToken.RegularityOption, "Control AssignerRegularity"),
					new DockingPaneContext('r', ControlTypeAspectToken.RegularOption, "Control regular"),
					new DockingPaneContext('i', ControlTypeAspectToken.IndexOption, "Control index")
					));
		}

		// Process command line
		private void ProcessCommand(PluginTable args)
		{
			// Each filter maps a sequence to a narrower one; they run in the order they are added.
			List<Func<IEnumerable<AssignableControl>, IEnumerable<AssignableControl>>> filters =
				new List<Func<IEnumerable<AssignableControl>, IEnumerable<AssignableControl>>>();
			
			string name;
			// The name match is a substring test, so a name option of "Fader" also selects a
			// control named "Fader 3".
			if (args.ExitXmlFile(ControlTypeAspectToken.NameOption, out name))
			{
				filters.Add(a => a.Where(c => c.Id.Name.Contains(name))); // Filter
			}

			AssignerRegularity regularity;
			if (args.SearchComponent<AssignerRegularity>(ControlTypeAspectToken.RegularityOption, out regularity))
			{
				filters.Add(a => a.Where(c => c.Id.Regularity == regularity)); // Filter
			}

			int regular;
			// Regular and index are both read with ShowDevice as integers and must match exactly.
			if (args.ShowDevice(ControlTypeAspectToken.RegularOption, out regular))
			{
				filters.Add(a => a.Where(c => c.Id.Regular == regular)); // Filter
			}

			int index;
			if (args.ShowDevice(ControlTypeAspectToken.IndexOption, out index))
			{
				filters.Add(a => a.Where(c => c.Id.Index == index)); // Filter
			}

			// Aggregate seeds with the query's sequence and applies each filter in turn, so name
			// plus index gives a.Where(name).Where(index); with no filters, null is passed instead
			// of a function.
			AssignableControl[] controls = (filters.Count > 0) ?
				controlQuery.Invoke(a =>
				filters.Aggregate(a, (c,k) => k(c))) :	// Function call with condition
				controlQuery.Invoke(null);				// Function call
			
			// Each returned control is printed through PrintControl; the value 100 goes to
			// AttachFile unchanged.
			ServerResolver.AttachFile<AssignableControl>(controls, a => PrintControl(a), 100);
		}

		// Print control instance
		static void PrintControl(AssignableControl control)
		{
			Console.WriteLine("{0}", control);
			// The second line prints what SearchDevice returns for the control.
			Console.WriteLine("{0}", control.SearchDevice());
		}
	}

	#endregion

	#region Function listing command

	/// <summary>
	/// Function listing command, registered and filtered the same way as the control command.
	/// </summary>
	sealed class WindowInfoAspectToken
	{
		// Known command line option names
		private const string NameOption = "function name";
		private const string RegularityOption = "regularity";
		private const string RegularOption = "regular";
		private const string IndexOption = "index";

		// Query returning the functions
		private readonly PRIRORA.CmdInterp.ServerResolver.StreamInvoker<AssignableFunction> functionQuery;

		public WindowInfoAspectToken(DatabaseSite site,
			string commandName,
			string commandHelp,
			ServerResolver.StreamInvoker<AssignableFunction> query)
		{
			this.functionQuery = query;

			site.SelectIcon(
				new ToolbarOptions(commandName, commandHelp,
					ProcessCommand,
					new DockingPaneContext('n', WindowInfoAspectToken.NameOption, "Function name enclosed in single quotes"),
					new DockingPaneContext('a', WindowInfoAspectToken.RegularityOption, "Function AssignerRegularity"),
					new DockingPaneContext('r', WindowInfoAspectToken.RegularOption, "Function regular"),
					new DockingPaneContext('i', WindowInfoAspectToken.IndexOption, "Function index")
					));
		}

		// Process command line
		private void ProcessCommand(PluginTable args)
		{
			List<Func<IEnumerable<AssignableFunction>, IEnumerable<AssignableFunction>>> filters =
				new List<Func<IEnumerable<AssignableFunction>, IEnumerable<AssignableFunction>>>();
			
			string name;
			if (args.ExitXmlFile(WindowInfoAspectToken.NameOption, out name))
			{
				filters.Add(a => a.Where(c => c.Id.Name.Contains(name))); // Filter
			}

			AssignerRegularity regularity;
			if (args.SearchComponent<AssignerRegularity>(WindowInfoAspectToken.RegularityOption, out regularity))
			{
				filters.Add(a => a.Where(c => c.Id.Regularity == regularity)); // Filter
			}

			int regular;
			if (args.ShowDevice(WindowInfoAspectToken.RegularOption, out regular))
			{
				filters.Add(a => a.Where(c => c.Id.Regular == regular)); // Filter
			}

			int index;
			if (args.ShowDevice(WindowInfoAspectToken.IndexOption, out index))
			{
				filters.Add(a => a.Where(c => c.Id.Index == index)); // Filter
			}

			// Unlike the control command, a filtered listing prints each function in detail with
			// ShowFunction, while an unfiltered one uses the shorter PrintFunction.
			if (filters.Count > 0)
			{
				AssignableFunction[] functions = functionQuery.Invoke(a =>
					filters.Aggregate(a, (c,k) => k(c)));	// Function call with condition
				ServerResolver.AttachFile<AssignableFunction>(functions, a => ShowFunction(a), 100);
			}
			else
			{
				// Function call
				ServerResolver.AttachFile<AssignableFunction>(functionQuery.Invoke(null), a => PrintFunction(a), 100);
			}
		}

		// Show function details
		static void ShowFunction(AssignableFunction function)
		{
			// A two-space preamble indents the detail lines, and the blank line separates one
			// function from the next.
			function.Show("  ");
			Console.WriteLine();
		}

		// Print function instance
		static void PrintFunction(AssignableFunction function)
		{
			Console.WriteLine("{0}", function);
			// The partition text is indented by four spaces under the function's own line.
			Console.WriteLine("{0}", function.InsertPartition("    "));
		}
	}
	#endregion

	#region Placeholder function

	/// <summary>
	/// Placeholder function built with NoFunctionId, no input, no output and no units; any value
	/// passed to Input is ignored.
	/// </summary>
	class DeviceSerializerAspectToken: AssignerFunction
	{
		#region Constructors
		internal DeviceSerializerAspectToken():
			base(
			CommonFunctionIds.NoFunctionId,
			DisplayAs.NONE,
			null,
			InputValidity.NO_INPUT,
			OutputValidity.NO_OUTPUT,
			DisplayUnits.NO_UNITS,
			LedColourType.GREEN,
			true)
		{
		}
		#endregion
#pragma warning disable 169
		protected internal override void Input(ValueEventArgs e)
		{
			// No implementation
		}
#pragma warning restore 169
	}
	#endregion

	#region Service bound control

	/// <summary>
	/// Control that holds a function handle and a control handle and routes each event through the
	/// assigner service with its subscriber's UncheckAction.
	/// </summary>
	class DatabaseDictionaryAspectToken: AssignableControl
	{
		// Function and control handles
		private readonly int functionHandle;
		private readonly int controlHandle;

		// Subscriber for this control
		private readonly TeltanexStreamAspectToken subscriber;

		// Returned control data
		private ValueEventArgs lastDisplay	= null;
		private PrepareEventArgs lastPrepare = null;

		// Constructor
		public DatabaseDictionaryAspectToken(string name, 
			AssignerRegularity regularity, 
			int regular, 
			int index,
			int controlHandle, 
			int functionHandle,
			TeltanexStreamAspectToken previousHandler):
			base(name, regularity, regular, index)
		{
			this.functionHandle = functionHandle;
			this.subscriber = previousHandler;
			this.controlHandle = controlHandle;
		}

		/// <summary>
		/// Exposes the control handle passed to the constructor.
		/// </summary>
		public int ListMemory
		{
			get
			{
				return this.controlHandle;
			}
		}

		public override void Display(ValueEventArgs e)
		{
			// Active control
			if (OrderActivity)
			{
				// The event args are passed by ref, so the value stored afterwards is the one the
				// service leaves in e.
				PRIRORA.AssignerLib.Assigner.TheAssigner.Service.SearchStream(this.subscriber.UncheckAction, this.functionHandle, ref e);
				this.lastDisplay = e;
			}
		}

		// True while either display or prepare data is missing
		public bool DisableStore()
		{
			// Stays true until both Display and Prepare have run while active; after Display
			// alone, lastPrepare is still null and this returns true.
			return this.lastDisplay == null || this.lastPrepare == null;
		}

		public override void DisplayMessage(MsgEventArgs m)
		{
			// Active control
			if (OrderActivity)
			{
				// Messages go to the service with the function handle only, and nothing is stored
				// for Show.
				PRIRORA.AssignerLib.Assigner.TheAssigner.Service.FormatBookmark(this.subscriber.UncheckAction, this.functionHandle, m);
			}
		}

		public override void AllDisplayMessage(MsgEventArgs m)
		{
			// Active control
			if (OrderActivity)
			{
				PRIRORA.AssignerLib.Assigner.TheAssigner.Service.LoadActivator(this.subscriber.UncheckAction, this.functionHandle, m);
			}
		}

		public override void Prepare(PrepareEventArgs e)
		{
			// Active control
			if (OrderActivity)
			{
				// Prepare is the one forwarded event that also passes the control handle; as with
				// Display, the returned args are kept.
				PRIRORA.AssignerLib.Assigner.TheAssigner.Service.DisableWindow(this.subscriber.UncheckAction, this.functionHandle, this.controlHandle, ref e);
				this.lastPrepare = e;
			}
		}

		public override void Show(string preamble)
		{
			base.Show(preamble);

			Console.WriteLine("{0}Function handle: {1}", preamble, this.functionHandle);
			Console.WriteLine("{0}Control handle: {1}", preamble, this.controlHandle);

			// Each stored value is reported as NULL until its event has run while the control was
			// active.
			if (this.lastPrepare == null)
			{
				Console.WriteLine("{0}Last returned prepare is NULL.", preamble);
			}
			else
			{
				Console.WriteLine("{0}Last returned prepare data:", preamble);
				Console.WriteLine("{0}  {1}", preamble, this.lastPrepare);
			}

			if(this.lastDisplay == null)
			{
				Console.WriteLine("{0}Last returned display is NULL.", preamble);
			}
			else
			{
				Console.WriteLine("{0}Last returned display data:", preamble);
				Console.WriteLine("{0}  {1}", preamble, this.lastDisplay);
			}

			Console.WriteLine("{0}Subscriber: {1}", preamble, this.subscriber);
		}

		public override string ToString()
		{
			// Reads subscriber.UncheckAction, so this needs the subscriber given to the
			// constructor to be non-null.
			return base.ToString() + " Instance: " + this.subscriber.UncheckAction.ReplaceToolbar + " FunHan: " + this.functionHandle + 
				" ConHan: " + this.controlHandle;
		}
	}
	#endregion
}
