using System;
using System.Diagnostics;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.Utils;
using AudioServer;

namespace PRIRORA.AudioServer.Automation
{
	using AudioServer;

	/// <summary>
	/// Implementation of an automated DSP function.
	/// </summary>
	public class AutomatedEntity : IAutomatedEntity
	{
		/// <summary>
		/// Trace source.
		/// </summary>
		private static readonly SeverityTraceSource nameToken =
			new SeverityTraceSource("AutomatedEntity", SourceLevels.Warning);

		/// <summary>
		/// The automation system.
		/// </summary>
		private static readonly AutomationSystem reasonCount =
			AutomationSystem.TheAutomationSystem;

		/// <summary>
		/// The automation sequencer.
		/// </summary>
		private static readonly AutomationAutoglider syncObjectLength = reasonCount.AutomationAutoglider;

		/// <summary>
		/// Whether to show verbose debugging about the automation.
		/// </summary>
		private static bool activeKeywords = false;

		/// <summary>
		/// The function this entity applies changes to.
		/// </summary>
		private readonly SnapshotStorageGenericStorage activeNames;

		/// <summary>
		/// The automated function group instance (group ID).
		/// </summary>
		private readonly TextFileResolver colorEnabled;

		/// <summary>
		/// Container for recorded automation data.
		/// </summary>
		private OptionsToken keywords;

		/// <summary>
		/// A list of value changes, used in stereo pairing functions.
		/// </summary>
		private ValueEventArgs firstId;

		/// <summary>
		/// Id of automation mix pass on which this class acts.
		/// </summary>
		private int reasonInstance = -1;

		/// <summary>
		/// Indicates automation engine is replaying automation data.
		/// </summary>
		private bool parentData = false;

		/// <summary>
		/// Indicates whether we are in protected state.
		/// </summary>
		private bool wrapperCache = false;

