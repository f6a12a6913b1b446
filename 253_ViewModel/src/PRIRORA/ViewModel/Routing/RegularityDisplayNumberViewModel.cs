namespace PRIRORA.ViewModel.Routing
{
	using System;
	using PRIRORA.NetworkTypes;
	using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
	using PRIRORA.UIFramework;

	/// <summary>
	/// Holds a regularity, regular number and index, and derives the shown display number from the
	/// path-number map for that regularity.
	/// </summary>
	public sealed class RegularityDisplayNumberViewModel : ViewModel
	{
		private readonly object _syncObject = new object();

		AssignerRegularity _regularity;
		int _regular;
		int _displayNumber;
		int _index;

		EventHandler _argumentsChanged;

		public RegularityDisplayNumberViewModel()
		{
		}

		public bool ArgumentsAreValid
		{
			get 
			{
				lock (_syncObject)
				{
					// NotSet marks unset arguments; any other regularity counts as valid.
					return this.Regularity != AssignerRegularity.NotSet;
				}
			}
		}

		public AssignerRegularity Regularity
		{
			get
			{
				return _regularity;
			}

			private set
			{
				if (_regularity == value)
				{
					return;
				}

				_regularity = value;
				OnPropertyChanged("Regularity");
			}
		}

		public int DisplayNumber
		{
			get
			{
				return _displayNumber;
			}

			private set
			{
				if (_displayNumber == value)
				{
					return;
				}

				_displayNumber = value;
				OnPropertyChanged("DisplayNumber");
			}
		}

		public int Index
		{
			get
			{
				return _index;
			}

			private set
			{
				if (_index == value)
				{
					return;
				}

				_index = value;
				OnPropertyChanged("Index");
			}
		}

		/// <summary>
		/// Sets both regularity and regular at the same time so only a single call back (ArgumentsChanged) are fired
		/// to notify that the Regularity/Regular pair has been updated.
		/// </summary>
		/// <param name="regularity"></param>
		/// <param name="regular"></param>
		public void SetArguments(AssignerRegularity regularity, int regular, int index)
		{
			lock (_syncObject)
			{
				// Unchanged arguments return early so no ArgumentsChanged event is raised.
				if (this.Regularity == regularity && _regular == regular && this.Index == index)
				{
					return;
				}

				// Regularity must be set before the regular number, because the display number is
				// looked up in the map of the current regularity.
				this.SetRegularity(regularity);
				this.SetRegular(regular);
				this.Index = index;
			}

			// Raised outside the lock so handlers that call back into this object run without
			// holding it.
			this.FireArgumentsChanged();
		}

		public bool ValidateDisplayNumber(int displayNumber)
		{
			lock (_syncObject)
			{
				PathNumMapViewerControl pathNumberMapViewer = PathNumMapViewModel.Instance.GetMapViewerControl(this.Regularity);

				// With no map viewer for the regularity, every display number is accepted.
				return pathNumberMapViewer == null || pathNumberMapViewer.DisplayToRegular.ContainsKey(displayNumber);
			}
		}

		/// <summary>
		/// Notifies the client that Regularity or Regular has changed.
		///
		/// Unlike a normal property changed event, both have changed at this point, so a single event is sent.
		/// </summary>
		public event EventHandler ArgumentsChanged
		{
			add
			{
				// Lock-free add: retries the compare-exchange until no other thread has swapped
				// the delegate in between, so concurrent subscribers are not lost.
				EventHandler handler = _argumentsChanged;
				EventHandler assumedValue;
				do
				{
					assumedValue = handler;
					EventHandler newValue = (EventHandler) Delegate.Combine(assumedValue, value);
					handler = System.Threading.Interlocked.CompareExchange(ref _argumentsChanged, newValue, assumedValue);
				} while (handler != assumedValue);
			}
			remove
			{
				EventHandler handler = _argumentsChanged;
				EventHandler assumedValue;
				do
				{
					assumedValue = handler;
					EventHandler newValue = (EventHandler) Delegate.Remove(assumedValue, value);
					handler = System.Threading.Interlocked.CompareExchange(ref _argumentsChanged, newValue, assumedValue);
				} while (handler != assumedValue);
			}
		}

		private void FireArgumentsChanged()
		{
			// Copied to a local so a concurrent unsubscribe cannot null the field between the
			// check and the call.
			var handler = _argumentsChanged;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		private void SetRegularity(AssignerRegularity newRegularity)
		{
			if (this.Regularity == newRegularity)
			{
				return;
			}

			// Unhooks the old map before switching, so changes to a map no longer in use do not
			// update this number.
			var oldMapViewer = PathNumMapViewModel.Instance.GetMapViewerControl(this.Regularity);
			if (oldMapViewer != null)
			{
				oldMapViewer.ValueChanged -= this.OnDisplayNumberListMayHaveChanged;
			}
				
			this.Regularity = newRegularity;

			var newMapViewer = PathNumMapViewModel.Instance.GetMapViewerControl(newRegularity);
			if (newMapViewer != null)
			{
				newMapViewer.ValueChanged += this.OnDisplayNumberListMayHaveChanged;
			}
		}

		private void SetRegular(int regular)
		{
			_regular = regular;
			this.UpdateDisplayNumber();
		}

		private void UpdateDisplayNumber()
		{
			this.DisplayNumber = this.GetDisplayNumber(_regular);
		}

		private int GetDisplayNumber(int regular)
		{
			return PathNumMapViewModel.Instance.GetDisplayNumber(this.Regularity, regular);
		}

		/// <summary>
		/// Fires only when the derived display number actually changed, and fires outside the lock.
		/// </summary>
		private void OnDisplayNumberListMayHaveChanged(object sender, EventArgs e)
		{
			bool fireDisplayNumberChanged = false;
			int oldDisplayNumber;

			lock (_syncObject)
			{
				oldDisplayNumber = this.DisplayNumber;

				// The DisplayNumber could have changed if the map updated what the regular number is currently associated with. DisplayNumber is
				// a derived value so needs to be updated.
				this.UpdateDisplayNumber();

				if (oldDisplayNumber != this.DisplayNumber)
				{
					fireDisplayNumberChanged = true;
				}
			}

			// The map value that this represents has changed. Provide notification.
			if (fireDisplayNumberChanged)
			{
				this.FireArgumentsChanged();
			}
		}
	}
}
