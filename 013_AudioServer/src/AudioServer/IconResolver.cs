/*
 * A processing block that owns a transmission-mode function and the front-panel switches that
 * select the mode. The constructor creates the ContextCollection and builds the switches on its
 * assigner function id. If a parent is given, the new instance then registers with it. When the
 * mode's hardware updates, ContextCollection calls ShowEditor, which sets each registered child to
 * this instance's mode and raises syncObjectCount. OpenMemory reads the current mode directly from
 * the function.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
	internal class IconResolver : ProcessingBlock
	{
		// Mapping from TransmissionMode to LEDColourType
		private static readonly Dictionary<TransmissionMode, LedColourType> activeCancel = new Dictionary<TransmissionMode, LedColourType>()
		{
			{ TransmissionMode.Off, LedColourType.White },
			{ TransmissionMode.Rehearsal, LedColourType.Orange },
			{ TransmissionMode.OnAir, LedColourType.Red }
		};

		/// <summary>
		/// Legend sets for the Off, Rehearsal and OnAir switches; the Rehearsal and OnAir sets are
		/// also used by the two-mode switches.
		/// </summary>
		private static readonly string[] lastContainer = new[] { "Off" };
		private static readonly string[] namesCount = new[] { "Rhsl", "Rehearsal", "Rehearsal/Break" };
		private static readonly string[] propStoreToken = new[] { "AIR", "ON AIR" };
	
		/// <summary>
		/// Children that registered through CleanConfig; it is filled only on an instance passed to
		/// others as a parent.
		/// </summary>
		private readonly List<IconResolver> sessionCount;
		private readonly ContextCollection firstSyncObject;

		public IconResolver(AssignerRegularity nameToken, int reasonCount, IconResolver syncObjectLength = null) : base(nameToken, reasonCount, AutoSection.NotSet, LedColourType.NotSet, true)
		{
			sessionCount = new List<IconResolver>();

			// Assigned inline because ResolveAssembly, called next, reads firstSyncObject's
			// assigner function id.
			StoreFunction(firstSyncObject = new ContextCollection("TransmissionMode", nameToken, reasonCount, 0, this));

			ResolveAssembly();

			if (syncObjectLength != null)
			{
				// Registration comes last, after this child's own mode function exists, so the
				// parent's next ShowEditor can set it.
				syncObjectLength.CleanConfig(this);
			}
		}

		#region Public Properties

		[SuppressMessage("ReSharper", "StyleCop.SA1600")]
		public TransmissionMode OpenMemory
		{
			get
			{
				return firstSyncObject.CurrentEnumValue.EnumValue;
			}
		}

		#endregion Public Properties

		#region Public Events

		public event EventHandler syncObjectCount;

		#endregion Public Events

		// ReSharper disable once InconsistentNaming
		private void CopyPlugin()
		{
			EventHandler handler = syncObjectCount;

			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		private void ResolveAssembly()
		{
			FunctionId by = firstSyncObject.GenericAssignerFunction.Id;
			// Each of these three switches selects one mode and uses that mode's colour from
			// activeCancel.
			EnumToSwitch<TransmissionMode> toBeMapped = new EnumToSwitch<TransmissionMode>(by, "TransmissionModeOff", lastContainer, TransmissionMode.Off, switchFunctionBaseColour: activeCancel[TransmissionMode.Off]);
			EnumToSwitch<TransmissionMode> scope = new EnumToSwitch<TransmissionMode>(by, "TransmissionModeRehearsal", namesCount, TransmissionMode.Rehearsal, switchFunctionBaseColour: activeCancel[TransmissionMode.Rehearsal]);

			EnumToSwitch<TransmissionMode> toBeInTheKeyingLog = new EnumToSwitch<TransmissionMode>(by, "TransmissionModeOnAir", propStoreToken, TransmissionMode.OnAir, switchFunctionBaseColour: activeCancel[TransmissionMode.OnAir]);

			// Only the Off and Rehearsal single-mode switches are given press-hold handling.
			new PressHoldSwitch(toBeMapped.SwitchAssignerFunction.Id, "PressHold.TransmissionModeOff");
			new PressHoldSwitch(scope.SwitchAssignerFunction.Id, "PressHold.TransmissionModeRehearsal");

			// These switches each list the named mode together with Off, and their LED map marks
			// only the named mode as On.
			EnumToSwitch<TransmissionMode> mapResult = new EnumToSwitch<TransmissionMode>(by, "TransmissionModeRehearsalOnOff", namesCount, new List<TransmissionMode> { TransmissionMode.Rehearsal, TransmissionMode.Off }, new Dictionary<TransmissionMode, LedValueEventArgs>() { { TransmissionMode.Rehearsal, LedValueEventArgs.On } }, switchFunctionBaseColour: activeCancel[TransmissionMode.Rehearsal]);
			EnumToSwitch<TransmissionMode> fileContentsReplacement = new EnumToSwitch<TransmissionMode>(by, "TransmissionModeOnAirOnOff", propStoreToken, new List<TransmissionMode> { TransmissionMode.OnAir, TransmissionMode.Off }, new Dictionary<TransmissionMode, LedValueEventArgs>() { { TransmissionMode.OnAir, LedValueEventArgs.On } }, switchFunctionBaseColour: activeCancel[TransmissionMode.OnAir]);

			new PressHoldSwitch(mapResult.SwitchAssignerFunction.Id, "PressHold.TransmissionModeRehearsalOnOff");
			// Only the OnAir two-mode switch passes the extra false and true arguments.
			new PressHoldSwitch(fileContentsReplacement.SwitchAssignerFunction.Id, "PressHold.TransmissionModeOnAirOnOff", false, true);
		}

		private void CleanConfig(IconResolver nameToken)
		{
			sessionCount.Add(nameToken);
		}

		// ReSharper disable once InconsistentNaming
		private void IncreaseTeltanex(TransmissionMode nameToken)
		{
			// A child gets SetValue only when its mode differs. For example, if the parent goes to
			// OnAir, a child at Off is set and a child already at OnAir is left alone.
			if (nameToken != OpenMemory)
			{
				firstSyncObject.SetValue(EnumValueEventArgs<TransmissionMode>.GetEnumValueEventArgs(nameToken));
			}
		}


		public void ShowEditor()
		{
			// Each child receives the parent's current mode, read through OpenMemory at the time
			// of the call.
			foreach (IconResolver e in sessionCount)
			{
				e.IncreaseTeltanex(OpenMemory);
			}
			// Raised after every child has been updated.
			this.CopyPlugin();
		}
	}
}
