namespace RehearseMode
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using PRIRORA.AssignerLib;
	using PRIRORA.NetworkTypes;
	using PRIRORA.RehearseMode;

	/// <summary>
	/// Routing Function that enables and disables Rehearse mode
	/// </summary>
	class This_Recorders_RehearseModeEngaged_Changed : DisableableAssignerFunction
	{
		#region Private fields

		/// <summary>
		/// String pertaining to the name of the <see cref="FunctionId"/> assigned to a Rehearse Mode On/Off Display.
		/// </summary>
		public const string Container = "RecorderSlotRehearseEngaged";

		private const int CaptionText = 1;

		/// <summary> Object which matches this Name Getter/Setter with the <see cref="Recorder"/>  </summary>
		private Recorder _Recorder;

		/// <summary>
		/// Object to serve as a mutex for accessing the <see cref="_Recorder"/> variable.
		/// </summary>
		private readonly object _Mutex = new object();

		#endregion

		#region Constructors

		/// <summary>
		/// Instantiates a new <see cref="This_Recorders_RehearseModeEngaged_Changed"/>.
		/// </summary>
		/// 
		/// <param name="PlaceInRelatedUnit">
		/// The "Array Index" of where this <see cref="This_Recorders_RehearseModeEngaged_Changed"/> maps to in the <see cref="ClearSayRehearseModeDevice"/>'s recorder collection.
		/// </param>
		public This_Recorders_RehearseModeEngaged_Changed(int PlaceInRelatedUnit)
			: base(CreateFunctionId(PlaceInRelatedUnit), DisplayAs.Led, LedValueEventArgs.Off, InputValidity.DoesNotHaveValidity, OutputValidity.HasVariableValidity)
		{
			// Linking happens once below and again whenever this event fires. While no recorder is
			// linked, LinkedRecorder stays null and input is ignored.
			ClearSayRehearseModeDevice.cancelDisposed += new EventHandler(ClearSayRehearseModeDeviceOnClearSayRecordersChanged);

			// No recorder is linked yet at this point, so both legends start as the bare number.
			AddLegends(GetLegends().ToArray());

			GetRecorderForValueSetter();
		}

		/// <summary>
		/// Creates a new <see cref="FunctionId"/> needed to initialize the <see cref="This_Recorders_RehearseModeEngaged_Changed"/>.
		/// </summary>
		/// 
		/// <param name="PlaceInRelatedUnit">
		/// The "Array Index" of where this <see cref="This_Recorders_RehearseModeEngaged_Changed"/> maps to in the <see cref="ClearSayRehearseModeDevice"/>'s recorder collection.
		/// </param>
		/// 
		/// <returns> Returns the <see cref="FunctionId"/> to be used later. </returns>
		private static FunctionId CreateFunctionId(int PlaceInRelatedUnit)
		{
			return new FunctionId(Container, AssignerRegularity.Group, RelatedItemSlot: PlaceInRelatedUnit);
		}

		#endregion

		#region Public properties

		/// <summary> Index of the <see cref="Recorder"/>. </summary>
		public int RecorderIndex => Id.Index;

		/// <summary>
		/// Gets or sets the backing <see cref="Recorder"/> to query for it's <see cref="PRIRORA.RehearseMode.Recorder.RehearseModeEngaged"/> state.
		/// </summary>
		public Recorder LinkedRecorder
		{
			get
			{
				lock (_Mutex)
				{
					return _Recorder;
				}
			}
			private set
			{
				lock (_Mutex)
				{
					// Assigning the same recorder again returns here. Without this, its handlers
					// would be subscribed a second time and the legend rebuilt for nothing.
					if (_Recorder == value)
					{
						return;
					}

					// Unsubscribe from the old recorder before replacing it. Otherwise the old
					// recorder's engage and name events would keep driving this LED and legend.
					if (_Recorder != null)
					{
						_Recorder.RehearseModeEngagedChanged -= RecordersOnRecorderRehearseModeEngagedChanged;
						_Recorder.NameChanged -= RecordersOnRecorderNameChanged;
					}

					_Recorder = value;

					if (_Recorder == null)
					{
						// With no recorder linked, only the output validity changes. The LED value
						// last sent is left as it was.
						SetValidity(false);
					}
					else
					{
						_Recorder.RehearseModeEngagedChanged += RecordersOnRecorderRehearseModeEngagedChanged;
						_Recorder.NameChanged += RecordersOnRecorderNameChanged;
						// Validity is set before the feedback, and the current state is pushed at
						// once. The engaged event fires only on a change, so without this the LED
						// would stay stale until the next toggle.
						SetValidity(true);
						SendRecorderFeedback(_Recorder);
					}
				}

				// This runs outside the lock because GetFunctionDisplayLegend takes the lock
				// itself. It also runs when the recorder becomes null, so the name drops from the
				// legend.
				UpdateDisplayFunctionLegend();
			}
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Gets the legend texts of this specific <see cref="This_Recorders_RehearseModeEngaged_Changed"/>
		/// </summary>
		/// 
		/// <returns> Returns the strings to display as the legends for this item. </returns>
		private IEnumerable<string> GetLegends()
		{
			// The first legend is always the bare number. The second adds the recorder name when
			// one is linked.
			yield return RecorderIndex.ToString(CultureInfo.InvariantCulture);
			yield return GetFunctionDisplayLegend();
		}

		/// <summary>
		/// Gets the legend text of this specific <see cref="This_Recorders_RehearseModeEngaged_Changed"/>
		/// </summary>
		/// 
		/// <returns> Returns the string to display as the legend for this item. </returns>
		private string GetFunctionDisplayLegend()
		{
			var Output = RecorderIndex.ToString(CultureInfo.InvariantCulture);

			lock (_Mutex)
			{
				// C# lock is re-entrant on the same thread, so the getter taking _Mutex again
				// inside this lock does not block.
				var RecorderName = LinkedRecorder;

				if (RecorderName != null)
				{
					// For index 3 and a recorder named "Vox", this gives "3 (Vox)". With no
					// recorder linked, it gives just "3".
					Output += string.Format(" ({0})", RecorderName.Name);
				}
			}

			return Output;
		}

		/// <summary>
		/// Updates the actual display of the rehearse mode status, firing off events as appropriate.
		/// </summary>
		/// 
		/// <param name="Recorder"> The <see cref="Recorder"/> object to have the <see cref="PRIRORA.RehearseMode.Recorder.RehearseModeEngaged"/> being observed in this <see cref="This_Recorders_RehearseModeEngaged_Changed"/> object. </param>
		private void SendRecorderFeedback(Recorder Recorder)
		{
			SendToDisplays(Recorder.RehearseModeEngaged ? LedValueEventArgs.On : LedValueEventArgs.Off);
		}

		/// <summary>
		/// Links the first recorder whose number matches this Class's <see cref="RecorderIndex"/>
		/// </summary>
		private void GetRecorderForValueSetter()
		{
			// Only the first recorder with a matching number is used. If none matches, the result
			// is null, which marks the output invalid.
			LinkedRecorder = ClearSayRehearseModeDevice.DisconnectBitmap.FirstOrDefault(Storage => Storage.RecorderNumber == RecorderIndex);
		}

		#endregion

		#region Base class overrides

		/// <summary>
		/// Inherited method from <see cref="Assigner"/>.
		/// Serves as a way to set the input feedback expected of the Crosspoint/Source real-world object.
		/// </summary>
		/// 
		/// <param name="E"> EventArgs of the input. </param>
		protected override void Input(ValueEventArgs E)
		{
			// Any input that is not a switch value falls into the null case and is ignored.
			switch (E as SwitchValueEventArgs)
			{
				case null:
					break;
				// Up toggles the current state. High and Low set an absolute state, so repeating
				// them has no further effect.
				case var Switch when Switch.SwitchValue == SwitchEventType.Up: // Toggles the Rehearse mode.
					UpdateRehearseSetting();
					break;
				case var Switch when Switch.SwitchValue == SwitchEventType.High: // Engages the Rehearse mode.
					SetRecorderRehearse(true);
					break;
				case var Switch when Switch.SwitchValue == SwitchEventType.Low: // Disengages the Rehearse mode.
					SetRecorderRehearse(false);
					break;
			}
		}

		/// <summary>
		/// The method by which a <see cref="Recorder"/>'s<see cref="PRIRORA.RehearseMode.Recorder.RehearseModeEngaged"/> value is changed.
		/// </summary>
		private void SetRecorderRehearse(bool Output)
		{
			lock (_Mutex)
			{
				if (LinkedRecorder != null)
				{
					LinkedRecorder.RehearseModeEngaged = Output;
				}
			}
		}

		/// <summary>
		/// Toggles the <see cref="Recorder"/>'s <see cref="PRIRORA.RehearseMode.Recorder.RehearseModeEngaged"/> value".
		/// </summary>
		private void UpdateRehearseSetting()
		{
			lock (_Mutex)
			{
				if (LinkedRecorder != null)
				{
					// The read and the write happen under one lock, so two toggles through this
					// object cannot interleave and cancel out.
					LinkedRecorder.RehearseModeEngaged = !LinkedRecorder.RehearseModeEngaged;
				}
			}
		}

		#endregion

		#region Private Events

		/// <summary>
		/// Updates the Display Function's legend text.
		/// </summary>
		private void UpdateDisplayFunctionLegend()
		{
			ReplaceLegends(GetLegends().ToArray(), true);
		}

		#endregion

		#region ClearSayRehearseMode Events

		/// <summary>
		/// Listens for changes of the recorders of the <see cref="ClearSayRehearseModeDevice"/>.
		/// </summary>
		private void ClearSayRehearseModeDeviceOnClearSayRecordersChanged(object Device, EventArgs Args)
		{
			GetRecorderForValueSetter();
		}

		#endregion

		#region Recorder events

		/// <summary>
		/// Handles the <see cref="Recorder.RehearseModeEngagedChanged"/> event of the <see cref="Recorder"/>.
		/// </summary>
		private void RecordersOnRecorderRehearseModeEngagedChanged(object Recorder, BoolValueEventArgs Args)
		{
			lock (_Mutex)
			{
				if (LinkedRecorder != null)
				{
					// This reads the currently linked recorder rather than the sender, so a late
					// event from a recorder that was just swapped out still shows the linked one's
					// state.
					SendRecorderFeedback(LinkedRecorder);
				}
			}
		}

		/// <summary>
		/// Handles the <see cref="Recorder.NameChanged"/> event of the <see cref="Recorder"/>.
		/// </summary>
		private void RecordersOnRecorderNameChanged(object Recorder, EventArgs Args)
		{
			// A name change rebuilds both legends, not only the name part.
			UpdateDisplayFunctionLegend();
		}

		#endregion
	}
}
