/*
 * Supplies the lookup from diagnostic event parameter ids to factory types that the
 * ParameterFactoryLookup base works from.
 */
using System;
using System.ComponentModel.Composition;

using PRIRORA.BlacklightIIBridge.Driver.Emulation;
using PRIRORA.BlacklightIIBridge;
using PRIRORA.WelveZo;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Composition;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.Dante;
using PRIRORA.TempestDante.Dante.Composition;

using PRIRORA.Utils.Basics;
using System.Collections.Generic;

namespace BlacklightIIBridge.Driver
{
	internal sealed class PathSerializer : ParameterFactoryLookup<DiagnosticEventParameterId>
	{
		/// <summary>
		/// Static, so the map is built once and shared by every instance; it holds one entry,
		/// sending Count to the EventCountDeviceParameter factory type, so no other id resolves to
		/// a factory type here.
		/// </summary>
		private static readonly Dictionary<DiagnosticEventParameterId, Type> parameterFactories = new Dictionary<DiagnosticEventParameterId, Type>()
		{
			{ DiagnosticEventParameterId.Count, typeof(EventCountDeviceParameter.Factory) },
		};

		protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories
		{
			get
			{
				// Returns the same shared map on every call.
				return parameterFactories;
			}
		}
	}
}
