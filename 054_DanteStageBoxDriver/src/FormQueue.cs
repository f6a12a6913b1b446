/*
 * Supplies the factory lookup for stage box diagnostic event parameters as one shared MEF export,
 * backed by a fixed static table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Driver.Diagnostics;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.DanteStageBox.Driver
{
	#region Annotations

	/// <summary>
	/// Maps stage box diagnostic event parameters to the factories which create them.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(ParameterFactoryLookup))]
	internal sealed class FormQueue : ParameterFactoryLookup<DiagnosticEventParameterId>
	{
		/// <summary>
		/// The table is static, so every instance shares it; here only the Dante event count
		/// notification id maps to a factory type.
		/// </summary>
		private static readonly Dictionary<DiagnosticEventParameterId, Type> parameterFactories = new Dictionary<DiagnosticEventParameterId, Type>
																		{
                                                                            { DiagnosticEventParameterId.DanteEventCountNotifications, typeof(EventCountDeviceParameter.Factory)}
																		};

		/// <summary>
		/// The base lookup reads its mappings through this property.
		/// </summary>
		protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories => parameterFactories;
	}

	#endregion
}
