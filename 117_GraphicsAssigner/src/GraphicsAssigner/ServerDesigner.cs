using System.Linq;
using System.Text;
using System.Collections.Generic;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
	/// <summary>
	/// Controls the selection of a block control. Only one block control assigner
	/// per selection block assigner (<c>EventAssignerControl</c>) will ever be "selected" at a time.
	/// </summary>
	public class ServerDesigner
	{
		/// <summary>
		/// Map from string to control to find the selection block control assigner controller to use.
		/// </summary>
		private static readonly Dictionary<string, ServerDesigner> controllers = new Dictionary<string, ServerDesigner>();

		/// <summary>
		/// Our handle to the associated selection block assigner control.
		/// </summary>
		private readonly AutoEventAssignerControl control;

		/// <summary>
		/// Currently selected block.
		/// </summary>
		private ImageEditor selected = null;

		/// <summary>
		/// Map from function Id to selected block functions.
		/// </summary>
		private readonly Dictionary<ulong, ImageEditor> selectedFunctions = new Dictionary<ulong, ImageEditor>();

		/// <summary>
		/// Map from function Id to selection block indicator functions.
		/// </summary>
		private readonly Dictionary<ulong, DiskAttribute> highlightedFunctions = new Dictionary<ulong, DiskAttribute>();

		/// <summary>
		/// The base name of the assigner controls controlled by this controller.
		/// </summary>
		private string baseName;

		/// <summary>
		/// Which RemoteControl this selection block controller works with.
		/// </summary>
		private AssignerFunctionLocation location;

		/// <summary>
		/// The read delay for the values updated by the selection block.
		/// </summary>
		private int readDelay;

		/// <summary>
		/// Creates a new selection block controller.
		/// </summary>
		/// <param name="baseName">Base control name for the selection block control.</param>
		/// <param name="location">The RemoteControl ("Device_Number") the selection block control refers to.</param>
		/// <param name="readDelay">The read delay (DisplayValue_Number) for the values updated by the selection block..</param>
		private ServerDesigner(string baseName, AssignerFunctionLocation location, int readDelay)
		{
			this.baseName = baseName;
			this.location = location;
			this.readDelay = readDelay;			
			// One control is made per controller, and CleanTextFile ensures one controller per
			// name, location and delay key.
			control = new AutoEventAssignerControl("SelectionBlockCtrl", AssignerRegularity.Unknown);
			// subscribe to the events.
			control.DisplayChanged += OnDisplayChanged;
			// Subscribed before AssignByName, so any event raised during assignment is already
			// handled.
			control.PrepareChanged += OnPrepareChanged;
			// assign the selection block control
			Assigner.TheAssigner.AssignByName(control, baseName + ".SelectedRegular", AssignerRegularity.Connectivity, 0, readDelay, location);
		}

		/// <summary>
		/// Called when the selection block control indicates it wants to start
		/// receiving the display values to be displayed, sends it the current selection.
		/// </summary>
		/// <param name="sender">Control requesting new display values.</param>
		/// <param name="e">Redundant parameter, exists because the type of the event needs it.</param>
		private void OnPrepareChanged(object sender, PrepareEventArgs e)
		{
			if (selected != null)
			{   // make sure the control always has the value, in case there are multiple controls.
                // Sent again on every prepare, so a control that attaches later also gets the
                // current selection.
                control.Send(new RegularityRegularValueEventArgs(selected.Regularity, selected.Regular));
			}
		}

		/// <summary>
		/// Called when the selection block control has changed value. Sets it
		/// appropriately.
		/// </summary>
		/// <param name="sender">Selection block control.</param>
		/// <param name="e">The event arguments specifying what is to be selected.</param>
		private void OnDisplayChanged(object sender, ValueEventArgs e)
		{
			var value = e as RegularityRegularValueEventArgs;
			// The default regularity means no selection, and it is ignored rather than creating a
			// function for it.
			if (value != null && value.Regularity != default(AssignerRegularity))
			{
				// readDelay is passed as the index, the same as the static DisableNode overload
				// does.
				var function = DisableNode(value.Regularity, value.Regular, readDelay, true);

				if (!ReferenceEquals(selected, function))
				{
					// The previous selection is cleared first, so at most one function per
					// controller has ListDialog set.
					if (selected != null)
						selected.ListDialog = false;
					selected = function;
				}
			}
		}

		/// <summary>
		/// Determins the selected block assigner for a given set of display paremeters. This method implements the semantics of
		/// "AssignSelectedBlock": given an assigner, find its corresponding selected block function and mark
		/// it as current if requested. Create the assigners if necessary (Assigners will find out if they exist allready themselves).
		/// </summary>
		/// <param name="regularity">Assigner Channel</param>
		/// <param name="regular">Assigner DispNum</param>
		/// <param name="index">Assigner DispNums</param>
		/// <param name="makeCurrent">If set the selection block is set to the assignee it represent. The selection block
		/// control is not allowed to do that because it represents a state which should
		/// not be kept (might have changed completely in the next control write).</param>
		/// <returns>The assignee of the selection block.</returns>
		public ImageEditor DisableNode(AssignerRegularity regularity, int regular, int index, bool makeCurrent)
		{
 			// The name holds the controller's key parts, so functions of different controllers get
 			// different Ids even for the same display.
 			string functionName = new StringBuilder("Selected(").Append(baseName).Append(',').Append(location).Append(',').Append(readDelay).Append(')').ToString();
			var functionId = new FunctionId(functionName, regularity, regular, index);

			// HashU64 is used as the dictionary key; two Ids with the same hash would share one
			// function.
			ulong key = functionId.HashU64;
			if (!selectedFunctions.ContainsKey(key))
			{
				// The function is created once per key and kept for the controller's lifetime;
				// makeCurrent only reaches the constructor on the first call.
				ImageEditor function = new ImageEditor(functionName, regular, regularity, index,
					makeCurrent, false);
				// OnSelectedChanged keeps selected, and the control, in step when the function
				// itself becomes current.
				function.messageMap += OnSelectedChanged;
				selectedFunctions.Add(key, function);
			}

			// Setting ListDialog may raise messageMap, which runs OnSelectedChanged and updates
			// selected.
			if (makeCurrent)
				selectedFunctions[key].ListDialog = true;

			return selectedFunctions[key];
		}

		/// <summary>
		/// Determins the highlighted block assigner for a given set of display paremeters. Given an assigner, find its corresponding
		/// highlighted block function. Create the assigners if necessary (Assigners will find out if they exist allready themselves).
		/// </summary>
		/// <param name="regularity">Assigner Channel</param>
		/// <param name="regular">Assigner DispNum</param>
		/// <param name="index">Assigner DispNums</param>
		/// <returns>The assignee of the selection block.</returns>
		public DiskAttribute ChangeMethod(AssignerRegularity regularity, int regular, int index)
		{
			// Same naming scheme as DisableNode with a different prefix, so highlighted and
			// selected functions never share an Id.
			string functionName = new StringBuilder("Highlighted(").Append(baseName).Append(',').Append(location).Append(',').Append(readDelay).Append(')').ToString();
			var functionId = new FunctionId(functionName, regularity, regular, index);

			ulong key = functionId.HashU64;

			// Unlike selectedFunctions, no event is attached here; highlighted functions only
			// display a number.
			if (!highlightedFunctions.ContainsKey(key))
			{
				DiskAttribute function = new DiskAttribute(functionName, regular, regularity, index);
				highlightedFunctions.Add(key, function);
			}

			return highlightedFunctions[key];
		}

		/// <summary>
		/// Sets the current selected block value to the given function and makes sure that the control knows what the new value is.
		/// </summary>
		/// <param name="function">New selected block value.</param>
		/// <param name="isCurrent">Whether the function has become the current one.</param>
		/// <returns>Always <c>true</c>.</returns>
		private bool OnSelectedChanged(ImageEditor function, bool isCurrent)
		{
			// only if the assignee is set to "current" we must do anything.
			if (isCurrent)
			{
				// change the current fellow if necessary.
				if (!ReferenceEquals(selected, function))
				{
					// reset old one
					if (selected != null)
						selected.ListDialog = false;
					// set the new one
					selected = function;
				}
				// make sure the control has the same value as the current fellow.
				control.Send(new RegularityRegularValueEventArgs(function.Regularity, function.Regular));
			}

			// The result is always true, whether or not the function became current.
			return true;
		}

		/// <summary>
		/// Creates a new selection block controller with the given characterstics or
		/// returns that which has already been created.
		/// </summary>
		/// <param name="baseName">Basic name of the selection block control.</param>
		/// <param name="location">RemoteControl the selection block control refers to.</param>
		/// <param name="readDelay">Read delay of selection block control (in ms).</param>
		/// <returns>Selection block controller for the controls that match the criteria.</returns>
		public static ServerDesigner CleanTextFile(string baseName, AssignerFunctionLocation location, int readDelay)
		{
			// The key prefixes the base name with its length and separates the delay, so distinct
			// triples produce distinct strings.
			string key = new StringBuilder().Append(baseName.Length).Append(':').Append(baseName).Append(location).Append(',').Append(readDelay).ToString();
			ServerDesigner controller = null;
			// Lock on the shared static dictionary so two threads cannot both create a controller
			// for one key.
			lock (controllers)
			{
				if (!controllers.TryGetValue(key, out controller))
				{
					controller = new ServerDesigner(baseName, location, readDelay);
					controllers.Add(key, controller);
				}
			}			
			return controller;
		}

		/// <summary>
		/// Static call to get the selected block assigner for the given criteria without
		/// making it the current one.
		/// </summary>
		/// <param name="baseName">Basic name of the selection block control.</param>
		/// <param name="regularity">Assigner Channel</param>
		/// <param name="regular">Assigner DispNum</param>
		/// <param name="readDelay">Read delay of the selection block control, also used as Assigner DispNums.</param>
		/// <param name="location">This selection block controller controls controls which have the
		/// RemoteControl identified with this connectivity.</param>
		/// <returns>A selected block assigner for the given parameters.</returns>
		public static ImageEditor DisableNode(string baseName, AssignerRegularity regularity, int regular, int readDelay, AssignerFunctionLocation location)
		{
			// Never makes the function current; only control input through OnDisplayChanged does
			// that.
			return CleanTextFile(baseName, location, readDelay).DisableNode(regularity, regular, readDelay, false);
		}

		/// <summary>
		/// Static call to get the highlighted block assigner for the given criteria.
		/// </summary>
		/// <param name="baseName">Basic name of the selection block control.</param>
		/// <param name="regularity">Assigner Channel</param>
		/// <param name="regular">Assigner DispNum</param>
		/// <param name="readDelay">Read delay of the selection block control, also used as Assigner DispNums.</param>
		/// <param name="location">this selection block controller controls controls which have the
		/// RemoteControl identified with this connectivity.</param>
		/// <returns>A highlighted block assigner for the given parameters.</returns>
		public static DiskAttribute ChangeMethod(string baseName, AssignerRegularity regularity, int regular, int readDelay, AssignerFunctionLocation location)
		{
			return CleanTextFile(baseName, location, readDelay).ChangeMethod(regularity, regular, readDelay);
		}
	}
}
