using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen;
using PRIRORA.RalneRen.PathNumberMapViewer;

namespace GraphicsAssigner
{
	/// <summary>
	/// Controls a function in the GA that forms a display queue. For an assigner regularity, it arranges the
	/// enabled displays, i.e. the ones set to "Show", at "BlockSize" adjacent display numbers in the display queue.
	/// </summary>
	public class DiskQueue: AssignerFunction, MethodScope
	{
		/// <summary>
		/// Public constant. All DisplayQueue function values that are greater then or equal to this constant indicate that the DisplayQueue is in "locked" mode.
		/// The "locked" mode value itself is the function value minus this constant.
		/// </summary>
		public const int rootLock = 10000;

		/// <summary>
		/// Trace event source for the DisplayQueue.
		/// </summary>
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("PagingFunction", true);

		/// <summary>
		/// Display path number map from which to read the display path number information about the selected assigner control.
		/// </summary>
		private Dictionary<int, int> pathNumberMap;

		/// <summary>
		/// Regularity of the currently selected assigner control.
		/// </summary>
		private AssignerRegularity selectedRegularity;

		/// <summary>
		/// The queued regularity as converted by <c>AssignerRegularityHelper.FromDry</c>.
		/// </summary>
		private readonly AssignerRegularity activeRegularity;

		/// <summary>
		/// The queued regularity as converted by <c>AssignerRegularityHelper.ToDry</c>.
		/// </summary>
		private readonly AssignerRegularity dryRegularity;

		/// <summary>
		/// StringDisplayAssignerFunction sub-assigner that displays the text result of this function (i.e. the "name" of the display function).
		/// </summary>
		private readonly StringDisplayAssignerFunction nameFunction;

		/// <summary>
		/// List of display function references that reference this function. They are updated when the display path number map
		/// or the first display number of the queue changes.
		/// </summary>
		private readonly List<ReferenceSite> references = new List<ReferenceSite>();

		/// <summary>
		/// Synchronisation object for synchronising access to the <c>references</c> member.
		/// </summary>
		private readonly object referencesLock = new object();

		/// <summary>
		/// The first display number allocated to the assigner (which ever that is)
		/// that we are currently giving display number allocation priority to.
		/// </summary>
		private int firstDisplayNumber;

		/// <summary>
		/// The block size given by the "Block" parameter of the DisplayQueue.
		/// </summary>
		private readonly int blockSize;

		/// <summary>
		/// The name given by the "Name" parameter of the DisplayQueue.
		/// </summary>
		private readonly string queueName;

		/// <summary>
		/// The only regularity that may become the current one. If <c>null</c>, any
		/// regularity may become the current one.
		/// </summary>
		private readonly AssignerRegularity? restrictedRegularity;

		/// <summary>
		/// Creates a new PagingFunction. Intended to be called when the DisplayQueue command is executed.
		/// </summary>
		/// <param name="name">Name of the function.</param>
		/// <param name="regularity">Regularity of the function.</param>
		/// <param name="regular">Regular of the function.</param>
		/// <param name="index">Display index of the function, also used for the name sub-function.</param>
		/// <param name="queueName">Name of the display queue</param>
		/// <param name="queueRegularity">Regularity by which to queue the displays.</param>
		/// <param name="nameFunctionName">Name of the sub-function that displays the name of the display queue.</param>
		/// <param name="colour">The LedColourType of the displays. <c>LedColourType.Unknown</c> keeps the default colour.</param>
		/// <param name="blockSize">Number of displays per block.</param>
		/// <param name="restrictToRegularity">If true, only <paramref name="queueRegularity"/> may become the current regularity of the DisplayQueue.</param>
		public DiskQueue(string name, AssignerRegularity regularity, int regular, int index, string queueName, AssignerRegularity queueRegularity,
			string nameFunctionName, LedColourType colour = LedColourType.Unknown, int blockSize = 1, bool restrictToRegularity = false)
			: base(name, regularity, regular, index, DisplayAs.DisplayValue, null, InputValidity.DigitsOrSigned, OutputValidity.Digits, DisplayUnits.None, LedColourType.Unknown, true)
		{
			// see comments at declaration.
			restrictedRegularity = restrictToRegularity ? (AssignerRegularity?) queueRegularity : null;
			// Stored before SetFirstDisplayNumber runs at the end of the constructor, because
			// ResolvePane reads blockSize and queueName when the first name is sent.
			this.blockSize = blockSize;
			this.queueName = queueName;

			// the dry and non-dry variants of the queued regularity.
			dryRegularity = AssignerRegularityHelper.ToDry(queueRegularity);
			// Both variants are fixed here, so a later switch between them in DeleteDockingPane
			// only changes selectedRegularity, never these two fields.
			activeRegularity = AssignerRegularityHelper.FromDry(queueRegularity);
			// set the regularity that we are interested in and get the associated display path number map.
			selectedRegularity = queueRegularity;
			// The map is fetched before subscribing to MapChanged; a change raised between these
			// two lines would not be seen until the next one.
			pathNumberMap = GetPathNumberMap(selectedRegularity);
			// subscribe to display path number map (broad casted) messages.
			PathNumMapViewer.TheViewer.MapChanged += OnMapChanged;

			// assigner facade function to display the name of the display queue (blank if one is not specified).
			nameFunction = new StringDisplayAssignerFunction(nameFunctionName, regularity, regular, index,
				null, queueName);

			// LedColourType.Unknown means no colour was given, so the base colour of both
			// functions stays as the base constructor set it.
			if (colour != LedColourType.Unknown)
			{   // if a non-default display background color was specified, store it both in this function...
				SetBaseColour(colour, true);
				// and the "name" sub-function.
				nameFunction.SetBaseColour(colour, true);
			}

			// start the display queue at display number 1.
			SetFirstDisplayNumber(1);

			// send the current value/name to the displays (can only be done after all computations are completed).
			SendName();
		}

