/*
 * Exposes the FFT length as an enum knob limited to the permitted IR lengths, with snapshot
 * storage and grouping. Each hardware update calls analyser.DisposePage.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AudioServer
{
	internal class TreeNodeTable : EnumGenericFunction<TfAnalyserFftLength>
	{
		public TreeNodeTable(string name, AssignerRegularity regularity, int channel, int slot,
			ResourceDictionary analyser) : base(optionsToken, categorySet)
		{
			this.analyser = analyser;

			SetFunctions(new EnumGenericAssignerFunction<TfAnalyserFftLength>(name, regularity,
				channel, slot, legends, this, DisplayAs.DisplayAsEnum),
				new SnapshotStorageGenericStorage(this, this.analyser.AutoSection),
				new LinkToMasterSlaveGenericGrouping(this));
		}
		
		private static readonly string[] legends = { "Len", "FFT Len", "FFT Length" };
		/// <summary>
		/// This LINQ query is lazy, so the filter runs again each time the set is enumerated.
		/// </summary>
		public static readonly IEnumerable<TfAnalyserFftLength> categorySet =
			Enum.GetValues(typeof(TfAnalyserFftLength)).Cast<TfAnalyserFftLength>().Where(fftLength =>
				TfAnalyserEx.IsPermittedIrFftLength(fftLength));
		/// <summary>
		/// Fft256K is the initial length passed to the base with the permitted set.
		/// </summary>
		public static readonly EnumValueEventArgs<TfAnalyserFftLength> optionsToken = EnumValueEventArgs<TfAnalyserFftLength>.GetEnumValueEventArgs(TfAnalyserFftLength.Fft256K);
		readonly ResourceDictionary analyser;

		protected override void UpdateHardware()
		{
			analyser.DisposePage();
		}
	}
}
