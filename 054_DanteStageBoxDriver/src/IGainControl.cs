/*
 * Describes a gain-controlling driver: its gain parameter, its adjustment handlers, and how a
 * switch parameter is attached.
 */
using PRIRORA.TempestDante.IODevice.Control;
using System.Collections.Generic;
namespace PRIRORA.DanteStageBox.Driver
{
	internal interface IGainControl
	{
		GainDeviceParameter Gain
		{
			get;
		}

		IEnumerable<GainAdjustmentHandler> GainAdjustmentHandlers
		{
			get;
		}

		void AttachSwitch(SwitchDeviceParameter switchParameter);
	}
}
