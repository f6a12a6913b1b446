/*
 * Adds an attenuation meter to the small-screen de-esser view model and exposes its levels as a
 * bindable double array. LoadInScope maps the meter to its assigner path and then sets its display
 * type. AttenMeterValue changes only when a caller polls UpdateAttenuationMeterValue.
 */
using System.Collections.Generic;
using PRIRORA.Effects.ViewModels.Dynamics;
using PRIRORA.LiveTabletBridge.MVVM.MeterLevelVms;
using PRIRORA.MeterSlotsLib;
using PRIRORA.UIFramework.Assigner;


namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Effects
{
	public class TabletDeEsserViewModel : DeEsserSmallScreenViewModel
	{
		public TabletMeteredCompressionLevel AttenMeter { get; private set; }

		private double[] m_attenMeterValue;

		public double[] AttenMeterValue
		{
			get { return m_attenMeterValue; }
			private set
			{
				m_attenMeterValue = value;
				OnPropertyChanged(nameof(AttenMeterValue));
			}
		}


		public TabletDeEsserViewModel()
		{
			AttenMeter = new TabletMeteredCompressionLevel();
		}


		public override void LoadInScope(AssignerScope assignerScope)
		{
			base.LoadInScope(assignerScope);

			// dictionary containing control and path mapping used by the extension to assign dependency properties and bind
			var controlDictionary = new Dictionary<IBuildsAssignerControl, string>
			{
				{AttenMeter, "TabletAttentuationMeter"},
			};
			assignerScope.BuildAssignerControls(controlDictionary);

			// The display type is set only after the scope has built the meter's bindings from the
			// dictionary above.
			AttenMeter.SetMeterDisplayType(MeterDisplayType.CompressorSmall);
		}


		public void UpdateAttenuationMeterValue()
		{
			// Nothing here calls this on a timer or event, so each refresh replaces the whole
			// array and raises one PropertyChanged.
			AttenMeterValue = AttenMeter.GetMeterLevelsAsDoubleArray();
		}

	}
}