		/// <summary>
		/// The Id of the sub-function that displays the name of this DisplayQueue, provided so that other assembly program files
		/// can assign to that function.
		/// </summary>
		public FunctionId TestDevice
		{
			// Exposes only the sub-function's Id; other files assign to the name display through
			// this rather than through the function itself.
			get { return nameFunction.Id; }
		}

		/// <summary>
		/// Helper property to distinguish "extended" comparison of display numbers with a locked DisplayQueue
		/// from "normal" comparison.
		/// </summary>
		private bool IsLocked
		{ 
			// Locked means the selected regularity is no longer the non-dry queued one; after a
			// switch to the dry variant this stays true until a value below rootLock switches
			// back.
			get { return selectedRegularity != activeRegularity; }
		}

		/// <summary>
		/// Helper routine: retrieves the path number map that is associated with the given regularity from the PathNumMapViewer.
		/// </summary>
		/// <param name="regularity">Regularity to determine path number map for.</param>
		/// <returns>Path number map for the given regularity.</returns>
		private Dictionary<int, int> GetPathNumberMap(AssignerRegularity regularity)
		{
			// May return null; TryGetPathNumber guards for that before any lookup.
			return PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
		}

		/// <summary>
		/// Event handler for path number map changes, registered with PathNumberMapViewer. If the change does not concern us, nothing happens.
		/// </summary>
		/// <param name="sender">Parameter not used.</param>
		/// <param name="e">The change event arguments. If they contain the regularity
		/// that we are interested in, the map is updated and the references are notified.</param>
		private void OnMapChanged(object sender, AssignerRegularityEventArgs e)
		{
			// Only changes to the currently selected regularity matter; a change to the other (dry
			// or non-dry) variant is ignored until the queue switches to it.
			if (e.Regularity == selectedRegularity)
			{   // update the map.
				pathNumberMap = GetPathNumberMap(selectedRegularity);
				UpdateReferences();
			}
		}

		/// <summary>
		/// Registers the first display number allocated to the assigner (which ever that is)
		/// that we are currently giving display number allocation priority to with the function and
		/// notifies the displays.
		/// </summary>
		/// <param name="displayNumber">First display number allocated to the assigner (which ever that is)
		/// that we are currently giving display number allocation priority to.</param>
		private void SetFirstDisplayNumber(int displayNumber)
		{
			firstDisplayNumber = displayNumber;
			// The lock offset is added on output only, so firstDisplayNumber itself always holds
			// the plain number. Example: locked at display 25 sends 10025.
			SendToDisplays(new IntValueEventArgs(IsLocked ? displayNumber + rootLock : displayNumber));
		}

		/// <summary>
		/// Accepts a new function value, i.e. a new first display number of the queue.
		/// </summary>
		/// <param name="e">Input.</param>
		protected override void Input(ValueEventArgs e)
		{
			// Only integer values are accepted; any other value type is traced and dropped without
			// changing the queue.
			var intValue = e as IntValueEventArgs;
			if (intValue != null)
			{
				// Zero and negative values are rejected here; TrySetFunctionValue still applies
				// the regularity's Min/Max range check to positive ones.
				if (intValue.IntValue > 0) 
					TrySetFunctionValue(intValue.IntValue);
				else
					trace.TraceEvent(TraceEventType.Error, 0, "Received input with invalid DisplayNumber {0}", intValue.IntValue);
			}
			else
				trace.TraceEvent(TraceEventType.Error, 0, "Received Input value of unsupported type {0}", e.GetType());
		}

