/*
 * Holds a type code, eight float settings and a DynamicEqTriggerMode. ClearView, which the
 * constructor runs, resets all of them, so calling it again returns a used object to defaults,
 * with the trigger mode AlwaysActive.
 */
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
	internal class DomainConverter
	{
		public DomainConverter()
		{
			ClearView();
		}
		public void ClearView()
		{
			Type = 0;

			W0				= 1.0f;
			Q				= 1.0f;
			GainRangeDb		= 0.0f;
			StaticGainDb	= 0.0f;

			Threshold		= 1.0f;
			Slope			= 1.0f;
			Attack			= 0.01f;
			Release			= 0.0001f;
			TriggerMode		= DynamicEqTriggerMode.AlwaysActive;
		}

		public int Type { get; set; }

		public float W0				{ get; set; }
		public float Q				{ get; set; }
		public float GainRangeDb	{ get; set; }
		public float StaticGainDb	{ get; set; }

		public float Threshold		{ get; set; }
		public float Slope			{ get; set; }
		public float Attack			{ get; set; }
		public float Release		{ get; set; }
		public DynamicEqTriggerMode TriggerMode	{ get; set; }
	}
}
