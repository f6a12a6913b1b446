using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.XLightBridge;
using System;
using System.Collections.Generic;

namespace XLightBridge.Driver
{
	/// <summary>
	/// This class creates an index for lookup between the device parameter Ids for the diagnostic events
	/// attributes and the correct parameters to generate for each Id.
	/// </summary>
	internal sealed class DiagnosticEventParameterFactoryLookup : ParameterFactoryLookup<DiagnosticEventParameterId>
	{
		/// <summary>
		/// Only DiagnosticEventParameterId.Count has a factory, so an event's count is the only
		/// attribute built as a parameter. The table is static and shared by all instances.
		/// </summary>
		private static readonly Dictionary<DiagnosticEventParameterId, Type> parameterFactories =
			new Dictionary<DiagnosticEventParameterId, Type>()
			{
				[DiagnosticEventParameterId.Count] = typeof(EventCountDeviceParameter.Factory)
			};

		public DiagnosticEventParameterFactoryLookup()
		{
		}

		protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories
		{
			get
			{
				return parameterFactories;
			}
		}
	}
}
