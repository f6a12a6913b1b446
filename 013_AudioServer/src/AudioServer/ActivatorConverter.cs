/*
 * Builds and indexes IconResolver instances by regularity and index. It always makes one
 * per-console instance, and it adds one instance per studio monitor and one per channel only when
 * those options are enabled. Each of these later instances gets the per-console one as its parent,
 * so it registers itself with that parent. Callers fetch instances through a dictionary keyed on
 * the regularity and index together.
 */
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
	internal class ActivatorConverter
	{
		/// <summary>
		/// Keyed on the regularity and index together; CheckComponent uses Dictionary.Add, which
		/// throws if the same pair is created twice.
		/// </summary>
		private readonly Dictionary<RegularAndRegularity, IconResolver> nameToken = new Dictionary<RegularAndRegularity, IconResolver>();

		public ActivatorConverter()
		{
			// Created first because it is handed to every later CheckComponent call as the parent.
			IconResolver nameToken = CheckComponent(AssignerRegularity.PerConsole, 0);

			if (Options.Options.HasStudioMonitors)
			{
				foreach (int e in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerStudioMonitor))
				{
					CheckComponent(AssignerRegularity.PerStudioMonitor, e, nameToken);
				}
			}

			if (Options.Options.HasMonitorSection)
			{
				foreach (int e in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerChan))
				{
					CheckComponent(AssignerRegularity.PerChan, e, nameToken);
				}
			}
		}

		public IconResolver AddCommand(AssignerRegularity nameToken, int reasonCount)
		{
			IconResolver syncObjectLength;

			// TryGetValue leaves the result null when the pair was never created, e.g. any channel
			// index while HasMonitorSection is false.
			this.nameToken.TryGetValue(new RegularAndRegularity(nameToken, reasonCount), out syncObjectLength);

			return syncObjectLength;

		}

		private IconResolver CheckComponent(AssignerRegularity nameToken, int reasonCount, IconResolver syncObjectLength = null)
		{
			IconResolver keyObject = new IconResolver(nameToken, reasonCount, syncObjectLength);

			this.nameToken.Add(new RegularAndRegularity(nameToken, reasonCount), keyObject);

			return keyObject;
		}
	}
}
