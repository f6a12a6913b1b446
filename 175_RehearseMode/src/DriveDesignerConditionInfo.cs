/*
 * Binds a button-style assigner function to the recorder whose RecorderNumber equals the function
 * id's index. A static recorder-list change event re-runs that lookup through the property setter,
 * which moves the engaged-change and name-change handlers from the old recorder to the new one.
 * Switch input sets or flips the recorder's rehearse-mode flag, the recorder's change event drives
 * the LED, and name changes rebuild the legends; recorderLock guards every access to the recorder
 * field.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace RehearseMode
{
	internal class DriveDesignerConditionInfo : DisableableAssignerFunction
	{
		public const string rootDataAndoutputDisposed = "RecorderSlotRehearseEngaged";

		private const int Reserved = 1;

		private Recorder recorder;

		private readonly object recorderLock = new object();

		/// <summary>
		/// IsMatchingRecorder compares this value with each recorder's RecorderNumber.
		/// </summary>
		public int DeployFormAndDisconnectNetwork => base.Id.Index;

		public Recorder ShowTeltanexAndDisconnectNetwork
		{
			get
			{
				lock (recorderLock)
				{
					return recorder;
				}
			}
			private set
			{
				lock (recorderLock)
				{
					// Returning on an unchanged recorder also skips the legend refresh, so a
					// repeated lookup with the same match causes no display update.
					if (recorder == value)
					{
						return;
					}
					if (recorder != null)
					{
						recorder.RehearseModeEngagedChanged -= OnRehearseModeEngagedChanged;
						recorder.NameChanged -= OnRecorderNameChanged;
					}
					recorder = value;
					// A match pushes the current engaged state to the LED at once instead of
					// waiting for a change event.
					if (recorder == null)
					{
						SetValidity(valid: false);
					}
					else
					{
						recorder.RehearseModeEngagedChanged += OnRehearseModeEngagedChanged;
						recorder.NameChanged += OnRecorderNameChanged;
						SetValidity(valid: true);
						UpdateLed(recorder);
					}
				}
				// Runs outside the lock; GetRecorderLegend takes it again itself.
				UpdateLegends();
			}
		}

		public DriveDesignerConditionInfo(int recorderNumber)
			: base(CreateFunctionId(recorderNumber), DisplayAs.Button, LedValueEventArgs.Off, InputValidity.Mandatory, OutputValidity.Mandatory, DisplayUnits.None)
		{
			XmlFileManagerConditionInfo.windowHeader += OnRecordersChanged;
			AddLegends(GetLegends().ToArray());
			FindRecorder();
		}

		private static FunctionId CreateFunctionId(int recorderNumber)
		{
			return new FunctionId("RecorderSlotRehearseEngaged", AssignerRegularity.Single, 0, recorderNumber);
		}

		/// <summary>
		/// Example: with index 3 and a recorder named Main, the legends are "3" and "3 (Main)";
		/// with no recorder both are "3".
		/// </summary>
		private IEnumerable<string> GetLegends()
		{
			yield return DeployFormAndDisconnectNetwork.ToString(CultureInfo.InvariantCulture);
			yield return GetRecorderLegend();
		}

		private string GetRecorderLegend()
		{
			string str = DeployFormAndDisconnectNetwork.ToString(CultureInfo.InvariantCulture);
			lock (recorderLock)
			{
				Recorder current = recorder;
				if (current != null)
				{
					str += $" ({current.Name})";
				}
			}
			return str;
		}

		private void UpdateLed(Recorder target)
		{
			SendToDisplays(target.RehearseModeEngaged ? LedValueEventArgs.On : LedValueEventArgs.Off);
		}

		private void FindRecorder()
		{
			// FirstOrDefault gives null when no recorder has this number, which the setter treats
			// as unbound; among duplicates the first wins.
			ShowTeltanexAndDisconnectNetwork = XmlFileManagerConditionInfo.NavigateLine.FirstOrDefault(IsMatchingRecorder);
		}

		/// <summary>
		/// Input that is not a switch value is ignored, and with no bound recorder the helpers do
		/// nothing.
		/// </summary>
		protected override void Input(ValueEventArgs e)
		{
			SwitchValueEventArgs switchValueEventArgs = e as SwitchValueEventArgs;
			if (switchValueEventArgs != null)
			{
				switch (switchValueEventArgs.SwitchValue)
				{
				case SwitchEventType.Toggle:
					ToggleRehearseModeEngaged();
					break;
				case SwitchEventType.TurnOn:
					SetRehearseModeEngaged(setTo: true);
					break;
				case SwitchEventType.TurnOff:
					SetRehearseModeEngaged(setTo: false);
					break;
				}
			}
		}

		private void SetRehearseModeEngaged(bool setTo)
		{
			lock (recorderLock)
			{
				if (recorder != null)
				{
					recorder.RehearseModeEngaged = setTo;
				}
			}
		}

		private void ToggleRehearseModeEngaged()
		{
			lock (recorderLock)
			{
				if (recorder != null)
				{
					// Reading and writing under one lock keeps the setter from swapping the
					// recorder between them.
					recorder.RehearseModeEngaged = !recorder.RehearseModeEngaged;
				}
			}
		}

		private void UpdateLegends()
		{
			ReplaceLegends(GetLegends().ToArray(), updateDisplay: true);
		}

		private void OnRecordersChanged(object sender, EventArgs e)
		{
			FindRecorder();
		}

		private void OnRehearseModeEngagedChanged(object sender, BoolValueEventArgs e)
		{
			lock (recorderLock)
			{
				if (recorder != null)
				{
					UpdateLed(recorder);
				}
			}
		}

		private void OnRecorderNameChanged(object sender, EventArgs e)
		{
			UpdateLegends();
		}

		private bool IsMatchingRecorder(Recorder candidate)
		{
			return candidate.RecorderNumber == DeployFormAndDisconnectNetwork;
		}
	}
}
