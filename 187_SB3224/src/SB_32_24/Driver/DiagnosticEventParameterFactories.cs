/*
 * Maps the single diagnostic event parameter id, IS_OVERHEATED, to the event-count factory, so the
 * overheating diagnostic is built as an event count.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.SB_32_24.Annotations;
using PRIRORA.TempestDante.IODevice.Control;

namespace SB_32_24.Driver
{
	sealed class DiagnosticEventParameterFactories : ParameterFactoryLookup<DiagnosticEventParameterId>
	{
		/// <summary>
		/// One entry only; any other diagnostic event id has no factory in this map.
		/// </summary>
		private static readonly Dictionary<DiagnosticEventParameterId, Type> parameterFactories = new Dictionary<DiagnosticEventParameterId, Type>()
		                                                                        {
		                                                                            {DiagnosticEventParameterId.IS_OVERHEATED, typeof (EventCountDeviceParameter.Factory)}
		                                                                        };

		protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories => parameterFactories;
	}
}