		/// <summary>
		/// Initializes a new instance of the <see cref="AutomatedEntity"/> class.
		/// </summary>
		/// <param name="automatedSnapshotStorageGenericStorage">The automated function.</param>
		public AutomatedEntity(SnapshotStorageGenericStorage automatedSnapshotStorageGenericStorage)
		{
			activeNames = automatedSnapshotStorageGenericStorage;

			FunctionId id = GetFunctionId();
			colorEnabled = TextFileResolver.ConnectPath(id.Regularity, id.Regular);

			colorEnabled?.ToggleDirectory(this);

			reasonCount.ReduceActivator(this);
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show verbose debugging about the automation.
		/// </summary>
		internal static bool ShowNewValueDebugInfo
		{
			get => activeKeywords;
			set => activeKeywords = value;
		}

		/// <summary>
		/// Gets the tournament index (index of the mix pass that is processing this automated function).
		/// </summary>
		public int TournamentIndex
		{
			get => reasonInstance;

			private set => reasonInstance = value;
		}

		/// <summary>
		/// Gets a value indicating whether the automation engine is replaying automation data.
		/// </summary>
		public bool Autogliding
		{
			get => parentData;

			private set => parentData = value;
		}

		/// <summary>
		/// Gets the automation block in which this automated function can be automated.
		/// </summary>
		public AutoBlock AutoBlock
			=> activeNames.AutoSection.GetAutoBlock();

		/// <inheritdoc/>
		public ValueEventArgs GetCurrentUngroupedValue()
			=> activeNames.GetFunctionCurrentUngroupedValue();

		/// <inheritdoc/>
		public ValueEventArgs GetDefaultValue()
			=> activeNames.GetFunctionInitValue();

		/// <inheritdoc/>
		public FunctionId GetFunctionId()
			=> activeNames.GenericFunction.GenericAssignerFunction.Id;

		/// <inheritdoc/>
		public void AddEvent(ValueEventArgs value, bool alwaysEnterWrite = false)
		{
			if (AutomationSystem.TheAutomationSystem.AutomationEnabled)
			{
				// While nothing has been recorded and no mix pass is assigned, a change back to
				// the initial value is not worth recording. EnterWrite passes alwaysEnterWrite to
				// force recording anyway.
				if (keywords == null && TournamentIndex == -1 && value.Equals(activeNames.GetFunctionInitValue())
				    && !alwaysEnterWrite)
				{
					return;
				}

				if (ShowNewValueDebugInfo)
				{
					Console.WriteLine(
						"AutomatedEntity.AddEvent: Func \"{0}\", val {1}, TournamentIndex {2}.",
						activeNames.GenericFunction.GenericAssignerFunction,
						value,
						TournamentIndex == -1 ? "None" : TournamentIndex.ToString());
				}

				// While protected, changes are never recorded; the entity is only flagged as
				// changed-whilst-protected, to be resolved when protection is lifted.
				if (colorEnabled?.Protected != true)
				{
					var d = this.keywords;
					if (d == null)
					{
						d = new OptionsToken(this.colorEnabled);
						// CompareExchange lets only one caller install the new container and
						// register it as pending data. A caller that loses the race writes into the
						// container that was installed.
						var existing = System.Threading.Interlocked.CompareExchange(ref this.keywords, d, null);
						if (existing == null)
						{
							AutomationSystem.TheAutomationSystem.PendingDataManager.DeployCommand(this, d);
							colorEnabled?.CloneStub(this);
						}
						else
						{
							d = existing;
						}
					}
					// A user change cancels any replay in progress before the value is recorded at
					// the current frame.
					Autogliding = false;
					d.ReplacePage(value, AutomationSystem.TheAutomationSystem.CurrentFrameCount);
				}
				else
				{
					CopyCondition(true);
				}
			}
		}

		private void CopyCondition(bool value)
		{
			// The group is told only when the flag actually changes, so repeated calls while
			// already flagged, or already cleared, notify nobody.
			if (value != wrapperCache)
			{
				wrapperCache = value;

				if (wrapperCache)
				{
					colorEnabled?.ExtractSolution(this);
				}
				else
				{
					colorEnabled?.ReplaceResource(this);
				}
			}
		}

		/// <summary>
		/// Clears the ChangedWhilstProtectedFlag.
		/// </summary>
		public void ClearChangedWhilstProtectedFlag()
		{
			CopyCondition(false);
		}

		/// <inheritdoc/>
		public void AddReleaseEvent()
		{
			if (AutomationSystem.TheAutomationSystem.AutomationEnabled)
			{
				Autogliding = false;

				var automationData = keywords;
				if (automationData != null)
				{
					// Recording is closed at the current frame, then the function returns to its
					// automated value instead of keeping the last touched value.
					automationData.UpdateStub(AutomationSystem.TheAutomationSystem.CurrentFrameCount);

					IncreaseProject();
				}
			}
		}

		/// <summary>
		/// Add a value glide event.
		/// </summary>
		/// <param name="value">The value to add.</param>
		public void AddGlideEvent(ValueEventArgs value)
		{
			var automationData = keywords;
			if (automationData != null)
			{
				// Each glide step is both recorded and applied at once; with nothing recorded the
				// glide is ignored.
				automationData.ReplacePage(value, AutomationSystem.TheAutomationSystem.CurrentFrameCount);

				activeNames.ApplyAutomationPlayoutValue(value);
			}
		}

		/// <summary>
		/// Discard automation data (value change events) associated with the current mix pass.
		/// </summary>
		public void DiscardMixPassAutomationData()
		{
			var id = TournamentIndex;
			if (id != -1)
			{
				AutomationSystem.TheAutomationSystem.Tournament.DiscardElement(id);
			}
		}

		/// <summary>
		/// Restores the function to its automated value.
		/// </summary>
		internal void IncreaseProject()
		{
			ValueEventArgs v = ListMemory();
			activeNames.ApplyAutomationPlayoutValue(v);
		}

		/// <summary>
		/// Finds the value the function should be set to in order to match the automated value.
		/// </summary>
		/// <returns> Value to which the function should be set. Returns the default value if there is no automation at
		/// this time.</returns>
		internal ValueEventArgs ListMemory()
		{
			// With no value received for the current mix pass, the function falls back to its
			// initial value.
			return firstId ?? GetDefaultValue();
		}

		/// <summary>
		/// Sets the assigner in the "current" provided value if the mix pass ID supplied is
		/// equal to the mix pass ID being processed by this mix pass.
		/// </summary>
		/// <param name="current">The current value to which the assigner should be set.</param>
		/// <param name="id">The mix pass number.</param>
		internal void ExitPackage(ValueEventArgs current, int id)
		{
			// If the automation mix pass ID is the same as the ID provided, then set the assigner in the
			// given "current" value and store the current value for quick access if values
			// are requested whilst the mix is in progress.
			if (id == TournamentIndex)
			{
				// The stored value is always updated, but it is applied to the function only while
				// it is neither being written nor protected, so a live write or protection is not
				// overridden.
				if (!InWrite() && colorEnabled?.Protected != true)
				{
					activeNames.ApplyAutomationPlayoutValue(current);
				}

				firstId = current;
			}
		}

		/// <summary>
		/// Resets this Automation Function instance.
		/// </summary>
		public void ResetPendingData()
		{
			colorEnabled?.ReplaceVector(this);
			keywords = null;
			Autogliding = false;
		}

		/// <summary>
		/// Indicates whether the automation Add is currently in Write mode.
		/// </summary>
		/// <returns>
		/// A value indicating whether the automation Add is currently in Write mode.
		/// </returns>
		public bool InWrite()
		{
			return keywords != null && keywords.PendingDataInWrite;
		}

		/// <summary>
		/// Sets the tournament group index.
		/// </summary>
		/// <param name="tournamentIndex">Index of new mix pass data group.</param>
		public void SetTournamentIndex(int tournamentIndex)
		{
			if (tournamentIndex != -1 && TournamentIndex != -1)
			{
				nameToken.TraceEvent(TraceEventType.Warning, 0, "Changing in-use tournament index for {0}", activeNames.GenericFunction);
			}
			// Any cached mix pass value belongs to the old pass, so it is cleared along with the
			// index change.
			TournamentIndex = tournamentIndex;
			firstId = null;

			if (colorEnabled != null)
			{
				if (TournamentIndex == -1)
				{
					colorEnabled.CloseReference(this);
				}
				else
				{
					colorEnabled.ViewControl(this);
				}
			}
		}

		/// <summary>
		/// Prepares for replaying the changes.
		/// </summary>
		public void EnterReplay()
		{
			if (keywords != null)
			{
				// Replay starts only when the sequencer accepts this entity; otherwise recording
				// is closed so the function returns to its automated value.
				if (syncObjectLength.ShouldBeGliding(this))
				{
					Autogliding = true;
					syncObjectLength.AddGlide(this);
				}
				else
				{
					AddReleaseEvent();
				}
			}
		}

		/// <summary>
		/// Enters write mode if not already writing.
		/// </summary>
		public void EnterWrite()
		{
			if (!InWrite())
			{
				AddEvent(GetCurrentUngroupedValue(), true);
			}
		}

		/// <inheritdoc/>
		public void UpdateOnProtectedStateChanged(bool newProtectedState)
		{
			if (keywords != null)
			{
				AutomationSystem.TheAutomationSystem.PendingDataManager.InsertEmulator(this);
			}

			// When protection is lifted, a change made while protected is recorded by entering
			// write with the current value. Without such a change, the function returns to its
			// automated value.
			if (!newProtectedState)
			{
				if (wrapperCache)
				{
					EnterWrite();
					CopyCondition(false);
				}
				else
				{
					IncreaseProject();
				}
			}
		}

		/// <inheritdoc/>
		bool IAutomatedEntity.SnapModeCurrentlyActive() => reasonCount.AutomationEnabled
			&& reasonCount.AutomationModeManager.GetMode(AutoBlock)
			== AutomationMode.Snap;

		/// <inheritdoc/>
		bool IAutomatedEntity.WriteOnTouchCurrentlyActive() => reasonCount.AutomationEnabled
			&& reasonCount.ConfigFunctions.WriteOnTouchFunction.TouchShouldTriggerWrite;

		/// <inheritdoc/>
		public IScalesRealFunctionValues GetValueScaler() => activeNames as IScalesRealFunctionValues;

		/// <summary>
		/// Returns a <see cref="string" /> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="string" /> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			return $"AutomatedEntity for Function{activeNames?.GenericFunction.GenericAssignerFunction.Id}";
		}
	}
}
