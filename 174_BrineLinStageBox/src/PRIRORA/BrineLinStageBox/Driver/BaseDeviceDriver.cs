using SolteRen;

using PRIRORA.DanteBrineLinVendor.Device;
using PRIRORA.DanteBrineLinVendor.Implementation;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.BrineLinStageBox.Driver
{
	/// <summary>
	/// Base for BrineLin stage box drivers: wires the BrineLin ConMon host and gateway, and leaves
	/// unit-change and command handling for subclasses to override.
	/// </summary>
	public abstract class BaseDeviceDriver: DanteDeviceDriver, IMessageProcessor
	{
		protected BaseDeviceDriver(IHostsDevices host, ushort indexOnHost) 
			: base(host, indexOnHost)
		{
		}

		public override void BuildConMonDeviceHost()
		{
			ConMonDeviceHost = new BrineLinConMonDeviceHost(this);
		}

#pragma warning disable 109
		protected override DanteDotNet.ConMon.ConMonMessagingGateway GetConMonMessagingGateway(IEnvironment environment)
		{
			return environment.Services.Get<BrineLinConMonMessagingGateway>();
		}
#pragma warning restore 109

		protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
		{
			return new GenericAudioDeviceIOBuilder();
		}

		/// <summary>
		/// Called for unit status updates; the base ignores them, so a driver that does not
		/// override this never reflects hardware changes.
		/// </summary>
		public virtual void ProcessUnitChangeMessage(UnitChangeMessage message)
		{
			// Intentionally left blank.
		}

		public virtual void ProcessCommandMessage(CommandMessage message)
		{
			// Intentionally left blank.
		}
	}
}