		/// <summary>
		/// Determines the new name of the display queue.
		/// </summary>
		/// <returns>Display queue name with
		/// * added at front if the display queue is locked.
		/// Separated from the name by a space, followed by the display number range. If that number
		/// is <c>0</c> or less (i.e. it is invalid), "---" is place instead of the range.
		/// </returns>
		internal string ResolvePane()
		{
			var text = new StringBuilder();
			if (IsLocked) text.Append('*');
			text.Append(queueName);
			// Any value below 1 is shown as "---" instead of a range.
			if (firstDisplayNumber >= 1)
			{   // here: format the start and end of the block range and add a leading and trailing space.
				// Example: firstDisplayNumber 9 with blockSize 4 gives " 9-12 ", so the name reads
				// "Queue 9-12 " or "*Queue 9-12 " when locked.
				int first = firstDisplayNumber, last = firstDisplayNumber + blockSize - 1;
				text.Append(' ').Append(first).Append('-').Append(last).Append(' ');
			}
			else
			{   // in this case display the range just as "---".
				text.Append("---");
			}
			return text.ToString();
		}

		/// <summary>
		/// Helper function to determine the display path number of the display at the given position in the queue.
		/// </summary>
		/// <param name="index">Position of the display relative to the first display number of the queue.</param>
		/// <param name="pathNumber">On input, this parameter is ignored.
		/// On return, this parameter will contain the display path number of the display, or -1 if there is none.</param>
		/// <returns><c>true</c> if the display path number map contains the display, <c>false</c> otherwise.</returns>
		private bool TryGetPathNumber(int index, out int pathNumber)
		{
			pathNumber = -1;
			// pathNumber is already -1, so callers see -1 both when the queue has no valid start
			// and when no map is loaded.
			if (firstDisplayNumber < 1 || pathNumberMap == null) return false;
			// Example: index 2 on a queue starting at 9 looks up display number 11.
			int displayNumber = index + firstDisplayNumber;
			return pathNumberMap.TryGetValue(displayNumber, out pathNumber);
		}

		/// <summary>
		/// Notifies the displays in the name subfunction of the current name of the function to
		/// be sent to displays following a change.
		/// </summary>
		private void SendName()
		{
			nameFunction.SendToDisplays(new TextValueEventArgs(ResolvePane()));
		}

		/// <summary>
		/// Registers the reference and informs it that it needs to update itself with the current value.
		/// The update is initiated immediately.
		/// </summary>
		/// <param name="reference">The reference that needs to display its connected value.</param>
		public void GenerateStream(ReferenceSite reference)
		{
            // Only the add is locked; UpdateReferences walks the list without taking
            // referencesLock.
            lock (referencesLock)
            {
                references.Add(reference);
            }
			// Called outside the lock, so a new reference gets its current path straight away
			// without holding the lock during the callback.
			UpdateReference(reference);
		}

		/// <summary>
		/// Helper routine that determines whether the given regularity may become the current regularity
		/// (it may not if the DisplayQueue is restricted to another regularity), and if so,
		/// sets it as the current regularity and retrieves its display path number map.
		/// </summary>
		/// <param name="regularity">Proposed new current regularity.</param>
		/// <returns><c>true</c> if the given regularity is (now) the current regularity,
		/// <c>false</c> otherwise.</returns>
		internal bool DeleteDockingPane(AssignerRegularity regularity)
		{
			bool accepted = true;
			// Requesting the regularity that is already selected is always accepted, even when it
			// differs from restrictedRegularity, and the map is not reloaded.
			if (selectedRegularity != regularity)
			{
				// only set the currently interesting regularity if the DisplayQueue is not restricted
				// to another regularity.
				if (!restrictedRegularity.HasValue || (restrictedRegularity.Value == regularity))
				{
					selectedRegularity = regularity;
					// The map is reloaded for the new regularity, but the references are not told
					// here; callers follow up with ApplyFirstDisplayNumber, which notifies them.
					pathNumberMap = GetPathNumberMap(selectedRegularity);
				}
				else
					accepted = false;
			}

			return accepted;
		}

		/// <summary>
		/// Helper function: sets the new first display number, updates the references, and notifies the displays
		/// and the display queue name subfunction of the new result.
		/// </summary>
		/// <param name="displayNumber">The display queue function value without the <see cref="rootLock"/> extension, i.e. the first display number of the
		/// group of displays at the head of the queue (the first displays in the first block of the display queue).</param>
		private void ApplyFirstDisplayNumber(int displayNumber)
		{
			// Order matters: firstDisplayNumber must be set before the references and the name
			// read it.
			SetFirstDisplayNumber(displayNumber);
			UpdateReferences();
			SendName();
		}

