/*
 * Maps the one diagnostic-event parameter id, EventCount, to the factory type that builds it, and
 * hands that table to the base lookup through ParameterFactories.
 */
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Control;
using System;
using System.Collections.Generic;


namespace PRIRORA.DanteStageBox.Driver
{
	sealed class BitmapSerializerEditorSerializer : ParameterFactoryLookup<DiagnosticEventParameterId>
	{
		/// <summary>
		/// Built once per type and shared by every instance; the property returns this same
		/// dictionary each time.
		/// </summary>
		static readonly Dictionary<DiagnosticEventParameterId, Type> factories = new Dictionary<DiagnosticEventParameterId, Type>
		{
			{ DiagnosticEventParameterId.EventCount, typeof(EventCountDeviceParameter.Factory) }
		};

		protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories
		{
			get { return factories; }
		}
    }
}
