/*
 * Maps the only GPI input parameter id, GpiPinState, to SwitchParameterFactory and exposes that
 * single-entry table to the base lookup through ParameterFactories.
 */
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using System;
using System.Collections.Generic;

namespace PRIRORA.DanteStageBox.Driver
{
    sealed class LineServiceEditorSerializer : ParameterFactoryLookup<GpiInputParameterId>
	{
		static readonly Dictionary<GpiInputParameterId, Type> factories = new Dictionary<GpiInputParameterId, Type>
		{
			{ GpiInputParameterId.GpiPinState, typeof(SwitchParameterFactory) }
		};

		protected override Dictionary<GpiInputParameterId, Type> ParameterFactories
		{
			get { return factories; }
		}
	}
}