		/// <summary>
		/// Helper function to try and set a new first display number of the queue from the complete function value (which may or may not
		/// include the <c>rootLock</c> extension).
		/// </summary>
		/// <param name="value">Function value including the <see cref="rootLock"/> extension. If this extension is present, the
		/// dry regularity is used and the <see cref="rootLock"/> is first removed before any other computations are performed.</param>
		/// <returns><c>true</c> if the proposed new head display group is within the range of displays of the regularity that may be
		/// queued (see also <c>DeleteDockingPane</c> for when the regularity can be changed), <c>false</c> otherwise.</returns>
		private bool TrySetFunctionValue(int value)
		{
			// this is the regularity to fetch the maximum and minimum display numbers from. Without the
			// "rootLock extension" it is the non-dry regularity, with it the dry regularity.
			AssignerRegularity regularity = activeRegularity;
			// A value at or above rootLock asks for the locked (dry) variant. Example: 10025
			// becomes display 25 in dryRegularity.
			if (value >= rootLock)
			{
				value -= rootLock;
				regularity = dryRegularity;
			}

            // The range is checked before DeleteDockingPane, so an out-of-range value never
            // switches the selected regularity.
            if (value < AssignerRegularityHelper.Min(regularity) || value > AssignerRegularityHelper.Max(regularity) ||
				!DeleteDockingPane(regularity))
				return false;

			ApplyFirstDisplayNumber(value);
			return true;
		}

		/// <summary>
		/// Helper routine that determines the display path number for the given reference
		/// and notifies the reference of it.
		/// </summary>
		/// <param name="reference">ReferenceSite object that needs to know about the (possibly new) value.</param>
		private void UpdateReference(ReferenceSite reference)
		{
            // The reference's index is its offset from the queue's first display number.
            int index = reference.ChangeDrive.Index;
			int pathNumber;
			if (TryGetPathNumber(index, out pathNumber))
			{
				reference.DisconnectConnection(selectedRegularity, pathNumber);
				return;
			}
			// Regularity 0 with path -1 tells the reference there is no display at its position.
			reference.DisconnectConnection(0, -1);
		}

		/// <summary>
		/// Helper routine that calls <c>UpdateReference</c> for each reference object in <c>references</c>.
		/// </summary>
		private void UpdateReferences()
		{
			// Runs without referencesLock, so a reference added concurrently by GenerateStream may
			// or may not be included.
			for (var i = 0; i < references.Count; i++)
			{
				ReferenceSite reference = references[i];
				UpdateReference(reference);
			}
		}

		/// <summary>
		/// Modifies the DisplayQueue parameters so that the given display is within the queue.
		/// </summary>
		/// <param name="regularity">Assigner regularity of the display.</param>
		/// <param name="regular">Regular of the display.</param>
		public void SaveStore(AssignerRegularity regularity, int regular)
		{
			bool rejected = false;
			bool regularityChanged = false;
			// Only the two variants of the queued regularity can be shown by this queue; any other
			// is traced and ignored.
			if (regularity != activeRegularity && regularity != dryRegularity)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "EnsureVisible called on {0} with invalid regularity {1}", Id, regularity);
				return;
			}
			// If the regularity differs from the current one, try to switch to it.
			if (!regularity.Equals(selectedRegularity))
			{
				// On a rejected switch, nothing else is changed and the queue stays where it was.
				rejected = !DeleteDockingPane(regularity);
				regularityChanged = true;
			}
			if (!rejected)
			{
				int displayNumber = PathNumMapViewer.TheViewer.GetDisplayNumber(regularity, regular);
				if (displayNumber >= -1)
				{
					// Rounds down to the start of the block that holds the display. Example:
					// blockSize 4, display 10 gives offset 2 and first display 9. Display 0 or -1
					// gives offset 0 in integer division, so the first display is 1.
					int newQOffset = (displayNumber - 1)/blockSize;
					int firstDispNumValue = newQOffset*blockSize + 1;
					// After a regularity switch the update is forced even when the first display
					// is the same, so the references and the name pick up the new map and the lock
					// marker.
					if (regularityChanged || firstDispNumValue != firstDisplayNumber)
						ApplyFirstDisplayNumber(firstDispNumValue);
				}
			}
		}

		/// <summary>
		/// The scoping string is the function's Id, which will be supplied to the command registered for it later.
		/// </summary>
		/// <returns>String to be stored in the command.</returns>
		string MethodScope.RegisterSelection()
		{
            // Id.ToString() is the key later handed to the command registered for this function.
            return Id.ToString();
		}
	}
}
