/*
 * Base for tile meter controls: Prepare records output validity, overload mode, the ballistics
 * flag and a meter bar built from the prepare data, and each subclass's UpdateLevel reads these to
 * drive the tile meter. Display forwards only integer values, as test LED patterns, and ignores
 * other value types.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;
using PRIRORA.USBTiles.Utils;

namespace PRIRORA.USBTiles
{
	public abstract class MeterAssignerControl : AssignerControl
	{
		protected OutputValidity m_outputValidity;
		protected MeterOverloadDisplayMode m_meterOverloadDisplayMode;
		protected MeterFormatConverter.SingleMeterBarInfo MeterBar;
		protected readonly TileMeterDriver MeterDriver;
		protected readonly MeterInfo m_meterInfo;

		public abstract void UpdateLevel();

		public bool BallisticsAlreadyDone { get; private set; }
		public bool IsDawMeter { get; set; }

		protected MeterAssignerControl(String name, AssignerRegularity regularity, int regular, int index, MeterInfo meterInfo, TileMeterDriver meterDriver) : base(name, regularity, regular, index)
		{
			TileManager.Instance.AddMeter(this);

			// Starts as Digital, not Normal, so the shown UpdateLevel overrides turn the meter off
			// until a Prepare brings Normal validity.
			m_outputValidity = OutputValidity.Digital;

			m_meterInfo = meterInfo;
			MeterDriver = meterDriver;
		}

		public override void Prepare(PrepareEventArgs e)
		{
			m_outputValidity = e.OutputValid;

			var meterPrepareArgs = e as MeterPrepareEventArgs;
			if (meterPrepareArgs != null)
			{
				m_meterOverloadDisplayMode = meterPrepareArgs.MeterOverloadDisplayMode;
				BallisticsAlreadyDone = meterPrepareArgs.BallisticsAlreadyApplied;

				if (meterPrepareArgs.NumMeterSources == 0)
				{
					MeterBar = null;
				}
				else
				{
					// Builds a single meter bar from the prepare data and keeps only the first
					// element.
					MeterBar = MeterFormatConverter.ProcessPrepareData(1, meterPrepareArgs)[0];
				}
			}
			else
			{
				MeterBar = null;
			}

			if (e.DisplayAs == DisplayAs.MeterDisplayTestColour)
			{
				MeterDriver.DisplayTestColour(e.BaseColour);
			}
			else
			{
				MeterDriver.DisplayTestColour(LedColourType.DefaultOff);
			}
		}
		
		public override void Display(ValueEventArgs e)
		{
			if (!(e is IntValueEventArgs a))
			{
				return;
			}
			MeterDriver.DisplayTestLeds(a.IntValue);
		}
	}
}
