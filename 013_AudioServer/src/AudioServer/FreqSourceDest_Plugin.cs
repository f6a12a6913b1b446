/*
 * Two display-only assigner functions publish the FFT bin frequencies from
 * FppoFftFrequencies.BinFreqs, one as formatted text labels and one as raw doubles. Both are built
 * with input marked invalid and output valid, and their Input overrides are empty, so operator
 * input is ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.AudioEngineLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;

namespace AudioServer
{
	/// <summary>
	/// Manages the spectrum library
	/// </summary>
	class EmulatorSet : AssignerFunction
	{
		#region Fields
		/// <summary>
		/// Built once from BinFreqs in the same order. Values of 1000 or more are divided by 1000
		/// and shown to two decimals in kHz, and lower values are rounded to whole Hz. For example,
		/// 1250 gives "1.25kHz" and 63.4 gives "63Hz".
		/// </summary>
		private static readonly List<string> BinFrequencyLabels = new List<string>(Enumerable.Select(FppoFftFrequencies.BinFreqs, freq =>
			{ return freq >= 1000 ? (freq / 1000).ToString("F2") + "kHz" : freq.ToString("F0") + "Hz"; }));
		#endregion

		#region Construction
		public EmulatorSet(String name, AssignerRegularity regularity, Int32 number, Int32 subNumber)
			: base(name, regularity, number, subNumber, DisplayAs.DisplayAsStringList, new StringListValueEventArgs(BinFrequencyLabels), InputValidity.InputInvalid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsHz, LedColourType.NotSet, true)
		{

		}
		#endregion

		#region Input
		/// <summary>
		/// Input is not handled
		/// </summary>
		protected override void Input(ValueEventArgs e)
		{
		}
		#endregion
	}

	/// <summary>
	/// Manages the spectrum graph
	/// </summary>
	class StreamHelper : AssignerFunction
	{
		#region Construction
		/// <summary>
		/// Passes the same bin frequencies unformatted, so each entry lines up by index with the
		/// labels in EmulatorSet.
		/// </summary>
		public StreamHelper(String name, AssignerRegularity regularity, Int32 number, Int32 subNumber)
			: base(name, regularity, number, subNumber, DisplayAs.DisplayAsDoubleList, new DoubleListValueEventArgs(FppoFftFrequencies.BinFreqs), InputValidity.InputInvalid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsHz, LedColourType.NotSet, true)
		{

		}
		#endregion

		#region Input
		/// <summary>
		/// Input is not handled
		/// </summary>
		protected override void Input(ValueEventArgs e)
		{
		}
		#endregion
	}
}
