/*
 * Builds, for one regular and index, the full set of DAW assigner functions for a channel strip:
 * fader gain, meter, V-Pot encoder and LED, the V-Sel, mute, select, record arm, auto, solo and
 * fader-to-zero switches, an automation mode enum and a path label. Each function gets a
 * FunctionId made from its own name plus the regular and index, and a list of alias names. Some
 * are stored with a fixed LED colour. After the functions are stored, a colour-change switch is
 * tied to V-Sel, and CloseDeployment resets each stored DawAssignerFunction to its default value.
 * Through StoreDesigner, a requested base colour is passed on to the fader function only.
 */
using System;
using System.Diagnostics;

using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioServer.Common;
using PRIRORA.DawControl;
using PRIRORA.DawControl.Assigner.DawAssignerFunctions;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
	#region This part has been backported from Tempest 1.3

	/// <summary>
	/// DAW Control processing block. One per MIDI port that declares itself to be
	/// an emulating DAW plugin.
	/// </summary>
	internal class DiskLayout : FileTable, StoreDesigner
	{
		/// <summary>
		/// Kept so BuildActivator can reach the fader after construction.
		/// </summary>
		private readonly DawAssignerFunction faderFunction;
		static private readonly SeverityTraceSource trace = new SeverityTraceSource("DawChanProcessingBlock");

		/// <summary>
		/// Each array lists the names a function answers to. The V-Pot encoder and its LED share
		/// vPotNames, and "Auto" appears in both the auto switch and the auto mode lists.
		/// </summary>
		static private readonly string[] faderGainNames = { "Gain", "Fader Gain" };
		static private readonly string[] vSelNames = { "VSel", "V-Sel" };
		static private readonly string[] vPotNames = { "VPot", "V-Pot" };
		static private readonly string[] meterNames = { "Mtr", "DawMeter" };
		static private readonly string[] muteNames = { "Mute" };
		static private readonly string[] dawSelNames = { "Sel" };
		static private readonly string[] recArmNames = { "Rec", "Record", "Record Arm" };
		static private readonly string[] autoSwitchNames = { "Auto" };
		static private readonly string[] autoModeNames = { "Auto", "Auto Mode" };
		static private readonly string[] soloNames = { "Solo" };
		static private readonly string[] pathLabelNames = { "Name" };
		static private readonly string[] faderToZeroNames = { "0 dB" };
		const LedColourType defaultLedColour = LedColourType.ledOrange;

		public DiskLayout(AssignerRegularity regular, int idx)
			: base(regular, idx, AutoSection.AudioServerProcessingBlocks, LedColourType.ledOrange, false)
		{
			// The fader is built first and assigned to faderFunction before being stored.
			DawAssignerFunction fader = new FaderDawAssignerFunction(
				new FunctionId("FaderGain", regular, idx),
				faderGainNames, // gain fader name
				DawControlMessage.FaderGainMsg, // function type
				true, true);
			faderFunction = fader;
			// The fader is stored with default(LedColourType) rather than a named colour.
			StoreAssignerFunction(fader, default(LedColourType));
			StoreAssignerFunction(new PaneStream(new FunctionId("Meter", regular, idx), meterNames));
			StoreAssignerFunction(new EncoderDawAssignerFunction(new FunctionId("VPot", regular, idx), vPotNames, DawControlMessage.IDEncoderMsg));
			StoreAssignerFunction(new LedDawAssignerFunction(new FunctionId("VPotLed", regular, idx), vPotNames, DawControlMessage.IDEncoderLedMsg));
			SwitchLedDawAssignerFunction vSelFunction;
			// The V-Sel function is captured here because the colour-change switch below is built
			// from its name, regularity, regular and index.
			StoreAssignerFunction(vSelFunction = new SwitchLedDawAssignerFunction(new FunctionId("VSel", regular, idx), vSelNames, DawControlMessage.SwitchSelMsg, true, true));
			// Mute and record arm use red, auto uses yellow and solo uses green. Switches stored
			// without a colour argument get whatever StoreAssignerFunction uses by default.
			StoreAssignerFunction(new SwitchLedDawAssignerFunction(new FunctionId("FaderMute", regular, idx), muteNames, DawControlMessage.SwitchMuteMsg, true, true), LedColourType.ledRed);
			StoreAssignerFunction(new SwitchLedDawAssignerFunction(new FunctionId("DawSel", regular, idx), dawSelNames, DawControlMessage.SwitchDawSelMsg, true, true));
			StoreAssignerFunction(new SwitchLedDawAssignerFunction(new FunctionId("RecArm", regular, idx), recArmNames, DawControlMessage.SwitchRecArmMsg, true, true), LedColourType.ledRed);
			StoreAssignerFunction(new SwitchLedDawAssignerFunction(new FunctionId("AutoSw", regular, idx), autoSwitchNames, DawControlMessage.SwitchAutoMsg, true, true), LedColourType.ledYellow);
			// The automation mode enum function starts at DawAutoMode.AUTO_OFF.
			StoreAssignerFunction(new EnumDawAssignerFunction<DawAutoMode>(new FunctionId("AutoMode", regular, idx), autoModeNames, DawControlMessage.AutomationModeMsg, false, true, null, DawAutoMode.AUTO_OFF));
			StoreAssignerFunction(new SwitchLedDawAssignerFunction(new FunctionId("Solo", regular, idx), soloNames, DawControlMessage.SwitchSoloMsg, true, true), LedColourType.ledGreen);
			StoreAssignerFunction(new SwitchLedDawAssignerFunction(new FunctionId("FaderToZero", regular, idx), faderToZeroNames, DawControlMessage.SwitchFaderToZeroMsg, true, true));
			StoreAssignerFunction(new TreeNodeTree(new FunctionId("PathLabel", regular, idx), pathLabelNames, DawControlMessage.CurrentPathLabelMsg, 8, true));

			// Created only for what its constructor does and not stored; it links
			// "MuteColour.VSel" and red to the V-Sel function.
			new BaseColourChangeSwitch(vSelFunction.Name, vSelFunction.Regularity, vSelFunction.Regular, vSelFunction.Index, "MuteColour.VSel", LedColourType.ledRed, null);

			// Runs after every function is stored, so all of them start at their default values.
			CloseDeployment();
		}

		/// <summary>
		/// An explicit interface implementation, so it can be called only through a StoreDesigner
		/// reference.
		/// </summary>
		void StoreDesigner.BuildActivator(LedColourType ledColour)
		{
			if (faderFunction != null)
				faderFunction.SetBaseColour(ledColour, true);
			else
				trace.TraceEvent(TraceEventType.Error, 0, "SetFaderColour called but there's no fader function to set.");
		}
	}
	#endregion
}
