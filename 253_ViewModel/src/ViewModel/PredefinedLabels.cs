using System;
using System.Collections.Generic;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.ViewModel.SoftKeys;

namespace ViewModel
{
	using Key = System.Tuple<PRIRORA.NetworkTypes.AssignerRegularity, int>;

	/// <summary>
	/// Keeps the label path names that can be changed by the system channel names
	/// </summary>
	internal sealed class PredefinedLabels
	{
		/// <summary>
		/// This path is used both for each control's name, with "Control" added to it, and for the
		/// function id it is assigned under.
		/// </summary>
		private const string
			LabelControlPath = "PathLabel";
		private const PRIRORA.NetworkTypes.AssignerFunctionLocation
			AssignerLocation = PRIRORA.NetworkTypes.AssignerFunctionLocation.Encoder;
		private readonly Dictionary<Key, string>
			_labels = new Dictionary<Key, string>();
		/// <summary>
		/// Set only once every assigner has been created. If a pass throws partway, this stays
		/// false and the method can be called again.
		/// </summary>
		private bool _assigned;

		public PredefinedLabels()
		{
		}

		/// <summary>
		/// Creates the assigners for the bulk of the labels
		/// </summary>
		/// <remarks>
		/// One assigner is created for every regular of each regularity
		/// supplied, from its minimum to its maximum regular.
		/// </remarks>
		public void BuildAssigners(IEnumerable<PRIRORA.NetworkTypes.AssignerRegularity> regularities)
		{
			// Building twice would attach a second set of controls and handlers to the same
			// function ids.
			if (_assigned) throw new System.InvalidOperationException("Assigner controls already built");

			// Both Min and Max are inclusive. For example, a range of 1 to 4 makes four controls.
			foreach (var regularity in regularities)
			for (int j = PRIRORA.NetworkTypes.AssignerRegularityHelper.Min(regularity); j <= PRIRORA.NetworkTypes.AssignerRegularityHelper.Max(regularity); j++)
			{
				var stringControl =
					new EventAssignerControl(LabelControlPath + "Control", regularity, j, 0);
				// The handler is attached before the assignment, so a display change raised during
				// assignment is not missed.
				stringControl.DisplayChanged += OnControlDisplayChanged;
				var stringKey = new PRIRORA.NetworkTypes.FunctionId(LabelControlPath, regularity, j, 0);
				Assigner.TheAssigner.AssignById(stringControl, stringKey, AssignerLocation);
			}

			_assigned = true;
		}

		/// <summary>
		/// Gets the names and labels that have been set up
		/// </summary>
		public Dictionary<Key, string> AllLabels
		{
			get
			{
				bool lockTaken = false;
				Dictionary<Key, string> cloneLabels;
				try
				{
					Monitor.Enter(_labels, ref lockTaken);
					// Returns a copy, so callers can enumerate it while other threads keep writing
					// labels.
					cloneLabels = new Dictionary<Key, string>(_labels);
				}
				finally
				{
					if (lockTaken) Monitor.Exit(_labels);
				}
				return cloneLabels;
			}
		}

		/// <summary>
		/// Returns the label corresponding to the key
		/// </summary>
		public string GetLabel(PRIRORA.NetworkTypes.AssignerRegularity regularity, int regular)
		{
			var key = Tuple.Create(regularity, regular);
			string result;
			bool lockTaken = false;
			try
			{
				Monitor.Enter(_labels, ref lockTaken);

				// A missing key gives null, not an empty string.
				result =
					_labels.TryGetValue(key, out result)
						? result
						: null;
			}
			finally
			{
				if (lockTaken) Monitor.Exit(_labels);
			}
			return result;
		}

		/// <summary>
		/// Sets the label associated with the given key
		/// </summary>
		void SetLabel(PRIRORA.NetworkTypes.AssignerRegularity regularity, int regular, string label)
		{
			var key = Tuple.Create(regularity, regular);
			bool lockTaken = false;
			try
			{
				Monitor.Enter(_labels, ref lockTaken);

				// Adds a new label or overwrites an existing one. A null label is stored as it is.
				_labels[key] = label;
			}
			finally
			{
				if (lockTaken) Monitor.Exit(_labels);
			}
			// The event is raised after the lock is released, so handlers can call back into
			// GetLabel without deadlocking. One notice is raised for every set, even when the
			// value has not changed.
			OnDisplayChanged(new PathSpecifierEventArgs(regularity, regular));
		}

		/// <summary>
		/// Stores the label shown by the control that raised the event
		/// </summary>
		void OnControlDisplayChanged(object control, PRIRORA.NetworkTypes.ValueEventArgs args)
		{
			// These casts throw if the event args are not NameValueEventArgs or the sender is not
			// an AssignableControl.
			var eventArgs = (PRIRORA.NetworkTypes.NameValueEventArgs) args;
			var label = eventArgs.ToDisplayString();
			var controlAsAssignableControl = (AssignableControl) control;
			SetLabel(controlAsAssignableControl.Regularity, controlAsAssignableControl.Regular, label);
		}

		/// <summary>
		/// Public notification for changed data
		/// </summary>
		public event System.EventHandler<PathSpecifierEventArgs> 
			DisplayChanged;
		void OnDisplayChanged(PathSpecifierEventArgs args)
		{
			// The delegate is copied first, so an unsubscribe on another thread between the null
			// check and the call cannot cause a null call.
			var handler = DisplayChanged;
			if (handler != null) 
				handler(this, args);
		}
	} // end class PredefinedLabels
} // end namespace
