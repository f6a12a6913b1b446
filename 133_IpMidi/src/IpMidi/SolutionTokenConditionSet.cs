/*
 * Builds one MIDI DeviceIO for each value that AssignerRegularityHelper.AllRegulars returns for
 * FirstInputAssigner. Each Io is numbered and named by that value and gets a single component with
 * id 1, and both the Io and the component carry device id int.MaxValue.
 */
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using System.Linq;


namespace IpMidi
{
	class SolutionTokenConditionSet : DeviceIOBuilder
	{
		private const int apiComponentId = 1; // Only one component per IO.
        public const int apiMidiDeviceId = int.MaxValue;


		public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
		{
			return AssignerRegularityHelper.AllRegulars(AssignerRegularity.FirstInputAssigner).Select(i =>
			{
				var io = new Io(ioFamilyProfile.Slot, (ushort)i, ioFamilyProfile.IoStyle, i.ToString(), Signals.Midi, apiMidiDeviceId);

				var component = new Component(io, apiComponentId, apiComponentId.ToString(),
					Signals.Midi, apiMidiDeviceId);

				return new DeviceIO(io, component);
			}).ToArray();
		}
	}
}
